/*
 * Finds every renderer under the "Levels" object that uses the background cube material. After the
 * first beat, it writes the player position and the color change system's current death radius
 * into each of them every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorChangeBossBGCube : MonoBehaviour
{
	public Material bgCubeMaterial;

	List<Renderer> cubeRenderes = new List<Renderer>();

	bool isActive = false;

	void Awake()
	{
		GameObject levelsFolder = GameObject.Find("Levels");

		List<Renderer> renderers = new List<Renderer>();
		Renderer[] levelRenderers = levelsFolder.GetComponentsInChildren<Renderer>();
		foreach (Renderer r in levelRenderers)
		{
			renderers.Add(r);
		}

		foreach (Renderer r in renderers)
		{
			if (r.sharedMaterial == bgCubeMaterial)
			{
				cubeRenderes.Add(r);
			}
		}

		// Only the first beat matters, because the flag is set here and never cleared.
		GetComponent<BeatListener>().onBeat += () =>
		{
			isActive = true;
		};
	}

	void Update()
	{
		if (!isActive)
		{
			return;
		}

		float deathRadius = Globals.colorChangeSystem.GetDeathValue();

		for(int i = 0; i < cubeRenderes.Count; i++)
		{
			Renderer r = cubeRenderes[i];
			// Reading r.material gives each renderer its own material instance, so these values
			// are written once per renderer.
			r.material.SetVector("_DeathPos", Globals.player.transform.position);
			r.material.SetFloat("_Death", deathRadius);
		}
	}
}
