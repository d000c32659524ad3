/*
 * Handles colour changes for the gravity boss fight. These are driven by outside calls to
 * ChangeColor; the boss hit handler is empty. Start builds one ColorChange list per folder and
 * makes private copies of five background and wall target materials, coloured from folder 1's
 * children. The first ChangeColor applies folder 1 through the colour sphere. Later calls point
 * the five ColorChange components at the private copies and start a timed blend in Update from
 * folder count-1 to folder count. Every call also flips the player between black and white after a
 * short delay. Respawn and SetMenuColors return to folder 0 and reset the copies to folder 1's
 * colours.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossColorSystemBoss4 : MonoBehaviour {
	public Level1BossSequence bossSequence;
	public GravityBoss gravityBoss;
	
	public ColorSphere colorSphere;
	
	public List<Transform> colorFolders;
	
	int hitCount;
	
	List<List<ColorChange>> colorLists = new List<List<ColorChange>>();
	
	public bool trailer;
	
	MyCharacterController player;
	
	float colorFrac = 1;
	float targetColorFrac = 1;
	
	public ColorChange _BGColorChange3;
	public ColorChange _BGColorChange2;
	public ColorChange _BGColorChange1;
	public ColorChange _BGColorChange;
	public ColorChange _wallColorChange;
	
	Material _instance_BGColorChange3;
	Material _instance_BGColorChange2;
	Material _instance_BGColorChange1;
	Material _instance_BGColorChange;
	Material _instance_wallColorChange;
	
	Color playerTargetColor;
	bool setPlayerColor;
	
	void Start () {
		Globals.player.GetComponent<MyCharacterController>().Respawned += Respawn;
		Globals.player.GetComponent<MyCharacterController>().Killed += Kill;
		
		gravityBoss.hasBeenHit += OnBossHit;
		
		for (int i=0;i<colorFolders.Count;i++) {
			colorLists.Add(new List<ColorChange>());
			foreach (ColorChange c in colorFolders[i].GetComponentsInChildren<ColorChange>()) {
				colorLists[i].Add(c);
			}
		}
		
		// new Material makes a copy, so lerping these colours never alters the folder materials
		// the blend reads its start and end colours from.
		_instance_BGColorChange3 = new Material(_BGColorChange3.targetColorMaterial);
		_instance_BGColorChange2 = new Material(_BGColorChange2.targetColorMaterial);
		_instance_BGColorChange1 = new Material(_BGColorChange1.targetColorMaterial);
		_instance_BGColorChange = new Material(_BGColorChange.targetColorMaterial);
		_instance_wallColorChange = new Material(_wallColorChange.targetColorMaterial);
		
		// Each folder's children are read by position: 0 to 3 are the four background layers and 4
		// is the wall. Each folder therefore needs at least five children that carry a
		// ColorChange.
		_instance_BGColorChange3.color = colorFolders[1].GetChild(3).GetComponent<ColorChange>().targetColorMaterial.color;
		_instance_BGColorChange2.color = colorFolders[1].GetChild(2).GetComponent<ColorChange>().targetColorMaterial.color;
		_instance_BGColorChange1.color = colorFolders[1].GetChild(1).GetComponent<ColorChange>().targetColorMaterial.color;
		_instance_BGColorChange.color = colorFolders[1].GetChild(0).GetComponent<ColorChange>().targetColorMaterial.color;
		_instance_wallColorChange.color = colorFolders[1].GetChild(4).GetComponent<ColorChange>().targetColorMaterial.color;
		
		player = Globals.player.GetComponent<MyCharacterController>();
	}
	
	void OnBossHit () {
		
	}
	
	void Kill () {
	}
	
	void Respawn () {
		// The guard skips the reset when no colour change has happened since the last one.
		if (gameObject.active && colorChangeCount > 0) {
			colorchangeActive = false;
			UpdateColor(0);
			colorChangeCount = 0;
			player.visualPlayer.SetColor(Color.white, 1);
			setPlayerColor = false;
			_instance_BGColorChange3.color = colorFolders[1].GetChild(3).GetComponent<ColorChange>().targetColorMaterial.color;
			_instance_BGColorChange2.color = colorFolders[1].GetChild(2).GetComponent<ColorChange>().targetColorMaterial.color;
			_instance_BGColorChange1.color = colorFolders[1].GetChild(1).GetComponent<ColorChange>().targetColorMaterial.color;
			_instance_BGColorChange.color = colorFolders[1].GetChild(0).GetComponent<ColorChange>().targetColorMaterial.color;
			_instance_wallColorChange.color = colorFolders[1].GetChild(4).GetComponent<ColorChange>().targetColorMaterial.color;
		}
	}
	
	/// <summary>
	/// Performs the same reset as Respawn, but with no guard and without touching the counters or
	/// the player colour.
	/// </summary>
	public void SetMenuColors () {
		UpdateColor(0);
		_instance_BGColorChange3.color = colorFolders[1].GetChild(3).GetComponent<ColorChange>().targetColorMaterial.color;
		_instance_BGColorChange2.color = colorFolders[1].GetChild(2).GetComponent<ColorChange>().targetColorMaterial.color;
		_instance_BGColorChange1.color = colorFolders[1].GetChild(1).GetComponent<ColorChange>().targetColorMaterial.color;
		_instance_BGColorChange.color = colorFolders[1].GetChild(0).GetComponent<ColorChange>().targetColorMaterial.color;
		_instance_wallColorChange.color = colorFolders[1].GetChild(4).GetComponent<ColorChange>().targetColorMaterial.color;
	}
	
	float changeColorTimer;
	int colorChangeCount = 0;
	bool colorchangeActive;
	public void ChangeColor () {
		colorChangeCount ++;
		setPlayerColor = true;
		changeColorTimer = 0;
		// With count 1, only the sphere materials swap. From count 2 on, the blend reads
		// colorFolders[count], so the list must hold at least count+1 folders.
		if (colorChangeCount == 1) {
			UpdateColor(1);
		} else {
			colorchangeActive = true;
			allBGColorsChanged = false;
			colorChangeTimer = 0;
			// From here on these components show the private copies, so the colours written in
			// UpdateColorTransition become visible.
			_BGColorChange3.targetColorMaterial = _instance_BGColorChange3;
			_BGColorChange2.targetColorMaterial = _instance_BGColorChange2;
			_BGColorChange1.targetColorMaterial = _instance_BGColorChange1;
			_BGColorChange.targetColorMaterial = _instance_BGColorChange;
			_wallColorChange.targetColorMaterial = _instance_wallColorChange;
		}
	}
	
	void UpdateColor (int index) {
		for (int i=0;i<colorLists[index].Count;i++) {
			ColorChange current = colorLists[index][i];
			List<ColorChange> sphereColorList = colorSphere.GetColorChanges();
			for (int j=0;j<sphereColorList.Count;j++) {
				ColorChange sphereColorChange = sphereColorList[j];
				if (sphereColorChange.sharedMaterial == current.sharedMaterial) {
					sphereColorChange.targetColorMaterial = current.targetColorMaterial;
				}
			}
		}
	}
	
	float colorChangeTimer;
	bool allBGColorsChanged;
	void UpdateColorTransition () {
		colorChangeTimer += Time.deltaTime;
		
		// Only the BG3 layer is blended, over the first 0.5 s. At just over 0.6 s, all four
		// background copies jump to the new folder's colours.
		float bg3Frac = Mathf.InverseLerp(0,.5f,colorChangeTimer);
		
		if (!allBGColorsChanged) {
			_instance_BGColorChange3.color = Color.Lerp(colorFolders[colorChangeCount-1].GetChild(3).GetComponent<ColorChange>().targetColorMaterial.color,
				colorFolders[colorChangeCount].GetChild(3).GetComponent<ColorChange>().targetColorMaterial.color, bg3Frac);
			if (colorChangeTimer > .6f) {
				allBGColorsChanged = true;
				_instance_BGColorChange3.color = colorFolders[colorChangeCount].GetChild(3).GetComponent<ColorChange>().targetColorMaterial.color;
				_instance_BGColorChange2.color = colorFolders[colorChangeCount].GetChild(2).GetComponent<ColorChange>().targetColorMaterial.color;
				_instance_BGColorChange1.color = colorFolders[colorChangeCount].GetChild(1).GetComponent<ColorChange>().targetColorMaterial.color;
				_instance_BGColorChange.color = colorFolders[colorChangeCount].GetChild(0).GetComponent<ColorChange>().targetColorMaterial.color;
			}
		}
		
		// The wall blends from 0.4 s to 1.2 s, so at 0.8 s it is halfway. On the second change it
		// blends from 0 to 0.75 s instead, where 0.8 s is already fully done.
		float wallFrac = Mathf.InverseLerp(.4f,1.2f,colorChangeTimer);
		if (colorChangeCount == 2) {
			wallFrac = Mathf.InverseLerp(0,.75f,colorChangeTimer);
		}
		
		_instance_wallColorChange.color = Color.Lerp(colorFolders[colorChangeCount-1].GetChild(4).GetComponent<ColorChange>().targetColorMaterial.color,
			colorFolders[colorChangeCount].GetChild(4).GetComponent<ColorChange>().targetColorMaterial.color, wallFrac);
		
		// The blend stops only when both the wall and the background are done: after about 1.2 s
		// normally, and after about 0.75 s on the second change.
		if (wallFrac >= 1 && allBGColorsChanged) {
			colorchangeActive = false;
		}
	}
	
	void Update () {
		if (setPlayerColor) {
			changeColorTimer += Time.deltaTime;
			// After about 0.075 s the player flips once. A red channel above 0.5 is treated as
			// white and turns black; anything else turns white.
			if (changeColorTimer > .075f) {
				if (player.visualPlayer.GetColor().r > .5f) {
					player.visualPlayer.SetColor(Color.black, 1);
				} else {
					player.visualPlayer.SetColor(Color.white, 1);
				}
				setPlayerColor = false;
			}
		}
		
		if (colorchangeActive) {
			UpdateColorTransition();
		}
	}
}
