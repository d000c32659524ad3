/*
 * Runs extra boss gates after a color sphere opens. The gates start tiny and hidden; when the
 * sphere raises colorSphereOpened they become visible and play their clips, and each later beat
 * lets one more gate grow toward scale 21. Once a gate past the first is growing and no growing
 * gate's clip is still playing, forced player movement stops, the sphere's gate moves to z -8, and
 * the gates and boss levels are hidden. The player's next movement clears the cutout on the
 * sphere's gate materials and disables this object.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorSphereBossEffect : MonoBehaviour
{
    /// <summary>
    /// Interval between gate timing checks after the first, which comes at 0.62 s.
    /// </summary>
    private const float nextGateTime = 0.36f;

    public BossGate bossGate;
    public ColorSphere colorSphere;
    public List<Transform> gatesToScale = new List<Transform>();

    MyCharacterController player;
    
    bool isStarted = false;
    float finishTimer = 0.0f;
    List<Renderer[]> gateRenderers = new List<Renderer[]>();
    List<float> currentScale = new List<float>();
    float scaleGateTimer = 0.62f;
    /// <summary>
    /// At -1 no gate grows; OnBeat raises it after the sphere opens, capped at the last gate.
    /// </summary>
    int gateIndex = -1;
    bool controlReleased = false;

    bool removeFakeSquareAtNextMove = false;

    void Start()
    {
        colorSphere.colorSphereOpened += ColorSphereOpened;
        // A BeatListener must be on the same object.
        GetComponent<BeatListener>().onBeat += OnBeat;
        player = Globals.player.GetComponent<MyCharacterController>();
        for (int i = 0; i < gatesToScale.Count; i++)
        {
            Transform gate = gatesToScale[i];
            currentScale.Add(0.01f);
            gate.localScale = new Vector3(0.01f, 0.01f, 0.01f);

            Renderer[] renderers = gate.GetComponentsInChildren<Renderer>();
            gateRenderers.Add(renderers);
            for (int j = 0; j < renderers.Length; j++)
            {
                Renderer r = renderers[j];
                r.enabled = false;
            }
        }
    }

    void ColorSphereOpened()
    {
        isStarted = true;
        for (int i = 0; i < gatesToScale.Count; i++)
        {
            Transform gate = gatesToScale[i];
            Animation anim = gate.GetComponent<Animation>();
            // Each clip starts at 0.45 s and plays at the sphere's animationSpeed.
            anim[anim.clip.name].speed = colorSphere.animationSpeed;
            anim[anim.clip.name].time = 0.45f;
            anim.Play();
            for (int j = 0; j < gateRenderers[i].Length; j++)
            {
                Renderer r = gateRenderers[i][j];
                r.enabled = true;
            }
        }
    }
    
    void OnBeat()
    {
        if (isStarted)
        {
            gateIndex++;
            // With 3 gates, a fourth beat leaves the index at 2.
            if (gateIndex > gatesToScale.Count - 1) gateIndex = gatesToScale.Count - 1;
        }
    }

    void UpdateGateTiming()
    {
        if (isStarted)
        {
            scaleGateTimer -= Time.deltaTime;
            // The check fires first after 0.62 s and then every 0.36 s, but it acts only while the
            // index is 0: it sets every gate to 1.4 and whitens the player. Gates beyond the index
            // keep 1.4 until they begin growing.
            if (scaleGateTimer <= 0f)
            {
                if (gateIndex == 0)
                {
                    for (int i = 0; i < gatesToScale.Count; i++)
                    {
                        Transform gate = gatesToScale[i];
                        currentScale.Add(0.01f);
                        gate.localScale = new Vector3(1.4f, 1.4f, 1.4f);
                    }
                    Globals.player.GetComponent<MyCharacterController>().visualPlayer.SetColor(Color.white, 1f);
                }
                scaleGateTimer = nextGateTime;
            }
        }
    }
    
    void Update()
    {
        UpdateGateTiming();
        bool doneScaling = false;

        if (gateIndex > 0)
        {
            doneScaling = true;
        }

        for (int i = 0; i <= gateIndex; i++)
        {
            // Scale grows by 19 per second up to 21, so going from 0.01 takes about 1.1 s.
            currentScale[i] = Mathf.Min(21f, currentScale[i] + Time.deltaTime * 19f);
            Transform gate = gatesToScale[i];
            gate.localScale = new Vector3(currentScale[i], currentScale[i], currentScale[i]);
            if (gatesToScale[i].GetComponent<Animation>().isPlaying)
            {
                doneScaling = false;
            }
        }

        // The release happens once; controlReleased blocks any repeat.
        if (doneScaling && !controlReleased)
        {
            MyCharacterController player = Globals.player.GetComponent<MyCharacterController>();
            player.StopForceMoveTo();

            Vector3 pos = colorSphere.GateAnmation.transform.position;
            pos.z = -8;
            colorSphere.GateAnmation.transform.position = pos;

            removeFakeSquareAtNextMove = true;
            for (int i = 0; i < gatesToScale.Count; i++)
            {
                Transform gate = gatesToScale[i];
                gate.gameObject.SetActive(false);
            }
            for (int i = 0; i < bossGate.levelsToReplace.Count; i++)
            {
                GameObject level = bossGate.levelsToReplace[i];
                level.SetActive(false);
            }
            controlReleased = true;
        }

        if (removeFakeSquareAtNextMove)
        {
            // Waits for the player's first real movement before removing the cutout and disabling
            // this object.
            if (player.GetVelocity().sqrMagnitude > 0.001f)
            {
                colorSphere.GateRendererUp.material.SetFloat("_PlayerRadius", 0f);
                colorSphere.GateRendererDown.material.SetFloat("_PlayerRadius", 0f);
                removeFakeSquareAtNextMove = false;
                gameObject.SetActive(false);
            }
        }
    }
}
