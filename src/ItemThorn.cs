/*
 * Floor obstacle with a "Plate" child whose undeformed vertices are snapshotted in Init, so that
 * panel folding bends the plate alongside the body using the same angles.
 */
using UnityEngine;

public class ItemThorn : FloorItem
{
	GameObject plate;
	protected Vector3[] orgPlateVertices;

	public override int type {
		get {
			return ItemType.THORN;
		}
	}

	protected override void Init() {
		base.Init();
		
		isObstacleItem = true;
		plate = transform.FindChild("Plate").gameObject;
		MeshFilter meshFilter = plate.GetComponent<MeshFilter>();
		orgPlateVertices = meshFilter.mesh.vertices;
	}

	public override void OpenCloseUpper(float scale, float angle, float sin, float cos) {
		OpenCloseUpper(gameObject, scale, angle, sin, cos, this.orgVertices, 0);
		OpenCloseUpper(this.plate, scale, angle, sin, cos, this.orgPlateVertices, 0);
	}
	
	public override void OpenCloseLower(float scale, float angle, float sin, float cos) {
		OpenCloseLower(gameObject, scale, angle, sin, cos, this.orgVertices, 0);
		OpenCloseLower(this.plate, scale, angle, sin, cos, this.orgPlateVertices, 0);
	}
}
