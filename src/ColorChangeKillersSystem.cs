/*
 * Moves every renderer under "Levels" that uses the killer material onto one copy of it. Each
 * frame it writes death, player position, random UV offset, scale and time values into that copy
 * and into any material registered through AddUniqueMaterial. It registers itself in Globals in
 * Awake so other scripts can reach it.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorChangeKillersSystem : MonoBehaviour
{
	public Material killerMaterial;
	Material killerMaterialSharedInstance;

	List<Material> uniqueMaterials = new List<Material>();

	void Awake()
	{
		Globals.killerColorChangeSystem = this;
	}

	// Use this for initialization
	void Start()
	{
		GameObject levelsFolder = GameObject.Find("Levels");

		List<Renderer> renderers = new List<Renderer>();
		Renderer[] levelRenderers = levelsFolder.GetComponentsInChildren<Renderer>();
		foreach (Renderer r in levelRenderers)
		{
			renderers.Add(r);
		}

		// One copy shared by all matched renderers lets a single set of shader writes in Update
		// reach every killer at once, without changing the material asset.
		killerMaterialSharedInstance = new Material(killerMaterial);

		for (int i = 0; i < renderers.Count; i++)
		{
			Renderer r = renderers[i];

			if (r.sharedMaterial == killerMaterial)
			{
				r.material = killerMaterialSharedInstance;
				r.sharedMaterial = killerMaterialSharedInstance;
			}
		}
	}

	public void AddUniqueMaterial(Material m)
	{
		uniqueMaterials.Add(m);
	}

	void UpdateMaterial(Material m)
	{
		float deathRadius = Globals.colorChangeSystem.GetDeathValue();

		m.SetVector("_DeathPos", Globals.player.transform.position);
		m.SetFloat("_Death", deathRadius);
		// A new random offset is chosen every frame, from -100 to 100 on both axes.
		m.SetVector("_UVOffset", new Vector4(Random.Range(-100.0f, 100.0f), Random.Range(-100.0f, 100.0f), 0.0f, 0.0f));
		// Example: an orthographic size of 4.25 gives a scale of 2.
		m.SetFloat("_Scale", 8.5f / Camera.main.orthographicSize);
		m.SetFloat("_TotalTime", Time.time);
	}

	void Update()
	{
		UpdateMaterial(killerMaterialSharedInstance);

		for(int i = 0; i < uniqueMaterials.Count; i++)
		{
			Material m = uniqueMaterials[i];

			UpdateMaterial(m);
		}
	}
}
