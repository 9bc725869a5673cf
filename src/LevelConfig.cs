/*
 * Inspector-editable rendering settings: panel and block materials, tangent flag and shadow
 * casting mode.
 */
using UnityEngine;
using UnityEngine.Rendering;

[System.Serializable]
public class LevelConfig
{
	public Material panelMaterial;
	public Material blockMaterial;
	public Material blockHighlightMaterial;
	public bool tangentsEnabled;
	public ShadowCastingMode castShadows;
}
