/*
 * Builds a mesh out of quads at runtime and can later fold its vertices open or closed. Init sizes
 * every array for a fixed face count. AddFace then appends each quad's four vertices, its UVs and
 * two triangles, and can also add up tangent directions. CreateMesh adds the MeshFilter and
 * MeshRenderer, plus a MeshCollider if enabled, and uploads the data. The vertices array keeps the
 * original positions, and verticesWk is the copy sent to the mesh, so the OpenClose methods
 * rebuild from the originals and repeated calls do not build on each other.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class MeshObject : MonoBehaviour {

	Vector3[] verticesWk;
	Vector3[] vertices;
	Vector2[] uvs;
	int[] triangles;
	/// <summary>
	/// Next free vertex slot; each face advances it by 4, while trisPtr advances by 6.
	/// </summary>
	int vertsPtr;
	int trisPtr;
	Material material;
	bool colliderEnabled;
	ShadowCastingMode castShadows;

	// tangents
	bool tangentsEnabled;
	Vector4[] tangents;
	Vector3[] tanSdir;
	Vector3[] tanTdir;

	MeshRenderer meshRenderer;

	[HideInInspector]
	public Mesh mesh;
	Mesh colliderMesh;

	/// <summary>
	/// Destroys the runtime-created mesh objects, which are not freed by destroying the component
	/// alone, and drops the arrays.
	/// </summary>
	void OnDestroy(){
		Destroy(mesh);
		Destroy(colliderMesh);
		verticesWk = null;
		vertices = null;
		uvs = null;
		triangles = null;
		tangents = null;
		tanSdir = null;
		tanTdir = null;
	}

	public void Init(int faceNum, Material material, bool colliderEnabled, bool tangentsEnabled, ShadowCastingMode castShadows){
		this.material = material;
		this.colliderEnabled = colliderEnabled;
		this.tangentsEnabled = tangentsEnabled;
		this.castShadows = castShadows;

		// A quad needs 4 vertices and 6 indices (two triangles); for example, faceNum 10 gives 40
		// vertices and 60 indices. AddFace called more than faceNum times runs past these arrays.
		vertices = new Vector3[faceNum * 4];
		verticesWk = new Vector3[faceNum * 4];
		uvs = new Vector2[faceNum * 4];
		triangles = new int[faceNum * 3 * 2];
		if(tangentsEnabled){
			tangents = new Vector4[faceNum * 4];
			// These are sized by index count, but they are indexed by vertex index, which stays
			// below faceNum*4. Fresh arrays start at zero, so the sums built up in AddFace begin
			// clean.
			tanSdir = new Vector3[faceNum * 3 * 2];
			tanTdir = new Vector3[faceNum * 3 * 2];
		}

		vertsPtr = 0;
		trisPtr = 0;
	}
		
	/// <summary>
	/// Maps the whole texture onto the quad, with the top-left corner at (0,1) and the bottom-right
	/// corner at (1,0).
	/// </summary>
	public void AddFace(Vector3 topLeft, Vector3 btmLeft, Vector3 topRight, Vector3 btmRight){
		AddFace (topLeft, btmLeft, topRight, btmRight, new Vector2(0f, 1f), new Vector2(0f, 0f), new Vector2(1f, 1f), new Vector2(1f, 0f));
	}

	/// <summary>
	/// The uvs array must have at least 4 entries, in the order top-left, bottom-left, top-right,
	/// bottom-right.
	/// </summary>
	public void AddFace(Vector3 topLeft, Vector3 btmLeft, Vector3 topRight, Vector3 btmRight, Vector2[] uvs){
		AddFace (topLeft, btmLeft, topRight, btmRight, uvs[0], uvs[1], uvs[2], uvs[3]);
	}

	public void AddFace(Vector3 topLeft, Vector3 btmLeft, Vector3 topRight, Vector3 btmRight,
		Vector2 topLeftUv, Vector2 btmLeftUv, Vector2 topRightUv, Vector2 btmRightUv){

		vertices[vertsPtr + 0] = topLeft;
		vertices[vertsPtr + 1] = btmLeft;
		vertices[vertsPtr + 2] = topRight;
		vertices[vertsPtr + 3] = btmRight;

		uvs[vertsPtr + 0] = topLeftUv;
		uvs[vertsPtr + 1] = btmLeftUv;
		uvs[vertsPtr + 2] = topRightUv;
		uvs[vertsPtr + 3] = btmRightUv;

		// The two triangles are (btmRight, btmLeft, topLeft) and (topLeft, topRight, btmRight),
		// sharing the topLeft–btmRight diagonal. For the second face (vertsPtr 4, trisPtr 6), this
		// writes 7,5,4,4,6,7.
		triangles[trisPtr + 0] = vertsPtr + 3;
		triangles[trisPtr + 1] = vertsPtr + 1;
		triangles[trisPtr + 2] = vertsPtr + 0;
		triangles[trisPtr + 3] = vertsPtr + 0;
		triangles[trisPtr + 4] = vertsPtr + 2;
		triangles[trisPtr + 5] = vertsPtr + 3;

		if(tangentsEnabled){
			Vector3[] edge1 = {btmLeft - topLeft, btmRight - topLeft};
			Vector2[] deltaUva = {(uvs[vertsPtr + 1] - uvs[vertsPtr + 0]), (uvs[vertsPtr + 3] - uvs[vertsPtr + 0])};
			Vector3[] edge2 = {topLeft - btmRight, topRight - btmRight};
			Vector2[] deltaUvb = {(uvs[vertsPtr + 0] - uvs[vertsPtr + 3]), (uvs[vertsPtr + 2] - uvs[vertsPtr + 3])};
			// Solves each triangle's edges against its UV deltas, giving the directions in which U
			// (sDir) and V (tDir) increase. With the default UVs, the first determinant is
			// 0*(-1)-1*(-1)=1, so fa=1, and the second is -1*1-0*1=-1, so fb=-1. Zero-area UVs
			// give a zero divisor here.
			float fa = 1.0f / (deltaUva[0].x * deltaUva[1].y - deltaUva[1].x * deltaUva[0].y);
			float fb = 1.0f / (deltaUvb[0].x * deltaUvb[1].y - deltaUvb[1].x * deltaUvb[0].y);
			Vector3 sDiraa = new Vector3(fa * (deltaUva[1].y * edge1[0].x - deltaUva[0].y * edge1[1].x),
				fa * (deltaUva[1].y * edge1[0].y - deltaUva[0].y * edge1[1].y), fa * (deltaUva[1].y * edge1[0].z - deltaUva[0].y * edge1[1].z));
			Vector3 tDiraa = new Vector3(fa * (deltaUva[0].x * edge1[1].x - deltaUva[1].x * edge1[0].x),
				fa * (deltaUva[0].x * edge1[1].y - deltaUva[1].x * edge1[0].y), fa * (deltaUva[0].x * edge1[1].z - deltaUva[1].x * edge1[0].z));
			// Adds the triangle's direction into all three of its vertices, so vertices shared
			// between triangles end up with the sum.
			tanSdir[triangles[trisPtr + 0]] += sDiraa;
			tanSdir[triangles[trisPtr + 1]] += sDiraa;
			tanSdir[triangles[trisPtr + 2]] += sDiraa;
			tanTdir[triangles[trisPtr + 0]] += tDiraa;
			tanTdir[triangles[trisPtr + 1]] += tDiraa;
			tanTdir[triangles[trisPtr + 2]] += tDiraa;
			Vector3 sDirab = new Vector3(fb * (deltaUvb[1].y * edge2[0].x - deltaUvb[0].y * edge2[1].x),
				fb * (deltaUvb[1].y * edge2[0].y - deltaUvb[0].y * edge2[1].y), fb * (deltaUvb[1].y * edge2[0].z - deltaUvb[0].y * edge2[1].z));
			Vector3 tDirab = new Vector3(fb * (deltaUvb[0].x * edge2[1].x - deltaUvb[1].x * edge2[0].x),
				fb * (deltaUvb[0].x * edge2[1].y - deltaUvb[1].x * edge2[0].y), fb * (deltaUvb[0].x * edge2[1].z - deltaUvb[1].x * edge2[0].z));
			tanSdir[triangles[trisPtr + 3]] += sDirab;
			tanSdir[triangles[trisPtr + 4]] += sDirab;
			tanSdir[triangles[trisPtr + 5]] += sDirab;
			tanTdir[triangles[trisPtr + 3]] += tDirab;
			tanTdir[triangles[trisPtr + 4]] += tDirab;
			tanTdir[triangles[trisPtr + 5]] += tDirab;
		}

		trisPtr += 6;
		vertsPtr += 4;
	}

	/// <summary>
	/// Returns null when tangents are off. The normals array needs one entry per vertex, which
	/// means it must be computed before this call.
	/// </summary>
	public Vector4[] RecalculateTangents(Vector3[] normals){
		if(!tangentsEnabled){
			return null;
		}

		for (int i = 0; i < vertices.Length; i++){
			Vector3 n = normals[i];
			Vector3 t = tanSdir[i];
			// OrthoNormalize makes t unit length and perpendicular to the normal. The sign in w
			// records handedness: it is -1 when n×t points against the summed V direction.
			Vector3.OrthoNormalize(ref n, ref t);
			tangents[i].x = t.x;
			tangents[i].y = t.y;
			tangents[i].z = t.z;
			tangents[i].w = (Vector3.Dot(Vector3.Cross(n, t), tanTdir[i]) < 0.0f) ? -1.0f : 1.0f;
		}

		return tangents;
	}

	public void CreateMesh(){
		MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
		meshRenderer = gameObject.AddComponent<MeshRenderer>();
		mesh = meshFilter.mesh;
		mesh.Clear();
		mesh.name = "Mesh";

		// Copies the positions so that later edits to verticesWk never change the original
		// vertices used by the OpenClose methods.
		verticesWk = new Vector3[vertices.Length];
		for(int i = 0; i < verticesWk.Length; i++){
			verticesWk[i].Set(vertices[i].x, vertices[i].y, vertices[i].z);
		}

		mesh.vertices = verticesWk;
		mesh.uv = uvs;
		mesh.uv2 = uvs;
		mesh.triangles = triangles;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		mesh.Optimize();

		// The collider gets its own Mesh built from the same arrays, with bounds only and no
		// normals.
		if(colliderEnabled){
			MeshCollider meshCollider = gameObject.AddComponent<MeshCollider>();
			colliderMesh = new Mesh();
			colliderMesh.Clear();
			colliderMesh.name = "Collider";
			colliderMesh.vertices = verticesWk;
			colliderMesh.uv = uvs;
			colliderMesh.uv2 = uvs;
			colliderMesh.triangles = triangles;
			colliderMesh.RecalculateBounds();
			meshCollider.sharedMesh = colliderMesh;
			meshCollider.enabled = colliderEnabled;
		}

		// This runs after RecalculateNormals because the tangents are orthonormalised against
		// those normals.
		if(tangentsEnabled){
			mesh.tangents = RecalculateTangents(mesh.normals);
		}

		meshRenderer.material = material;
		meshRenderer.shadowCastingMode = castShadows;
	}

	/// <summary>
	/// Only works after CreateMesh, which is where meshRenderer is assigned.
	/// </summary>
	public void SetMaterial(Material material){
		meshRenderer.material = material;
	}

	/// <summary>
	/// Keeps each vertex's current x and rotates its original y into the y/z plane: y' = y*sin and
	/// z' = y*cos + z. For example, the vertex (x,2,3) with sin 0 and cos 1 becomes (x,0,5).
	/// </summary>
	public void OpenCloseUpper(float sin, float cos){
		
		Vector3 v;

		for(int i = 0; i < verticesWk.Length; i++){
			
			v = vertices[i];
			verticesWk[i].Set(mesh.vertices[i].x, v.y * sin, v.y * cos + v.z);
		}

		mesh.vertices = verticesWk;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
	}

	public void OpenCloseLower(float sin, float cos, float offsetZ){

		Vector3 v;
		// Moves the pivot z into object space by subtracting the object's world z. Each vertex is
		// then measured as a distance d = pivot − z from that pivot.
		float offsetZWk = offsetZ - this.transform.position.z;

		for(int i = 0; i < verticesWk.Length; i++){

			v = vertices[i];
			v.z = offsetZWk - v.z;
			// Rotates d about the pivot: y' = d*sin + y and z' = d*cos + pivot. With pivot 5 and
			// the vertex (x,1,2), d is 3, so sin 0/cos 1 gives (x,1,8) and sin 1/cos 0 gives
			// (x,4,5).
			verticesWk[i].Set(mesh.vertices[i].x, v.z * sin + v.y, v.z * cos + offsetZWk);
		}

		mesh.vertices = verticesWk;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
	}
}
