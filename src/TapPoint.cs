/*
 * Plays a particle marker at tapped spots; each SetPosition moves it and restarts the effect.
 */
using UnityEngine;

public class TapPoint : MonoBehaviour {

	ParticleSystem particleSys;

	// Use this for initialization
	void Start () {
		particleSys = GetComponent<ParticleSystem> ();
	}

	public void SetPosition(Vector3 pos){
		transform.position = pos;
		particleSys.Clear ();
		particleSys.Play ();
	}

	public void SetPosition(BlockInfo blockInfo){
		// Places the marker 0.01 units above the centre of the block's ground.
		SetPosition (blockInfo.groundPosition.center + Vector3.up * 0.01f);
	}

	public void Stop(){
		particleSys.Stop ();
	}
}
