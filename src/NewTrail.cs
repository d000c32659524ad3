/*
 * Draws a fading afterimage trail behind the player by sampling its recorded movement and placing
 * pooled shape copies along that path. Each Update records the player's shape, position, rotation,
 * speed and frame time into PlayerHistory. RenderHistory then walks back through those records at
 * growing time offsets, blends neighbouring frames and shows one pooled renderer of the matching
 * shape per sample. Start must run first, because it builds the renderer pools and the ten shared
 * materials that RenderHistory recolours every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NewTrail : MonoBehaviour
{
    /// <summary>
    /// Number of pooled renderers made for each of the three shapes.
    /// </summary>
    private const int historySize = 50;

    /// <summary>
    /// Longest trail length, in seconds of recorded history, before speed shortens it.
    /// </summary>
    private const float tailTime = 0.25f;

    /// <summary>
    /// Time spacing between samples at the head of the trail; it grows linearly toward timeStep2 at
    /// the tail.
    /// </summary>
    private const float timeStep = 0.007f;

    private const float timeStep2 = 0.035f;

    public GameObject squareTemplate;

    public GameObject circleTemplate;

    public GameObject triangleTemplate;

    public Transform rotationPivot;

    public AnimationCurve alphaCurve;

    public Material trailProjectMaterial;

    /// <summary>
    /// When assigned, its position replaces the player's as the recorded trail position.
    /// </summary>
    public Transform followTargetTest;

    private List<Renderer> circles = new List<Renderer>();

    private List<Renderer> triangles = new List<Renderer>();

    private List<Renderer> squares = new List<Renderer>();

    public float alpha = 0.02f;

    /// <summary>
    /// Next unused renderer in each shape pool, indexed by shape number and reset at the start of
    /// every render.
    /// </summary>
    private int[] shapeUsedIndex = new int[3];

    /// <summary>
    /// Ten materials indexed by opacity in steps of 1/255, so the trail needs no new material per
    /// sample.
    /// </summary>
    private List<Material> sharedMaterials = new List<Material>();

    private VisualShapes visualPlayer;

    private MyCharacterController player;

    private PlayerHistory history;

    private int scrollModeCount;

    private void Start()
    {
        this.history = base.GetComponent<PlayerHistory>();
        this.player = Globals.player.GetComponent<MyCharacterController>();
        this.visualPlayer = this.player.GetComponentInChildren<VisualShapes>();
        this.circleTemplate.GetComponent<Renderer>().enabled = false;
        this.squareTemplate.GetComponent<Renderer>().enabled = false;
        this.triangleTemplate.GetComponent<Renderer>().enabled = false;
        // The alpha set here is overwritten in RenderHistory with the player colour at i/255.
        for (int i = 0; i < 10; i++)
        {
            Material material = new Material(this.trailProjectMaterial);
            Color color = material.color;
            color.a = i;
            material.color = color;
            this.sharedMaterials.Add(material);
        }
        for (int j = 0; j < historySize; j++)
        {
            GameObject circle = UnityEngine.Object.Instantiate<GameObject>(this.circleTemplate);
            circle.transform.parent = base.transform;
            circle.GetComponent<Renderer>().enabled = false;
            this.circles.Add(circle.GetComponent<Renderer>());
        }
        for (int k = 0; k < historySize; k++)
        {
            GameObject square = UnityEngine.Object.Instantiate<GameObject>(this.squareTemplate);
            square.transform.parent = base.transform;
            square.GetComponent<Renderer>().enabled = false;
            this.squares.Add(square.GetComponent<Renderer>());
        }
        for (int l = 0; l < historySize; l++)
        {
            GameObject triangle = UnityEngine.Object.Instantiate<GameObject>(this.triangleTemplate);
            triangle.transform.parent = base.transform;
            triangle.GetComponent<Renderer>().enabled = false;
            this.triangles.Add(triangle.GetComponent<Renderer>());
        }
        this.shapeUsedIndex[0] = 0;
        this.shapeUsedIndex[1] = 0;
        this.shapeUsedIndex[2] = 0;
    }

    private void UpdateHistory()
    {
        Vector3 position = this.player.transform.position;
        // During forced movement the depth comes from the visual object rather than the
        // controller.
        if (this.player.IsForceMoveActive())
        {
            position.z = this.visualPlayer.transform.position.z;
        }
        if (this.followTargetTest)
        {
            position = this.followTargetTest.position;
        }
        float speed = 0f;
        // A dead player records speed 0, which later makes every sample from that frame fully
        // transparent.
        if (!this.player.IsDead())
        {
            Vector2 baseVelocity = Vector2.zero;
            if (this.visualPlayer.GetFlyScrollingSpeed() > 0f)
            {
                speed = this.visualPlayer.GetFlyScrollingSpeed();
            }
            else
            {
                speed = (this.player.GetVelocity() - baseVelocity).magnitude;
            }
        }
        this.history.UpdateHistory(this.visualPlayer.GetCurrentShape(), position, this.rotationPivot.localRotation.eulerAngles.z, speed, Time.deltaTime);
        if (this.visualPlayer.GetFlyScrollingSpeed() > 0f)
        {
            this.scrollModeCount++;
            float scrollStep = Mathf.Abs(this.history.GetPos(0).y - this.history.GetPos(1).y);
            if (this.visualPlayer.GetFlyScrollingSpeed() > 0f)
            {
                scrollStep = 0f;
            }
            // In scroll mode every recorded position except index 0 is moved down by this frame's
            // scroll distance, so the trail streams away from the player.
            for (int i = 1; i < PlayerHistory.historySize; i++)
            {
                if (i < this.scrollModeCount)
                {
                    this.history.AddToPos(i, Vector3.down * scrollStep);
                }
                this.history.AddToPos(i, Vector3.down * Time.deltaTime * this.visualPlayer.GetFlyScrollingSpeed() * 1f);
            }
        }
    }

    /// <summary>
    /// Shape 0 maps to squares, 2 to triangles, and any other value to circles.
    /// </summary>
    private List<Renderer> GetShapeList(int playerShape)
    {
        if (playerShape == 0)
        {
            return this.squares;
        }
        if (playerShape != 2)
        {
            return this.circles;
        }
        return this.triangles;
    }

    private void RenderHistory()
    {
        for (int i = 0; i < this.sharedMaterials.Count; i++)
        {
            Color color = this.visualPlayer.GetColor();
            color.a = i / 255f;
            this.sharedMaterials[i].color = color;
        }
        float sampleTime = 0f;
        // Pool renderers are switched on from index 0 upward, so the on ones form a prefix and the
        // scan can stop at the first one that is off.
        for (int j = 0; j < 3; j++)
        {
            List<Renderer> shapeList = this.GetShapeList(j);
            for (int k = 0; k < shapeList.Count; k++)
            {
                if (!shapeList[k].enabled)
                {
                    break;
                }
                shapeList[k].enabled = false;
            }
        }
        this.shapeUsedIndex[0] = 0;
        this.shapeUsedIndex[1] = 0;
        this.shapeUsedIndex[2] = 0;
        float alphaScale = 1f;
        if (Globals.colorChangeSystem.GetPreviousColorSphere())
        {
            alphaScale = Globals.colorChangeSystem.GetPreviousColorSphere().trailAlphaScale;
        }
        // The tail covers 0.25 s at speed 8 or below and 0.125 s at 12 or above; at speed 10 it
        // covers 0.1875 s.
        while (sampleTime < tailTime * (1f - 0.5f * Mathf.InverseLerp(8f, 12f, this.history.GetSpeed(0))))
        {
            float remaining = sampleTime;
            int frame = -1;
            // Walk back through recorded frame durations until the target time is used up; frame
            // ends on the frame containing that moment and stays at least 0.
            while (remaining >= 0f)
            {
                frame++;
                remaining -= this.history.GetDeltaTime(frame);
            }
            int newerFrame = frame;
            int olderFrame = frame + 1;
            // Blend weight between frame newerFrame and the older frame olderFrame, taken from how far into
            // frame newerFrame the target time falls.
            float blend = 1f - Mathf.Abs(remaining) / this.history.GetDeltaTime(newerFrame);
            if (newerFrame < 0)
            {
                newerFrame = 0;
            }
            int playerShape = (int)this.history.GetShape(newerFrame);
            List<Renderer> shapeList = this.GetShapeList(playerShape);
            Vector3 position = this.history.GetPos(newerFrame) * (1f - blend) + this.history.GetPos(olderFrame) * blend;
            // Every trail piece is placed at a fixed depth of 5, whatever depth was recorded.
            position.z = 5f;
            shapeList[this.shapeUsedIndex[playerShape]].transform.position = position;
            float rotation = this.history.GetRot(newerFrame) * (1f - blend) + this.history.GetRot(olderFrame) * blend;
            Vector3 euler = new Vector3(0f, 0f, rotation);
            shapeList[this.shapeUsedIndex[playerShape]].transform.localRotation = Quaternion.Euler(euler);
            // Lerp clamps the speed to 0..1, so any speed of 1 or more gives full opacity.
            float speedAlpha = Mathf.Lerp(0f, 1f, this.history.GetSpeed(newerFrame));
            // With the default alpha 0.02, scale 1 and full speed, the head sample gives 0.02,
            // which maps to material 5.
            float sampleAlpha = this.alpha * (1f - sampleTime / tailTime) * alphaScale * speedAlpha;
            shapeList[this.shapeUsedIndex[playerShape]].enabled = true;
            shapeList[this.shapeUsedIndex[playerShape]].sharedMaterial = this.GetMaterialFromAlpha(sampleAlpha);
            this.shapeUsedIndex[playerShape]++;
            float spacingScale = Mathf.InverseLerp(9f, 15f, this.history.GetSpeed(0));
            spacingScale = 1f - 0.5f * spacingScale;
            // Spacing grows from 0.007 s at the head toward 0.035 s at the tail and is halved at
            // speed 15 or above.
            sampleTime += Mathf.Lerp(timeStep, timeStep2, sampleTime / tailTime) * spacingScale;
        }
    }

    private Material GetMaterialFromAlpha(float a)
    {
        // The alpha is rounded to the nearest 1/255 step and capped at the last material, index 9.
        int index = Mathf.RoundToInt(a * 255f);
        index = Mathf.Min(index, this.sharedMaterials.Count - 1);
        return this.sharedMaterials[index];
    }

    private void Update()
    {
        this.UpdateHistory();
        // Once CurrentHistorySize reports at least historySize, one recording per frame is enough.
        if (this.history.CurrentHistorySize() >= historySize)
        {
            this.RenderHistory();
            return;
        }
        // Before then, the current state is recorded historySize extra times in one frame, so
        // RenderHistory's backward walk has frames to read.
        for (int i = 0; i < historySize; i++)
        {
            this.UpdateHistory();
        }
        this.RenderHistory();
    }
}
