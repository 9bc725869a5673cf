/*
 * Pairs a pooled object with a time value, both empty by default.
 */
using UnityEngine;

[System.Serializable]
public class PoolTimeObject
{
	public GameObject instance;
	public float time = 0;

	public PoolTimeObject()
	{
		instance = null;
		time = 0;
	}
}
