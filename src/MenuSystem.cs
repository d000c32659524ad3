/*
 * Runs the level-select hub: it listens for four normal keys and up to four mirror-variant keys
 * being collected, sets mirror mode and the mirror track's mute from the camera's mirrored state,
 * and tints the color sphere with that key's two materials. When the sphere starts expanding, the
 * player is frozen and FixedUpdate counts up a timer; once it passes 0.66 s, the key at index 0 of
 * the boss gate's attached keys picks the scene to load. Each physics step also lowers keys toward
 * keyDownPos when the player is near and saved progress allows it. Update bends the ambient pitch
 * with the invert-colors effect.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuSystem : MonoBehaviour {
    /// <summary>
    /// Both ambient tracks are pitch-shifted together in Update, and only when both are assigned.
    /// </summary>
    public AudioSource ambientTrack1;
    public AudioSource ambientTrack2;
    /// <summary>
    /// Unmuted or muted on every key pickup; when the color sphere opens, it is stopped outright if
    /// its volume is zero.
    /// </summary>
    public AudioSync mirrorTrack;

    /// <summary>
    /// The first entry of this gate's attached keys decides which scene FixedUpdate loads.
    /// </summary>
    public BossGate beatSwitch;
	public ColorSphere colorSphere;
    /// <summary>
    /// The four normal keys must be assigned: Start subscribes to them without a null check, and
    /// UpdateKeyPos and FixedUpdate read them directly.
    /// </summary>
    public GateKey level1Key, level2Key, level3Key, level4Key;
    /// <summary>
    /// Mirror keys are optional; each is subscribed only if assigned, and UpdateKeyPos handles the
    /// mirror set only when level1KeyMirror is assigned.
    /// </summary>
    public GateKey level1KeyMirror, level2KeyMirror, level3KeyMirror, level4KeyMirror;
	/// <summary>
	/// Only the y of this transform is used, as the height that lowered keys move toward.
	/// </summary>
	public Transform keyDownPos;
	public Renderer Gate3DUp, Gate3DDown;
	/// <summary>
	/// Each Up/Down pair is handed to SetColorSphereColors when the matching key, normal or mirror,
	/// is collected.
	/// </summary>
	public Material key1MaterialUp, key1MaterialDown;
    public Material key2MaterialUp, key2MaterialDown;
    public Material key3MaterialUp, key3MaterialDown;
    public Material key4MaterialUp, key4MaterialDown;
    public AudioSync audioToFade;
    public AudioSource stopThisSound;
    public List<string> materialNames;
    public bool endOfDEMO;
    /// <summary>
    /// Hidden once saved progress reaches 4, both at Start and whenever the object is enabled
    /// again.
    /// </summary>
    public GameObject mirrorLevelsHideBlock;
	
	/// <summary>
	/// loadActive is set only by OnColorSphereExpand, and loadTimer only grows from then on, so the
	/// countdown to the scene load runs once per menu visit.
	/// </summary>
	private bool loadActive;
	private float loadTimer;
    /// <summary>
    /// Cached from the camera in Start; Update reads its isActive value every frame.
    /// </summary>
    private MyInvertColorsEffect invertColorsEffect;
    /// <summary>
    /// At -1 nothing is hidden; at 1 or 2 FixedUpdate hides the first one or two normal keys while
    /// progress is below 4.
    /// </summary>
    public int menuIndex = -1;
	
	void Awake()
	{
	}

    void SwapKeyReferences(GateKey key1, GateKey key2)
    {
        GateKey tempKey = key1;
        key1 = key2;
        key2 = tempKey;
    }
	
	void Start() 
    {
        // Entering the menu with mirror mode already on makes the mirror track fade in and play
        // unmuted.
        if (MirrorModeManager.mirrorModeActive)
        {
            mirrorTrack.fadeInOnPlay = true;
            mirrorTrack.GetComponent<AudioSource>().mute = false;
        }
        invertColorsEffect = Globals.Camera.GetComponent<MyInvertColorsEffect>();
		colorSphere.colorSphereOpened += OnColorSphereOpen;
		colorSphere.colorSphereExpanding += OnColorSphereExpand;
        level1Key.keyCollectedEvent += OnKey1Collected;
        level2Key.keyCollectedEvent += OnKey2Collected;
        level3Key.keyCollectedEvent += OnKey3Collected;
        level4Key.keyCollectedEvent += OnKey4Collected;
        if (level1KeyMirror != null)
            level1KeyMirror.keyCollectedEvent += OnKey1CollectedMirror;
        if (level2KeyMirror != null)
            level2KeyMirror.keyCollectedEvent += OnKey2CollectedMirror;
        if (level3KeyMirror != null)
            level3KeyMirror.keyCollectedEvent += OnKey3CollectedMirror;
        if (level4KeyMirror != null)
            level4KeyMirror.keyCollectedEvent += OnKey4CollectedMirror;

        // The same check runs in OnEnable, so the block also stays hidden when this object is
        // switched off and on again.
        if (Globals.save_LevelProgress >= 4 && mirrorLevelsHideBlock != null)
        {
            mirrorLevelsHideBlock.SetActive(false);
        }
    }

    void OnEnable()
    {
        if (Globals.save_LevelProgress >= 4 && mirrorLevelsHideBlock != null)
        {
            mirrorLevelsHideBlock.SetActive(false);
        }
    }
    
    /// <summary>
    /// The upper gate's unmasked color takes the Down color and the lower gate's takes the Up
    /// color, while both get the same _ColorUp/_ColorDown pair. For key 2, for example, the upper
    /// gate is unmasked in key2MaterialDown's color. Assigning through Renderer.material gives each
    /// renderer its own material instance, so the shared assets are left unchanged.
    /// </summary>
    void SetColorSphereColors(Material colorUp, Material colorDown)
    {
        colorSphere.GateRendererUp.material.SetColor("_UnmaskedColor", colorDown.color);
        colorSphere.GateRendererUp.material.SetColor("_ColorUp", colorUp.color);
        colorSphere.GateRendererUp.material.SetColor("_ColorDown", colorDown.color);
        colorSphere.GateRendererDown.material.SetColor("_UnmaskedColor", colorUp.color);
        colorSphere.GateRendererDown.material.SetColor("_ColorUp", colorUp.color);
        colorSphere.GateRendererDown.material.SetColor("_ColorDown", colorDown.color);

        // Every ColorChange under the sphere is retargeted to the Up material, whatever it
        // targeted before.
        foreach (ColorChange colorChange in colorSphere.GetComponentsInChildren<ColorChange>())
        {
            colorChange.targetColorMaterial = colorUp;
        }
    }
    
    void ClearCurrentKey(GateKey newKey)
    {
    }

    /// <summary>
    /// A normal key turns mirror mode on only if the camera is already mirrored. The mirror-key
    /// handlers below invert this, so picking up a mirror key in the unmirrored view is what
    /// switches mirror mode on.
    /// </summary>
    void OnKey1Collected()
    {
        if (!Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored())
        {
            MirrorModeManager.mirrorModeActive = false;

            mirrorTrack.Mute();
        }
        else
        {
            MirrorModeManager.mirrorModeActive = true;
            mirrorTrack.UnMute();
        }

        SetColorSphereColors(key1MaterialUp, key1MaterialDown);
        ClearCurrentKey(level1Key);
    }
    /// <summary>
    /// Same logic as OnKey1Collected, with key 2's materials.
    /// </summary>
    void OnKey2Collected()
    {
        if (!Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored())
        {
            MirrorModeManager.mirrorModeActive = false;

            mirrorTrack.Mute();
        }
        else
        {
            MirrorModeManager.mirrorModeActive = true;
            mirrorTrack.UnMute();
        }

        SetColorSphereColors(key2MaterialUp, key2MaterialDown);
        ClearCurrentKey(level2Key);
    }
    /// <summary>
    /// Same logic as OnKey1Collected, with key 3's materials.
    /// </summary>
    void OnKey3Collected()
    {
        if (!Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored())
        {
            MirrorModeManager.mirrorModeActive = false;

            mirrorTrack.Mute();
        }
        else
        {
            MirrorModeManager.mirrorModeActive = true;
            mirrorTrack.UnMute();
        }
        SetColorSphereColors(key3MaterialUp, key3MaterialDown);
        ClearCurrentKey(level3Key);
    }
    /// <summary>
    /// Same logic as OnKey1Collected, with key 4's materials.
    /// </summary>
    void OnKey4Collected()
    {
        if (!Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored())
        {
            MirrorModeManager.mirrorModeActive = false;

            mirrorTrack.Mute();
        }
        else
        {
            MirrorModeManager.mirrorModeActive = true;
            mirrorTrack.UnMute();
        }
        SetColorSphereColors(key4MaterialUp, key4MaterialDown);
        ClearCurrentKey(level4Key);
    }
    /// <summary>
    /// Inverse of the normal handlers: unmirrored camera means mirror mode on and the mirror track
    /// audible, mirrored camera means the reverse.
    /// </summary>
    void OnKey1CollectedMirror()
    {

        if (!Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored())
        {
            MirrorModeManager.mirrorModeActive = true;
            mirrorTrack.UnMute();
        }
        else
        {
            MirrorModeManager.mirrorModeActive = false;
            mirrorTrack.Mute();
        }

        SetColorSphereColors(key1MaterialUp, key1MaterialDown);
        ClearCurrentKey(level1KeyMirror);
    }
    void OnKey2CollectedMirror()
    {

        if (!Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored())
        {
            MirrorModeManager.mirrorModeActive = true;
            mirrorTrack.UnMute();
        }
        else
        {
            MirrorModeManager.mirrorModeActive = false;
            mirrorTrack.Mute();
        }

        SetColorSphereColors(key2MaterialUp, key2MaterialDown);
        ClearCurrentKey(level2KeyMirror);
    }
    void OnKey3CollectedMirror()
    {

        if (!Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored())
        {
            MirrorModeManager.mirrorModeActive = true;
            mirrorTrack.UnMute();
        }
        else
        {
            MirrorModeManager.mirrorModeActive = false;
            mirrorTrack.Mute();
        }

        SetColorSphereColors(key3MaterialUp, key3MaterialDown);
        ClearCurrentKey(level3KeyMirror);
    }
    void OnKey4CollectedMirror()
    {

        if (!Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored())
        {
            MirrorModeManager.mirrorModeActive = true;
            mirrorTrack.UnMute();
            
        }
        else
        {
            MirrorModeManager.mirrorModeActive = false;
            mirrorTrack.Mute();
        }
            

        SetColorSphereColors(key4MaterialUp, key4MaterialDown);
        ClearCurrentKey(level4KeyMirror);
    }
    void OnColorSphereOpen()
    {
        // A mirror track left at zero volume is stopped entirely; an audible one keeps playing
        // into the sphere transition.
        if (mirrorTrack.GetComponent<AudioSource>().volume <= 0)
        {
            mirrorTrack.GetComponent<AudioSource>().Stop();
        }
        if (stopThisSound)
        {
            stopThisSound.Stop();
        }
    }
    /// <summary>
    /// Pausing and then disabling the controller freezes the player; setting loadActive starts the
    /// load countdown in FixedUpdate.
    /// </summary>
    void OnColorSphereExpand()
    {
        Globals.player.GetComponent<MyCharacterController>().PauseLogic();
        Globals.player.GetComponent<MyCharacterController>().enabled = false;
        loadActive = true;
    }
	
	/// <summary>
	/// Keys lower only while the player is within 10 units in both x and y of the level-1 key or
	/// the level-3 key. In the unmirrored view the thresholds for keys 1 to 4 are progress 0, 2, 3
	/// and 4; in the mirrored view they are 4, 5, 6, and 7 plus the bonus stage. For example,
	/// progress 3 unmirrored lowers keys 1 to 3 and leaves key 4 up. Only idleTarget's y changes.
	/// MoveTowards steps at most 7.5 units per second, so it stops exactly at keyDownPos.y without
	/// overshooting.
	/// </summary>
	void UpdateKeyPos()
	{
        if ((Mathf.Abs(level1Key.transform.position.x - Globals.player.transform.position.x) < 10f
           && Mathf.Abs(level1Key.transform.position.y - Globals.player.transform.position.y) < 10f) ||
            (Mathf.Abs(level3Key.transform.position.x - Globals.player.transform.position.x) < 10f
           && Mathf.Abs(level3Key.transform.position.y - Globals.player.transform.position.y) < 10f))
        {
			if ((!Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored() && Globals.save_LevelProgress >= 0) ||
                (Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored() && Globals.save_LevelProgress >= 4))
        	{
 			    Vector3 targetPos1 = level1Key.idleTarget.transform.position;
           	    targetPos1.y = keyDownPos.position.y;
            	level1Key.idleTarget.transform.position = Vector3.MoveTowards(level1Key.idleTarget.transform.position, targetPos1, Time.deltaTime * 7.5f);
        	}
			if ((!Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored() && Globals.save_LevelProgress >= 2) ||
                (Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored() && Globals.save_LevelProgress >= 5))
        	{
				Vector3 targetPos2 = level2Key.idleTarget.transform.position;
            	targetPos2.y = keyDownPos.position.y;
            	level2Key.idleTarget.transform.position = Vector3.MoveTowards(level2Key.idleTarget.transform.position, targetPos2, Time.deltaTime * 7.5f);
        	}
			if ((!Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored() && Globals.save_LevelProgress >= 3) ||
                (Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored() && Globals.save_LevelProgress >= 6))
        	{
        	    Vector3 targetPos3 = level3Key.idleTarget.transform.position;
            	targetPos3.y = keyDownPos.position.y;
            	level3Key.idleTarget.transform.position = Vector3.MoveTowards(level3Key.idleTarget.transform.position, targetPos3, Time.deltaTime * 7.5f);
        	}
			if ((!Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored() && Globals.save_LevelProgress >= 4) ||
                (Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored() && Globals.save_LevelProgress >= 7 && Globals.save_bonusStage))
        	{
 				Vector3 targetPos4 = level4Key.idleTarget.transform.position;
            	targetPos4.y = keyDownPos.position.y;
            	level4Key.idleTarget.transform.position = Vector3.MoveTowards(level4Key.idleTarget.transform.position, targetPos4, Time.deltaTime * 7.5f);
			}
        }


        // Mirror keys always lower in the mirrored view. In the unmirrored view they follow the
        // progress thresholds 4, 5, 6, and 7 plus the bonus stage. The proximity test here checks
        // the level-1 and level-3 mirror keys.
        if (level1KeyMirror != null)
        {
            if ((Mathf.Abs(level1KeyMirror.transform.position.x - Globals.player.transform.position.x) < 10f
            && Mathf.Abs(level1KeyMirror.transform.position.y - Globals.player.transform.position.y) < 10f) ||
             (Mathf.Abs(level3KeyMirror.transform.position.x - Globals.player.transform.position.x) < 10f
            && Mathf.Abs(level3KeyMirror.transform.position.y - Globals.player.transform.position.y) < 10f))
            {
                
                if (Globals.save_LevelProgress >= 4 || Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored())
                {
                    Vector3 targetPos1 = level1KeyMirror.idleTarget.transform.position;
                    targetPos1.y = keyDownPos.position.y;
                    level1KeyMirror.idleTarget.transform.position = Vector3.MoveTowards(level1KeyMirror.idleTarget.transform.position, targetPos1, Time.deltaTime * 7.5f);
                }

                if (Globals.save_LevelProgress >= 5 || Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored())
                {

                    Vector3 targetPos2 = level2KeyMirror.idleTarget.transform.position;
                    targetPos2.y = keyDownPos.position.y;
                    level2KeyMirror.idleTarget.transform.position = Vector3.MoveTowards(level2KeyMirror.idleTarget.transform.position, targetPos2, Time.deltaTime * 7.5f);
                }

                if (Globals.save_LevelProgress >= 6 || Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored())
                {
                    Vector3 targetPos3 = level3KeyMirror.idleTarget.transform.position;
                    targetPos3.y = keyDownPos.position.y;
                    level3KeyMirror.idleTarget.transform.position = Vector3.MoveTowards(level3KeyMirror.idleTarget.transform.position, targetPos3, Time.deltaTime * 7.5f);
                }
                
                if ((Globals.save_LevelProgress >= 7 && Globals.save_bonusStage) || Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored())
                {
                    Vector3 targetPos4 = level4KeyMirror.idleTarget.transform.position;
                    targetPos4.y = keyDownPos.position.y;
                    level4KeyMirror.idleTarget.transform.position = Vector3.MoveTowards(level4KeyMirror.idleTarget.transform.position, targetPos4, Time.deltaTime * 7.5f);
                }
            }
        }
	}
    
    void Update()
    {
        if (ambientTrack1 != null && ambientTrack2 != null)
        {
            // Mathf.Lerp clamps isActive to 0..1, so pitch stays between 1 and 1.122462; an
            // isActive of 0.5 gives about 1.061.
            ambientTrack1.pitch = Mathf.Lerp(1f, 1.122462f, invertColorsEffect.isActive);
            ambientTrack2.pitch = Mathf.Lerp(1f, 1.122462f, invertColorsEffect.isActive);
        }
    }
	
	void FixedUpdate()
	{
        // This check repeats every physics step, so a key switched back on is hidden again while
        // progress stays below 4.
        if (menuIndex == 1 && Globals.save_LevelProgress < 4 && level1Key.gameObject.active)
        {
            level1Key.gameObject.SetActive(false);
        }
        if (menuIndex == 2 && Globals.save_LevelProgress < 4)
        {
            if (level1Key.gameObject.active)
            {
                level1Key.gameObject.SetActive(false);
            }
            if (level2Key.gameObject.active)
            {
                level2Key.gameObject.SetActive(false);
            }
        }
		// Inside FixedUpdate, Time.deltaTime returns the fixed step, so the key speed in
		// UpdateKeyPos is per second of simulation.
		UpdateKeyPos();
		if(loadActive)
        {
            // Velocity is zeroed and logic paused on every step so the player cannot drift during
            // the countdown.
            Globals.player.GetComponent<MyCharacterController>().SetVelocity(Vector2.zero);
            Globals.player.GetComponent<MyCharacterController>().PauseLogic();
			loadTimer += Time.deltaTime;
            // Cleared so the next scene's SpawnPoint takes its normal spawn path instead of the
            // mirror-respawn one.
            MirrorModeManager.respawnFromMirror = false;
			
			// Past 0.66 s this branch runs on every step until a scene loads. If endOfDEMO is set
			// and key 3 or 4 is attached, it returns each time and nothing loads.
			if(loadTimer > 0.66f) 
			{
                // The normal and mirror variants of a key load the same scene; the difference
                // between them is carried by mirrorModeActive, which was set on pickup. The gate
                // must hold at least one attached key for index 0 to exist.
                if (beatSwitch.GetAttachedKeys()[0] == level1Key || beatSwitch.GetAttachedKeys()[0] == level1KeyMirror)
                {
                    Application.LoadLevel("Level1_BeatsAndJumps");
                }
                else if (beatSwitch.GetAttachedKeys()[0] == level2Key || beatSwitch.GetAttachedKeys()[0] == level2KeyMirror)
                {
                    Application.LoadLevel("Level2_SnakesAndLasers");
                }
                else if (beatSwitch.GetAttachedKeys()[0] == level3Key || beatSwitch.GetAttachedKeys()[0] == level3KeyMirror)
                {
                    if (endOfDEMO) return;
                    Application.LoadLevel("Level3_Scales");
                }
                else if (beatSwitch.GetAttachedKeys()[0] == level4Key || beatSwitch.GetAttachedKeys()[0] == level4KeyMirror)
                {
                    if (endOfDEMO) return;
                    Application.LoadLevel("Level4_Test");
                }
                else
                {
                    // With no match, this error is logged again on every physics step.
                    Debug.LogError("Error loading level!!!!", this.gameObject);
                }
            }
		}
	}
}
