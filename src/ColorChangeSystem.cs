/*
 * Drives the sphere-based recoloring of the level. Start replaces each listed material with a
 * per-entry copy on renderers under "Levels" and "Player" and on ColorChange components, so
 * everything sharing a material changes together. Spheres enter and leave through
 * AddActiveColorSphere and RemoveActiveColorSphere. Update picks the active sphere with the lowest
 * beat layer, or falls back to the last removed one. It writes into each copy the previous
 * sphere's target color as _Color, the current sphere's target as _Color2, and the sphere center
 * and radius. A positive death radius set from outside replaces center and radius with the player
 * position and that radius.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorChangeSystem : MonoBehaviour
{
	public List<Material> materialChangeMaterials;
	public Material blockStartMaterial;
	/// <summary>
	/// Kept index-aligned with materialChangeMaterials, with null in the slots where that list is
	/// null, so index j names the same entry in both lists.
	/// </summary>
	List<Material> sharedMaterialInstances = new List<Material>();

	List<Material> deathUpdateOnlyMaterials = new List<Material>();

	List<ColorSphere> allColorSpheres = new List<ColorSphere>();

    List<ColorSphere> activeColorSpheres = new List<ColorSphere>();

	Color currentBlockColor;	// the last color set to the block color

	public Color GetCurrentBlockColor()
	{
		return currentBlockColor;
	}

	public void AddDeathUpdateMaterial(Material m)
	{
		deathUpdateOnlyMaterials.Add(m);
	}

    ColorSphere previousSphere = null;

	Color startPlayGroundColor;

	void Awake()
	{
		Globals.colorChangeSystem = this;
		// Starts from the block material asset's color until a removed sphere with a block color
		// change overwrites it.
		currentBlockColor = blockStartMaterial.color;
	}

	float timer = 0.0f;
	float deathRadius = 0.0f;

	bool firstFrameInitialize = false;
	// Use this for initialization
	void Start()
	{
		InitializeLists();

		foreach(ColorSphere cs in Globals.levelsManager.GetLevelsFolder().GetComponentsInChildren<ColorSphere>())
		{
			allColorSpheres.Add(cs);
		}
	}

	/// <summary>
	/// Rebuilds sphere state for jumping to a beat. Spheres on layer beatIndex - 1 become active,
	/// and a sphere on layer beatIndex - 2 becomes the previous one only when that layer is above
	/// zero. Example: beatIndex 5 activates layer 4 and takes layer 3 as previous, while beatIndex
	/// 2 activates layer 1 and leaves no previous sphere.
	/// </summary>
	public void CheatColorSphere(int beatIndex)
	{
		List<ColorSphere> newDestroyedSpheres = new List<ColorSphere>();

		previousSphere = null;
		foreach (ColorSphere sphere in allColorSpheres)
		{
			if (beatIndex - 2 > 0 && sphere.beatLayer == beatIndex - 2)
			{
				previousSphere = sphere;
			}
		}

		activeColorSpheres.Clear();

		foreach (ColorSphere sphere in allColorSpheres)
		{
			if (sphere.beatLayer == beatIndex - 1)
			{
				activeColorSpheres.Add(sphere);
			}
		}

		foreach (ColorSphere cs in newDestroyedSpheres)
		{
			activeColorSpheres.Remove(cs);
		}
	}

	public void AddActiveColorSphere(ColorSphere sphere)
	{
		activeColorSpheres.Add(sphere);
	}

	// remove the sphere temporarily from the active list (if its not added back in the Color Sphere will temporarily be disabled)
	public void RemoveActiveColorSphere(ColorSphere sphere)
	{
		// The removed sphere becomes the previous sphere, so Update blends from its targets and
		// keeps drawing it while no sphere is active.
		previousSphere = sphere;
		activeColorSpheres.Remove(sphere);

		// If several block changes exist, the last one in the list sets the block color.
		for (int i = 0; i < sphere.GetColorChanges().Count; i++)
		{
			ColorChange colorChange = sphere.GetColorChanges()[i];
			if (colorChange.is_blockColorChange)
			{
				currentBlockColor = colorChange.targetColorMaterial.color;
			}
		}
	}

	void InitializeLists()
	{
		GameObject levelsFolder = GameObject.Find("Levels");

		List<Renderer> renderers = new List<Renderer>();
		Renderer[] levelRenderers = levelsFolder.GetComponentsInChildren<Renderer>();
		for (int i = 0; i < levelRenderers.Length; i++)
		{
			renderers.Add(levelRenderers[i]);
		}

		GameObject playerFolder = GameObject.Find("Player");

		Renderer[] playerRenderers = playerFolder.GetComponentsInChildren<Renderer>();
		for (int i = 0; i < playerRenderers.Length; i++)
		{
			renderers.Add(playerRenderers[i]);
		}

		// The copies must exist before the two reassignment loops below, which look them up by the
		// same index.
		for (int i = 0; i < materialChangeMaterials.Count; i++)
		{
			if(materialChangeMaterials[i] == null)
			{
				sharedMaterialInstances.Add(null);
			}
			else
			{
				sharedMaterialInstances.Add(new Material(materialChangeMaterials[i]));
			}
		}

		// ColorChange components are pointed at the copies too, so Update can match them against
		// sharedMaterialInstances by reference.
		foreach (ColorChange colorChange in levelsFolder.GetComponentsInChildren<ColorChange>())
		{
			for (int j = 0; j < materialChangeMaterials.Count; j++)
			{
				if (materialChangeMaterials[j] == null)
				{
					continue;
				}
				if (materialChangeMaterials[j] == colorChange.sharedMaterial)
				{
					colorChange.sharedMaterial = sharedMaterialInstances[j];
				}
			}
		}

		for(int i = 0; i < renderers.Count; i++)
		{
			Renderer r = renderers[i];

			Material materialFound = null;

			for (int j = 0; j < materialChangeMaterials.Count; j++)
			{
				Material m = materialChangeMaterials[j];

				if(m == null)
				{
					continue;
				}

				// The break keeps only the first matching entry when a material is listed more
				// than once.
				if (r.sharedMaterial != null && m == r.sharedMaterial)
				{
					r.sharedMaterial = sharedMaterialInstances[j];
					break;
				}
			}
		}
	}

	/// <summary>
	/// A linear scan for the lowest beat layer. Ties keep the earlier sphere, and an empty list
	/// returns null.
	/// </summary>
	public ColorSphere GetActiveColoSphere()
	{
		ColorSphere closestSphere = null;
		int lowestBeatLayer = int.MaxValue;
		for(int i = 0; i < activeColorSpheres.Count; i++)
		{
			ColorSphere sphere = activeColorSpheres[i];
			if(sphere.beatLayer < lowestBeatLayer)
			{
				lowestBeatLayer = sphere.beatLayer;
				closestSphere = sphere;
			}
		}
		return closestSphere;
	}

	public ColorSphere GetPreviousColorSphere()
	{
		return previousSphere;
	}

	public void UpdateDeathValue(float radius)
	{
		deathRadius = radius;
	}

	public float GetDeathValue()
	{
		return deathRadius;
	}

	/// <summary>
	/// Once the death radius is positive, the center and radius just written are overwritten with
	/// the player position and the death radius.
	/// </summary>
	void SetShaderValues(Material sharedMaterialInstance, Color color1, Color color2, Vector2 pos, float radius)
	{
		sharedMaterialInstance.SetColor("_Color", color1);
		sharedMaterialInstance.SetColor("_Color2", color2);
		sharedMaterialInstance.SetVector("_Center", new Vector4(pos.x, pos.y, 0, 1));
		sharedMaterialInstance.SetFloat("_Radius", radius);
		sharedMaterialInstance.SetFloat("_Death", deathRadius);

		if (deathRadius > 0.0f)
		{
			sharedMaterialInstance.SetVector("_Center", Globals.player.transform.position);
			sharedMaterialInstance.SetFloat("_Radius", deathRadius);
		}
	}

	void UpdateMaterial(Material colorChangeMaterial, ColorSphere previousSphere, ColorSphere sphere, Vector3 pos, float radius)
	{
	}

	// Update is called once per frame
	void Update()
	{
		timer += Time.deltaTime * 3.0f;

		// With no active sphere, the last removed sphere keeps the materials drawn.
		ColorSphere sphere = GetActiveColoSphere();
		if (sphere == null & previousSphere != null)
		{
			sphere = previousSphere;
		}

		if(sphere == null)
		{
			return;
		}
		Vector3 pos = sphere.transform.position;
		float radius = sphere.GetCurrentRadius();

		for (int j = 0; j < sharedMaterialInstances.Count; j++)
		{
			Material sharedMaterialInstance = sharedMaterialInstances[j];

			if (sharedMaterialInstance == null)
			{
				continue;
			}

			// The defaults are the copy's current values, so a material with no matching
			// ColorChange keeps whatever was last set.
			Color color1 = sharedMaterialInstance.color;
			Color color2 = sharedMaterialInstance.GetColor("_Color2");

			if (previousSphere)
			{
				List<ColorChange> colorChanges = previousSphere.GetColorChanges();
				for (int i = 0; i < colorChanges.Count; i++)
				{
					ColorChange colorChange = colorChanges[i];

					// Entries without a target material are skipped, and when several match, the
					// last one wins.
					if (colorChange.sharedMaterial == sharedMaterialInstance && colorChange.targetColorMaterial)
					{
						color1 = colorChange.targetColorMaterial.color;
					}
				}
			}

			List<ColorChange> currentColorChanges = sphere.GetColorChanges();
			for (int i = 0; i < currentColorChanges.Count; i++)
			{
				ColorChange colorChange = currentColorChanges[i];

				if (colorChange.sharedMaterial == sharedMaterialInstance && colorChange.targetColorMaterial)
				{
					color2 = colorChange.targetColorMaterial.color;
				}
			}

			SetShaderValues(sharedMaterialInstance, color1, color2, new Vector2(pos.x, pos.y), radius);
		}

		Material m;
		// These materials get only the death values; their colors are not touched here.
		for (int i = 0; i < deathUpdateOnlyMaterials.Count; i++)
		{
			m = deathUpdateOnlyMaterials[i];
			m.SetFloat("_Death", deathRadius);

			if (deathRadius > 0.0f)
			{
				m.SetVector("_Center", Globals.player.transform.position);
				m.SetFloat("_Radius", deathRadius);
			}
		}
	}
}
