/*
 * Steps the boss arena through colour schemes as the fight goes on. Attack events from
 * TunnelBossSequence and TunnelBossEvilBlock start a blend to the next scheme, applied to the
 * colour sphere and to one shared playground material. The same events raise progression, the
 * scheme the sphere falls back to after a death. When the player dies, the blend stops, and half a
 * second later the sphere returns to the progression scheme if the blend had gone past it. Once
 * progression passes 1, reaching the tunnel top after going above a pivot marks the level
 * complete.
 */
using UnityEngine;
using System.Collections.Generic;

public class TunnelBossColorSystem : MonoBehaviour {

	public ColorSphere colorSphere;
	public List<Transform> colorSchemes;
	public List<Material> playgroundMaterials;
	public TunnelBossSequence tunnelBossSequence;
	public TunnelBossEvilBlock evilBlock;
	List<Renderer> bossPlaygroundRenderers = new List<Renderer>();
	public List<GameObject> AreasWithBossPlayground;
	public Material bossPlaygroundMaterial;
	List<List<ColorChange>> colorLists = new List<List<ColorChange>>();
	List<Color> playgroundColors = new List<Color>();
	bool colorsStuck = true;
	Material bossPlaygroundMaterialInstance;

	public Transform tunnelTopPos;

	public Transform playerHasBeenAboveThis;

	MyCharacterController player;

	int progression;

	bool resetColors;
	float resetColorsTimer = 0;

	// Use this for initialization
	void Start () {
		tunnelBossSequence.attack += OnAttack;
		evilBlock.attack += OnEvilBlockAttack;

		player = Globals.player.GetComponent<MyCharacterController>();
		player.Killed += Killed;

		// Playground colours are stored by index to match the scheme indices, so each scheme index
		// used needs an entry.
		for (int i = 0; i < playgroundMaterials.Count; i++)
			playgroundColors.Add(playgroundMaterials[i].color);

		for (int i = 0; i < colorSchemes.Count; i++){
			colorLists.Add(new List<ColorChange>());
			foreach (ColorChange col in colorSchemes[i].GetComponentsInChildren<ColorChange>()){
				colorLists[i].Add(col);;
			}
		}

		//Start scheme colors
		foreach (ColorChange thisColor in colorSchemes[0].GetComponentsInChildren<ColorChange>()){
			foreach (ColorChange changeColor in colorSphere.GetComponentsInChildren<ColorChange>()){
				if (thisColor.sharedMaterial == changeColor.sharedMaterial)
					changeColor.targetColorMaterial.SetColor("_Color", thisColor.targetColorMaterial.GetColor("_Color"));
			}
		}

		// One material instance is shared by every renderer matched by shader below, so
		// UpdatePlaygroundColors recolours all areas at once; renderers without a material or
		// shader are skipped.
		bossPlaygroundMaterialInstance = new Material(bossPlaygroundMaterial);
		Globals.colorChangeSystem.AddDeathUpdateMaterial(bossPlaygroundMaterialInstance);

		//Get all renderers to replace material on
		foreach (GameObject area in AreasWithBossPlayground){
			foreach (Renderer rend in area.GetComponentsInChildren<Renderer>()){
				if (rend.sharedMaterial == null || rend.sharedMaterial.shader == null)
					continue;
				if (rend.sharedMaterial.shader == bossPlaygroundMaterial.shader){
					rend.sharedMaterial = bossPlaygroundMaterialInstance;
					bossPlaygroundRenderers.Add(rend);
				}
			}
		}

		
	}

	void Killed()
	{
		resetColors = true;
		resetColorsTimer = 0.5f;
		colorChangeActive = false;
		
	}

	void UpdateResetColors()
	{
		if (resetColors){
			resetColorsTimer -= Time.deltaTime;
			// After attack 4 (scheme 1, progression 0), a death restarts the blend timer and puts
			// scheme 0 back on the sphere. After attack 5, colorIndex equals progression, so
			// nothing resets.
			if (resetColorsTimer <= 0){
				if (!colorsStuck)
					colorChangeTimer = 0;
				resetColors = false;
				if (colorIndex != progression)
					ResetColors();
			}
		}
	}

	void ResetColors()
	{
		foreach (ColorChange thisColor in colorSchemes[progression].GetComponentsInChildren<ColorChange>()){
			foreach (ColorChange changeColor in colorSphere.GetComponentsInChildren<ColorChange>()){
				if (thisColor.sharedMaterial == changeColor.sharedMaterial)
					changeColor.targetColorMaterial.color = thisColor.targetColorMaterial.color;
			}
		}
	}

	/// <summary>
	/// Attack 5 locks progression at 1 only the first time, since it needs progression 0.
	/// </summary>
	void OnAttack(int attackIndex)
	{
		if (attackIndex == 4)
		{
			StartColorChange(1);
			colorsStuck = false;
		}
		if (attackIndex == 5 && progression == 0)
		{
			progression = 1;
			colorsStuck = true;
		}
		if (attackIndex == 10)
		{
			StartColorChange(2);
			colorsStuck = false;
		}
	}

	void OnEvilBlockAttack(int attackIndex)
	{
		// Any evil-block attack while progression is 1 moves it to 2.
		if (progression == 1)
		{
			progression = 2;
			colorsStuck = true;
		}
		if (attackIndex == 10)
		{
			StartColorChange(3);
			colorsStuck = false;
		}
	}

	void StartColorChange(int schemeIndex)
	{
		colorChangeActive = true;
		colorChangeTimer = 0;
		colorIndex = schemeIndex;
	}

	int colorIndex;
	bool colorChangeActive;
	float colorChangeTimer;
	bool playerColorChanged;

	void Update()
	{
		UpdatePlaygroundColors();
		// The blend is stopped only by a death, so after it completes it keeps running with frac
		// held at 1.
		if (colorChangeActive){
			colorChangeTimer += Time.deltaTime;
			UpdateBackgroundColors();
		}

		if (progression > 1)
		{

			if (hasBeenAbovePivot == false)
			{
				if (player.transform.position.y > playerHasBeenAboveThis.position.y)
				{
					hasBeenAbovePivot = true;
				}
			}
			// Completion fires once, and only when the player has been above the pivot, is on the
			// ground and is within 1 unit of the tunnel top.
			if (playerColorChanged == false && player.IsOnGround() && hasBeenAbovePivot)
			{
				if (Globals.player.transform.position.y >= tunnelTopPos.position.y - 1f){
					player.visualPlayer.SetColor(Color.white, 1f);
					ProgressAndAchivements.Level2Completed();
					playerColorChanged = true;
				}
			}
		}

		UpdateResetColors();
	}

	bool hasBeenAbovePivot = false;
	void UpdatePlaygroundColors()
	{
		float frac = Mathf.InverseLerp(0, 0.5f, colorChangeTimer);

		// With colorIndex 0, both colours are the same entry. _Slide goes from 0 to -24 over 0.5
		// s, for example -12 at 0.25 s.
		bossPlaygroundMaterialInstance.SetColor("_Color", playgroundColors[Mathf.Max(0, colorIndex-1)]);
		bossPlaygroundMaterialInstance.SetColor("_Color2", playgroundColors[colorIndex]);

		

		bossPlaygroundMaterialInstance.SetFloat("_Top", Globals.player.transform.position.y - 12);
		bossPlaygroundMaterialInstance.SetFloat("_Slide", -frac*12f*2);
	}

	void UpdateBackgroundColors()
	{
		float frac = Mathf.InverseLerp(0, 0.5f, colorChangeTimer);
		// Each ColorChange in the new scheme blends from the colour of the same shared material in
		// the previous scheme to its own colour. If there is no match it starts from white, and if
		// there are several the last one wins. colorIndex must be at least 1.
		for (int i = 0; i < colorLists[colorIndex].Count; i++){
			ColorChange currentThisColor = colorLists[colorIndex][i];
			Color currentThisColorTargetColor = currentThisColor.targetColorMaterial.color;
			Color prevThisColorTargetColor = Color.white;
			for (int r = 0; r < colorLists[colorIndex-1].Count; r++){
				ColorChange prevThisColor = colorLists[colorIndex-1][r];
				if (currentThisColor.sharedMaterial == prevThisColor.sharedMaterial)
					prevThisColorTargetColor = prevThisColor.targetColorMaterial.color;
			}

			for (int k = 0; k < colorSphere.GetColorChanges().Count; k++){
				ColorChange changeColor = colorSphere.GetColorChanges()[k];
				if (currentThisColor.sharedMaterial == changeColor.sharedMaterial)
					changeColor.targetColorMaterial.color = Color.Lerp(prevThisColorTargetColor, currentThisColorTargetColor, frac);
			}
		}
	}
}
