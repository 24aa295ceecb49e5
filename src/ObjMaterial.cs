/*
 * Holds a material's name, diffuse color and texture name together as one value.
 */
using UnityEngine;

internal struct ObjMaterial
{
	public string name;
	public Color diffuse;
	public string textureName;
}
