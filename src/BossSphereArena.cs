/*
 * Runs a boss arena sequence. Start subscribes to beat listeners, color sphere events, the initial
 * cube's hit event and the pattern's part-done events, and those handlers set flags that Update
 * polls each frame. When the sphere expands, the player is pinned at the target position and the
 * three background block layers get spawn states with colors from three material lists. After the
 * first cube hit, beats cycle those colors. Parts 1 and 2 each scale one layer out and the next
 * one in. Part 3 arms a final rotation of layer 3 that ends by recording completion and loading
 * the menu scene.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossSphereArena : MonoBehaviour
{
    public SphereBossControls controls;
    public DirectionCubePattern pattern;
    public ColorSphere colorSphere;
    public CameraZone camZone;
    public Transform sphere;
    public Transform sphereTargetPos;
    public GameObject oldGround;
    public AnimationCurve enterAnimationCurve;
    public AnimationCurve scaleOutAnimationCurve;
    public List<Material> backgroundMaterials;
    public List<Material> backgroundMaterials2;
    public List<Material> backgroundMaterials3;
    public Transform bgBlocks1Parent;
    public Transform bgBlocks2Parent;
    public Transform bgBlocks3Parent;
    public Transform bgEndMenuParent;
    public Transform bg3Inner;
    public DirectionCubeInitial initialCube;
    public BeatListener startRotationBeat;
    public BeatListener initialCubeEnterSceneBeat;
    public BeatListener colorBlinkBeat;
    public BeatListener colorBlinkBeatDeath;
    public BeatListener startColorBlinking;
    public BeatListener sendInGunBeat;
    public BeatListener startFinalRotationBeat;
    public GameObject endBGNoise;
    public Transform endPlayerCylinder;
    public List<Renderer> disableRenderersOnStarted;
    public CameraZone endCameraZone;
    public GateKey bossKey;
    public Renderer keyHider;
    public BeatListener keyHideBeat;

    public AnimationCurve EndRotationCurve;

    public Transform endCylinderRotater;

    /// <summary>
    /// Set only by OnColorExpand and never cleared, so from then on Update zeroes the player's
    /// velocity and snaps it to sphereTargetPos every frame.
    /// </summary>
    bool sphereEnterArena;
    /// <summary>
    /// Starts below zero so the entry stages lag the expand event. At 1.5 units per second, 0.1 is
    /// reached after about 0.23 s, 1 after about 0.83 s and 2.1 after about 1.57 s.
    /// </summary>
    float enterTimer = -0.25f;
    Vector3 sphereStartPos;
    Vector3 sphereStartScale;
    /// <summary>
    /// Gate for background color cycling. It is set by the first initial cube hit and cleared in
    /// OnPart3Done.
    /// </summary>
    bool colorBlinkActive;


    List<Transform> bgBlocks = new List<Transform> ();
    List<Transform> bgBlocks2 = new List<Transform> ();
    List<Transform> bgBlocks3 = new List<Transform> ();
    bool cameraActivated;
    bool controlsActivated;
    bool markersActive;

    /// <summary>
    /// Offset into the material lists for blinking. OnColorBlink keeps it in
    /// 0..backgroundMaterials.Count-1.
    /// </summary>
    int colorBlinkIndex;
    /// <summary>
    /// Outgoing and incoming layer parents for UpdateScalePatterns, assigned by OnPart1Done and
    /// OnPart2Done.
    /// </summary>
    Transform scaleOutPattern;
    Transform scaleInPattern;

    bool scalePatternsActive;
    float scaleTimer;

    bool cylinderColorChangeActive;
    float cylinderColorChangeTimer;

    bool startEndRotation;
    /// <summary>
    /// Counts startFinalRotationBeat beats after part 3. The end rotation starts on the second one.
    /// </summary>
    int finalRotationBeatCount;

    bool endRotationActive;
    /// <summary>
    /// Starts at -1, and the curve is sampled at timer*0.09, so the curve input reaches 1 about
    /// 12.1 s after StartEndRotation.
    /// </summary>
    float endRotationTimer = -1;

    bool endCamActivated = false;

    /// <summary>
    /// Keeps ProgressAndAchivements.Level3Completed to a single call, even though UpdateEndRotation
    /// runs every frame past the threshold.
    /// </summary>
    bool levelProgressDataSet;

	// Use this for initialization
	void Start ()
    {
        // All event wiring happens here, so referenced components must already exist. Handlers
        // only set flags or trigger one-shot actions; timing is driven by the beat listeners.
        colorSphere.colorSphereOpened += OnColorOpen;
        colorSphere.colorSphereExpanding += OnColorExpand;
        colorSphere.colorSphereCharging += OnColorCharge;

        startRotationBeat.onBeat += OnStartRotation;
        initialCubeEnterSceneBeat.onBeat += ()=>
        {
            initialCube.ArenaIntroCompleted();
        };

        colorBlinkBeat.onBeat += OnColorBlink;
        colorBlinkBeatDeath.onBeat += OnColorBlinkDeath;


        startFinalRotationBeat.onBeat += OnStartFinalRotationBeat;

        initialCube.cubeHit += OnInitialCubeHit;

        sendInGunBeat.onBeat += OnSendInGun;
         
        keyHideBeat.onBeat += OnKeyHide;

        pattern.part1DoneEvent += OnPart1Done;
        pattern.part2DoneEvent += OnPart2Done;
        pattern.part3DoneEvent += OnPart3Done;

        sphereStartPos = sphere.position;
        sphereStartScale = sphere.transform.localScale;

        // Direct children are collected in hierarchy order. That order sets the stagger delays and
        // the material cycling in the methods below.
        for (int i = 0; i < bgBlocks1Parent.GetChildCount(); i++)
        {
            bgBlocks.Add(bgBlocks1Parent.GetChild(i));
        }


        for (int i = 0; i < bgBlocks2Parent.GetChildCount(); i++)
        {
            bgBlocks2.Add(bgBlocks2Parent.GetChild(i));
        }

        for (int i = 0; i < bgBlocks3Parent.GetChildCount(); i++)
        {
            bgBlocks3.Add(bgBlocks3Parent.GetChild(i));
        }

        // Layers 2 and 3 start invisible at zero scale. UpdateScalePatterns grows each one in when
        // the preceding part finishes.
        bgBlocks2Parent.localScale = Vector3.zero;
        bgBlocks3Parent.localScale = Vector3.zero;

        // The end noise and the player cylinder stay hidden until StartEndRotation and OnPart3Done
        // turn them on.
        endBGNoise.GetComponent<Renderer>().enabled = false;

        endPlayerCylinder.GetComponent<Renderer>().enabled = false;

	}

    void OnSendInGun()
    {
        controls.MoveInWeaponTriangle();
    }

    /// <summary>
    /// Hides every renderer on the key object and its children, plus the separate keyHider
    /// renderer.
    /// </summary>
    void OnKeyHide()
    {
        foreach (var item in bossKey.gameObject.GetComponentsInChildren<Renderer>())
        {
            item.enabled = false;
        }

        keyHider.GetComponent<Renderer>().enabled = false;
    }


    /// <summary>
    /// Only the first hit has an effect. It enables color blinking and hides the listed renderers
    /// once; later hits find colorBlinkActive already true.
    /// </summary>
    void OnInitialCubeHit(DirectionCube cube)
    {
        if (!colorBlinkActive)
        {
            colorBlinkActive = true;
            foreach (var item in disableRenderersOnStarted)
            {
                item.enabled = false;
            }
        }
    }


    /// <summary>
    /// Layer 1 blocks get a start value staggered by 0.15 per index (the fifth block gets 0.6).
    /// Layers 2 and 3, still at zero scale, all get 0 and 0.01.
    /// </summary>
    void OnStartRotation()
    {
        int count = 0;

        foreach (var item in bgBlocks)
        {
            item.GetComponent<BossRotaterBGCube>().SetInitialRotationState(count * 0.15f, 1.5f, -90);
            count++;
        }


        count = 0;

        foreach (var item in bgBlocks2)
        {
            item.GetComponent<BossRotaterBGCube>().SetInitialRotationState(0,0.01f, -90);

            count++;
        }

        count = 0;

        foreach (var item in bgBlocks3)
        {
            item.GetComponent<BossRotaterBGCube>().SetInitialRotationState(0, 0.01f, -90);

            count++;
        }
             
    }

    void OnColorOpen()
    {
    }

    void OnColorCharge()
    {
        camZone.EnableBlendIn();
    }

    /// <summary>
    /// Picks each block's material by wrapping its index through repeated subtraction. For example,
    /// 7 blocks and 3 materials give 0,1,2,0,1,2,0. The offset passed along falls by 3 per block
    /// from 33 and is clamped at 0 (33, 30, …, 3, 0, 0), while the first argument grows by 0.1 per
    /// block from 2.6.
    /// </summary>
    void InitializeBGBlockList(List<Transform> blocks, List<Material> materials)
    {
        int count = 0; 
        float offset = 33;

        foreach (var item in blocks)
        {
            BossRotaterBGCube bgCube = item.GetComponent<BossRotaterBGCube>();
            int index = count;

            while (index >= materials.Count)
            {
                index -= materials.Count;
            }

            Color col = materials[index].color;
            // The death color comes from each material's _Color3 property, next to its main color.
            Color deathColor = materials[index].GetColor("_Color3");
            bgCube.SetSpawnCubesState(2.6f + count * 0.1f, 1.7f, -180,offset, col, deathColor);

            offset = Mathf.Max(0,offset - 3);
            count++;

        }
    }

    /// <summary>
    /// Entry into the arena: gives a 0.85 s respawn delay, pauses player logic, and freezes the
    /// visual player in its run-left pose by disabling VisualShapes after setting it. It then snaps
    /// the sphere to its target and initializes all three layers.
    /// </summary>
    void OnColorExpand()
    {
        sphereEnterArena = true;
        Globals.player.GetComponent<Death>().timeUntilRespawn = 0.85f;
        Globals.player.GetComponent<MyCharacterController>().PauseLogic();

        Globals.player.GetComponent<MyCharacterController>().visualPlayer.GetComponent<VisualShapes>().SetVisualState(VisualPlayer.VisualState.runLeft);
        Globals.player.GetComponent<MyCharacterController>().visualPlayer.GetComponent<VisualShapes>().enabled = false;

        sphere.position = sphereTargetPos.position;

        InitializeBGBlockList (bgBlocks, backgroundMaterials);
        InitializeBGBlockList (bgBlocks2, backgroundMaterials2);
        InitializeBGBlockList (bgBlocks3, backgroundMaterials3);
    }

    /// <summary>
    /// Forwards to OnColorBlink only while the player is dead, so this beat listener advances the
    /// colors only during death.
    /// </summary>
    void OnColorBlinkDeath()
    {
        if (Globals.player.GetComponent<MyCharacterController>().IsDead())
        {
            OnColorBlink();
        }
    }

    /// <summary>
    /// Same wrapping as InitializeBGBlockList, but shifted by colorBlinkIndex. With index 2 and 3
    /// materials, block 0 uses material 2 and block 1 wraps from 3 to 0. Colors are written to each
    /// renderer's own material instance, including _DeathColor.
    /// </summary>
    void BlinkBlockList(List<Transform> blocks, List<Material> materials)
    {
        int count = 0;

        foreach (var item in blocks)
        {
            BossRotaterBGCube bgCube = item.GetComponent<BossRotaterBGCube>();
            int index = count + colorBlinkIndex;

            while (index >= materials.Count)
            {
                index -= materials.Count;

            }

            Color col = materials[index].color;
            Color deathColor = materials[index].GetColor("_Color3");
            bgCube.GetComponent<Renderer>().material.color = col;
            bgCube.GetComponent<Renderer>().material.SetColor("_DeathColor",deathColor);

            count++;
        }
    }

    /// <summary>
    /// Cycles colors backward while the player is alive and forward while dead, wrapping against
    /// the first list's count. With 4 materials, index 0 while alive becomes -1 and then wraps to
    /// 3.
    /// </summary>
    void OnColorBlink()
    {
        if (colorBlinkActive)
        {
            if (!Globals.player.GetComponent<MyCharacterController>().IsDead())
            {
                colorBlinkIndex--;
            }
            else
            {
                colorBlinkIndex++;
            }


            if (colorBlinkIndex < 0)
            {
                colorBlinkIndex = backgroundMaterials.Count - 1;
            }
            else if (colorBlinkIndex >= backgroundMaterials.Count)
            {
                colorBlinkIndex = 0;
            }

            BlinkBlockList(bgBlocks, backgroundMaterials);
            BlinkBlockList(bgBlocks2, backgroundMaterials2);
            BlinkBlockList(bgBlocks3, backgroundMaterials3);
        }

    }

    /// <summary>
    /// Starts the layer 1 to layer 2 transition and nudges the outgoing layer one unit along its
    /// own forward axis.
    /// </summary>
    void OnPart1Done()
    {
        scalePatternsActive = true;
        scaleTimer = 0;

        scaleOutPattern = bgBlocks1Parent;
        scaleInPattern = bgBlocks2Parent;

        scaleOutPattern.Translate(Vector3.forward);

    }

    /// <summary>
    /// Same transition one step later: layer 2 scales out and layer 3 scales in.
    /// </summary>
    void OnPart2Done()
    {
        scalePatternsActive = true;
        scaleTimer = 0;

        scaleOutPattern= bgBlocks2Parent;
        scaleInPattern = bgBlocks3Parent;

        scaleOutPattern.Translate(Vector3.forward);
    }

    /// <summary>
    /// Stops blinking and parents the cylinder rotater under layer 3, so it follows that layer's
    /// rotation in UpdateEndRotation. It shows the player cylinder and hides the visual player. In
    /// mirror mode it also starts the cylinder's black-to-white fade.
    /// </summary>
    void OnPart3Done()
    {
        colorBlinkActive = false;
        endCylinderRotater.parent = bgBlocks3Parent.transform;
        endPlayerCylinder.GetComponent<Renderer>().enabled = true;

        Globals.player.GetComponent<MyCharacterController>().visualPlayer.GetComponent<VisualShapes>().DeactiveStateChanges();
        Globals.player.GetComponent<MyCharacterController>().visualPlayer.gameObject.SetActive(false);
        controls.StartWeaponLeave();

        if (MirrorModeManager.mirrorModeActive)
        {
            cylinderColorChangeActive = true;
        }

        startEndRotation = true;
    }

    /// <summary>
    /// Beats before part 3 are ignored. After it, the second beat clears the flag and starts the
    /// end rotation exactly once.
    /// </summary>
    void OnStartFinalRotationBeat()
    {
        if (startEndRotation)
        {
            finalRotationBeatCount++;

            if (finalRotationBeatCount == 2)
            {
                startEndRotation = false;

                StartEndRotation();
            }
        }

    }

    /// <summary>
    /// Turns on the end noise and sets every layer 3 block's local z angle to 90 before creating
    /// copies.
    /// </summary>
    void StartEndRotation()
    {
        endBGNoise.GetComponent<Renderer>().enabled = true;
        endRotationActive = true;

        foreach (var item in bgBlocks3)
        {
            Vector3 eulers = item.transform.localRotation.eulerAngles;
            eulers.z = 90;
            item.transform.localRotation = Quaternion.Euler(eulers);
        }

        int count = 0;
        bool flip = false;
        // Runs from the last block down to index 1, so block 0 gets no copies. Each block gets two
        // clones offset half its width (0.501 times its x scale) to either side. The clones are
        // parented to the block, flattened to zero x scale, and colored like the preceding block.
        for (int i = bgBlocks3.Count - 1; i > 0; i--)
        {
            
           

            Transform block = bgBlocks3[i];
            // Duplicate cube ahead
            GameObject rightCopy = GameObject.Instantiate(block.gameObject,block.position + block.right*block.localScale.x*0.501f,block.rotation) as GameObject;

            // Duplicate to back (mirror version)
            GameObject leftCopy = GameObject.Instantiate(block.gameObject, block.position - block.right*block.localScale.x*0.501f, block.rotation) as GameObject;

            rightCopy.transform.parent = block;
            rightCopy.transform.localScale = new Vector3(0, 1, 1);

            rightCopy.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
          
            rightCopy.GetComponent<Renderer>().material.color = bgBlocks3[i-1].GetComponent<Renderer>().material.color;

            rightCopy.name = "RIGHT " + i;

            leftCopy.transform.parent = block;
            leftCopy.transform.localScale = new Vector3(0, 1, 1);
            leftCopy.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
            leftCopy.GetComponent<Renderer>().material.color = bgBlocks3[i - 1].GetComponent<Renderer>().material.color;
            leftCopy.name = "LEFT : " + i;

            count++;
            flip = !flip;
        }

        count = 0;
        flip = false;

        // Alternates per block: even indices pass 0 and a target of -(N-count-3)*180, odd indices
        // pass 90 and the same plus 90. With 8 blocks, block 0 gets -900 and block 1 gets -630.
        // Each block's delay grows by 0.15 per index.
        foreach (var item in bgBlocks3)
        {

            if (flip)
            {
                item.GetComponent<BossRotaterBGCube>().SetFinalRotation(count * 0.15f, 28.5f, 90, -(bgBlocks3.Count - count-3) * 90f*2 + 90);
            }
            else
            {
                item.GetComponent<BossRotaterBGCube>().SetFinalRotation(count * 0.15f, 28.5f, 0, -(bgBlocks3.Count - count - 3) * 90f * 2);
            }
            count += 1;
            flip = !flip;
        }

    }

    /// <summary>
    /// The timer advances at 0.75 per second over a 1.2 span, so the curve input reaches 1 after
    /// 1.6 s. The outgoing layer grows from 1 to 15 in x and y, and the incoming one grows from 0
    /// to 1. The transition ends, and the outgoing layer is deactivated, once the curve value
    /// reaches 1.
    /// </summary>
    void UpdateScalePatterns()
    {
        if (scalePatternsActive)
        {
            scaleTimer += Time.deltaTime*0.75f;

            float t = Mathf.InverseLerp(0, 1.2f, scaleTimer);

            t = scaleOutAnimationCurve.Evaluate(t);

            float s = Mathf.InverseLerp(0, 1.2f, scaleTimer);
            s = scaleOutAnimationCurve.Evaluate(s);

            scaleOutPattern.transform.localScale = Vector3.Lerp(new Vector3(1, 1, 1), new Vector3(15, 15, 1), s);
            scaleInPattern.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, t);

            if (t >= 1)
            {
                scalePatternsActive = false;
                scaleOutPattern.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Tilts layer 3 about x by curve value × 90 degrees, keeping its other angles, and stretches
    /// the rotater's z scale from 0.2 to 1. Because the timer starts at -1, the camera blend, the
    /// progress save and the menu load fall about 33.5, 37.5 and 39 s after StartEndRotation.
    /// </summary>
    void UpdateEndRotation()
    {
        endRotationTimer += Time.deltaTime;
        float t = EndRotationCurve.Evaluate(endRotationTimer * 0.09f);
        Vector3 eulers = bgBlocks3Parent.transform.localRotation.eulerAngles;
        eulers.x = t * 90;
        bgBlocks3Parent.transform.localRotation = Quaternion.Euler(eulers);

        endCylinderRotater.localScale = Vector3.Lerp(new Vector3(1, 1, 0.2f), Vector3.one, t);

        if (endRotationTimer >= 32.5f && !endCamActivated)
        {
            endCameraZone.EnableBlendIn();
            endCamActivated = true;
        }
		
		if (endRotationTimer > 36.5f && !levelProgressDataSet)
		{
			ProgressAndAchivements.Level3Completed();
			levelProgressDataSet = true;
		}

        if (endRotationTimer > 38)
        {
			// Both mirror flags are cleared before the menu scene loads.
			MirrorModeManager.mirrorModeActive = false;
			MirrorModeManager.respawnFromMirror = false;
            Application.LoadLevel("Level_Menu");
        }
    }

	// Update is called once per frame
	void Update ()
    {

        // Fades the player cylinder and its first child from black to white over 0.5 s. It only
        // runs in mirror mode after part 3.
        if (cylinderColorChangeActive)
        {
            cylinderColorChangeTimer += Time.deltaTime;
            float t = Mathf.InverseLerp(0, 0.5f, cylinderColorChangeTimer);
            Color col = Color.Lerp(Color.black, Color.white, t);
            endPlayerCylinder.GetComponent<Renderer>().material.color = col;
            endPlayerCylinder.GetChild(0).GetComponent<Renderer>().material.color = col;
        }

        // Runs every frame but does nothing unless a part transition is active.
        UpdateScalePatterns ();

        if (endRotationActive)
        {
            UpdateEndRotation();
        }


        if (sphereEnterArena)
        {
            Globals.player.GetComponent<MyCharacterController>().SetVelocity(Vector2.zero);
            Globals.player.transform.position = sphereTargetPos.position;

            enterTimer += Time.deltaTime*1.5f;

            // After about 0.23 s of entry, player control is paused once.
            if (!cameraActivated && enterTimer >= 0.1f)
            {
                
                Globals.player.GetComponent<MyCharacterController>().PauseControl();
                cameraActivated = true;
            }

            if (!markersActive && enterTimer > 1f)
            {
                markersActive = true;
            }

            // At 2.1 the old ground is removed and player logic resumes. A near-zero upward
            // gravity is set, which keeps the pinned player from falling.
            if (!controlsActivated && enterTimer >= 2.1f)
            {
                oldGround.SetActive(false);
                
                controlsActivated = true;
                markersActive = true;
                Globals.player.GetComponent<MyCharacterController>().ResumeLogic();

                Globals.player.GetComponent<MyCharacterController>().SetCustomGravity(Vector2.up*0.00001f);
            }

        }
	
	}
}
