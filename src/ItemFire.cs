/*
 * A floor obstacle whose child "Particle" effect runs only while the panel is open: it starts when
 * opening finishes and stops when closing begins.
 */
using UnityEngine;

public class ItemFire : FloorItem {

	ParticleSystem particleSys;

	public override int type {
		get {
			return ItemType.FIRE;
		}
	}

	protected override void Init() {
		base.Init();

		isObstacleItem = true;
		particleSys = transform.FindChild("Particle").GetComponent<ParticleSystem>();
	}
	
	public override void OnFinishOpenPanel() {
		base.OnFinishOpenPanel();
		particleSys.Play();
	}

	public override void OnStartClosePanel(float startAngle) {
		base.OnStartClosePanel(startAngle);
		particleSys.Stop();
	}
}
