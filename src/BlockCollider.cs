/*
 * Adds a mesh collider that copies a source mesh's triangles and UVs, with every vertex raised by
 * height, so the collider sits above the drawn mesh.
 */
using UnityEngine;

public class BlockCollider : MonoBehaviour
{
	Mesh mesh;

	public void CreateCollider(Mesh srcMesh, float height)
	{
		MeshCollider collider = gameObject.AddComponent<MeshCollider>();
		Vector3[] vertices = new Vector3[srcMesh.vertices.Length];
		for (int i = 0; i < vertices.Length; i++) {
			vertices[i] = srcMesh.vertices[i] + Vector3.up * height;
		}
		mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.uv = srcMesh.uv;
		mesh.uv2 = srcMesh.uv2;
		mesh.triangles = srcMesh.triangles;
		mesh.RecalculateBounds();
		collider.sharedMesh = mesh;
	}

	void OnDestroy()
	{
		Destroy(mesh);
	}
}
