/*
 * Folds the upper part of a character mesh back and forth without end. Start closes it from 90 to
 * 180 degrees over 2 seconds. Each finished close starts an open from 180 back to 90, and each
 * finished open starts another close. Vertices are rebuilt every frame from the copy taken in
 * Awake, so the shape depends only on the current angle and errors do not build up.
 */
using UnityEngine;
using System.Collections;

public class TitleChara : MonoBehaviour {
    private Vector3[] orgVertices;
    private Vector3[] verticesWk;
    private Mesh mesh;

    private void Awake() {
        mesh = GetComponent<MeshFilter>().mesh;
        orgVertices =  mesh.vertices;
    }

	void Start () {
		StartCoroutine(OpenCloseUpper(false, 90f, 180f));
	}

    private void OnOpenedUpper() {
        StartCoroutine(OpenCloseUpper(false, 90f, 180f));
    }

    private void OnClosedUpper() {
        StartCoroutine(OpenCloseUpper(true, 180f, 90f));
    }

    /// <summary>
    /// The angle moves linearly with elapsed time and is set exactly to toDegree at the end; isOpen
    /// picks which callback starts the next leg.
    /// </summary>
    private IEnumerator OpenCloseUpper(bool isOpen, float fromDegree, float toDegree) {
        float startTime = Time.time;
        float duration = 2.0f;
        float rotate = toDegree - fromDegree;
        while(Time.time - startTime < duration) {
            float angle = fromDegree + rotate * ((Time.time - startTime) / duration);
            OpenCloseUpper(Mathf.Sin(angle * Mathf.Deg2Rad), Mathf.Cos(angle * Mathf.Deg2Rad));
            yield return null;
        }
        OpenCloseUpper(Mathf.Sin(toDegree * Mathf.Deg2Rad), Mathf.Cos(toDegree * Mathf.Deg2Rad));

        if(isOpen) {
            OnOpenedUpper();
        } else {
            OnClosedUpper();
        }
    }

    /// <summary>
    /// Rotates each vertex about the x axis using its original y as the radius. At 90 degrees (sin
    /// 1, cos 0) a vertex keeps its original y and z. At 180 degrees (sin 0, cos -1) y becomes 0
    /// and z becomes the original z minus y, laying the part flat.
    /// </summary>
    protected virtual void OpenCloseUpper(float sin, float cos) {
        if (verticesWk == null) verticesWk = new Vector3[mesh.vertices.Length];

        for (int i = 0; i < verticesWk.Length; i++) {
            float length = orgVertices[i].y;
            verticesWk[i].Set(
                mesh.vertices[i].x,
                length * sin,
                length * cos + orgVertices[i].z
            );
        }
        mesh.vertices = verticesWk;
        mesh.Optimize();
        mesh.RecalculateNormals();
    }

    /// <summary>
    /// Uses the same rotation with the negated original z as the radius, and adds the original y to
    /// the new y.
    /// </summary>
    protected virtual void OpenCloseLower(float scale, float angle, float sin, float cos) {
        if (verticesWk == null) verticesWk = new Vector3[mesh.vertices.Length];

        for (int i = 0; i < verticesWk.Length; i++) {
            float length = -orgVertices[i].z;
            verticesWk[i].Set(
                mesh.vertices[i].x,
                length * sin + orgVertices[i].y,
                length * cos
            );
        }
        mesh.vertices = verticesWk;
        mesh.Optimize();
        mesh.RecalculateNormals();
    }
}
