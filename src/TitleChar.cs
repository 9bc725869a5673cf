/*
 * Animates one split-flap letter by rewriting the vertices of two meshes, the plate and the
 * letter, so that one half of the letter swings about the X axis. On the first open or close call,
 * the untouched vertex positions are copied. Every later frame computes new positions from that
 * copy and the sine and cosine it is given, so no error builds up over frames. The work buffers
 * are reused, and bounds and normals are recalculated after each write.
 */
using UnityEngine;

public class TitleChar:MonoBehaviour
{
	public MeshFilter baseMesh;
	public MeshFilter charMesh;

	/// <summary>
	/// False until Init runs; the first open or close call runs it, so the copy is taken from the
	/// mesh before any rewrite.
	/// </summary>
	private bool		initFlag;
	/// <summary>
	/// Rest positions read once; every rotation is computed from these, never from the last
	/// rewritten frame.
	/// </summary>
	private Vector3[]	baseVerticesOrg;
	private Vector3[]	charVerticesOrg;
	/// <summary>
	/// Buffers reused each call, so no arrays are allocated per frame.
	/// </summary>
	private Vector3[]	baseVerticesWk;
	private Vector3[]	charVerticesWk;

	
	//=========================================================================
	//メソッド

	/// <summary>
	/// 初期化
	/// </summary>
	private void Init()
	{
		//バックアップ
		baseVerticesOrg = baseMesh.mesh.vertices;
		charVerticesOrg = charMesh.mesh.vertices;

		//作業用データを作成
		baseVerticesWk = new Vector3[baseVerticesOrg.Length];
		charVerticesWk = new Vector3[charVerticesOrg.Length];

		initFlag		= true;
	}

	/// <summary>
	/// 廃棄時
	/// </summary>
	private void OnDestroy()
	{
		baseVerticesOrg = null;
		charVerticesOrg = null;
		baseVerticesWk = null;
		charVerticesWk = null;
	}

	/// <summary>
	/// アクティブの設定
	/// </summary>
	public void SetActive( bool value )
	{
		gameObject.SetActive( value );
	}

	/// <summary>
	/// 上半分の開閉（Z方向回転）
	/// </summary>
	public void OpenCloseUpper( float sin, float cos )
	{
		if( !initFlag )
		{
			Init();
		}

		OpenCloseUpper( baseMesh.mesh, baseVerticesOrg, baseVerticesWk, sin, cos );
		OpenCloseUpper( charMesh.mesh, charVerticesOrg, charVerticesWk, sin, cos );
	}

	/// <summary>
	/// 下半分の開閉（Z方向回転）
	/// </summary>
	public void OpenCloseLower( float sin, float cos )
	{
		if( !initFlag )
		{
			Init();
		}

		OpenCloseLower( baseMesh.mesh, baseVerticesOrg, baseVerticesWk, sin, cos );
		OpenCloseLower( charMesh.mesh, charVerticesOrg, charVerticesWk, sin, cos );
	}

	/// <summary>
	/// 上半分の開閉（X方向回転）
	/// </summary>
	private void OpenCloseUpper( Mesh mesh, Vector3[] verticesOrg, Vector3[] verticesWk, float sin, float cos )
	{
		float length;
		for( int i = 0; i < verticesWk.Length; i++ )
		{
			length = verticesOrg[i].y;

			// Original y acts as the radius. At 90° (sin 1, cos 0) a vertex (x, y, z) maps to
			// itself, which is the rest pose. At 180° (sin 0, cos -1) it maps to (x, 0, z - y), so
			// the half lies folded flat.
			verticesWk[i].Set( mesh.vertices[i].x, length * sin, length * cos + verticesOrg[i].z );
		}

		//頂点データを設定
		mesh.vertices = verticesWk;

		//バウンディングボックスを再計算
		mesh.RecalculateBounds();

		//法線を再計算
		mesh.RecalculateNormals();
	}

	/// <summary>
	/// 下半分の開閉（X方向回転）
	/// </summary>
	private void OpenCloseLower( Mesh mesh, Vector3[] verticesOrg, Vector3[] verticesWk, float sin, float cos )
	{
		float length;
		for( int i = 0; i < verticesWk.Length; i++ )
		{
			length = -verticesOrg[i].z;

			// The radius is -z here. At 180° (sin 0, cos -1) a vertex maps to (x, y, z), which is
			// the rest pose. At 90° it maps to (x, y - z, 0).
			verticesWk[i].Set( mesh.vertices[i].x, length * sin + verticesOrg[i].y, length * cos );
		}

		//頂点データを設定
		mesh.vertices = verticesWk;

		//バウンディングボックスを再計算
		mesh.RecalculateBounds();

		//法線を再計算
		mesh.RecalculateNormals();
	}
}
