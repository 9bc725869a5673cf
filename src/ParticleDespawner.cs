/*
 * Once a particle object is enabled, checks every half second and returns it to the "Particles"
 * pool when neither it nor its children are still alive.
 */
using UnityEngine;
using System.Collections;

public class ParticleDespawner : MonoBehaviour
{
    void OnEnable()
    {
        StartCoroutine("CheckIfAlive");
    }
 
    IEnumerator CheckIfAlive ()
    {
        ParticleSystem ps = this.GetComponent<ParticleSystem>();
 
        while (ps != null)
        {
            yield return new WaitForSeconds(0.5f);
            if (!ps.IsAlive(true))
            {
                PoolManager.Pools["Particles"].Despawn(this.gameObject);
                break;
            }
        }
    }
 }
