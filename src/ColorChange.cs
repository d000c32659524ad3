/*
 * Inspector data pairing a recolored material with the material whose color it takes on.
 */
using UnityEngine;

public class ColorChange : MonoBehaviour
{
	public bool is_blockColorChange = false;

	public Material sharedMaterial;
	public Material targetColorMaterial;
}
