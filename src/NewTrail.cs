using System;
using System.Collections.Generic;
using UnityEngine;

public class NewTrail : MonoBehaviour
{
    private const int historySize = 50;

    private const float tailTime = 0.25f;

    private const float timeStep = 0.007f;

    private const float timeStep2 = 0.035f;

    public GameObject squareTemplate;

    public GameObject circleTemplate;

    public GameObject triangleTemplate;

    public Transform rotationPivot;

    public AnimationCurve alphaCurve;

    public Material trailProjectMaterial;

    public Transform followTargetTest;

    private List<Renderer> circles = new List<Renderer>();

    private List<Renderer> triangles = new List<Renderer>();

    private List<Renderer> squares = new List<Renderer>();

    public float alpha = 0.02f;

    private int[] shapeUsedIndex = new int[3];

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
        for (int i = 0; i < 10; i++)
        {
            // Renderers share these copies, one per alpha step, through sharedMaterial.
            Material material = new Material(this.trailProjectMaterial);
            Color color = material.color;
            color.a = (float)i;
            material.color = color;
            this.sharedMaterials.Add(material);
        }
        for (int j = 0; j < 50; j++)
        {
            GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.circleTemplate);
            gameObject.transform.parent = base.transform;
            gameObject.GetComponent<Renderer>().enabled = false;
            this.circles.Add(gameObject.GetComponent<Renderer>());
        }
        for (int k = 0; k < 50; k++)
        {
            GameObject gameObject2 = UnityEngine.Object.Instantiate<GameObject>(this.squareTemplate);
            gameObject2.transform.parent = base.transform;
            gameObject2.GetComponent<Renderer>().enabled = false;
            this.squares.Add(gameObject2.GetComponent<Renderer>());
        }
        for (int l = 0; l < 50; l++)
        {
            GameObject gameObject3 = UnityEngine.Object.Instantiate<GameObject>(this.triangleTemplate);
            gameObject3.transform.parent = base.transform;
            gameObject3.GetComponent<Renderer>().enabled = false;
            this.triangles.Add(gameObject3.GetComponent<Renderer>());
        }
        this.shapeUsedIndex[0] = 0;
        this.shapeUsedIndex[1] = 0;
        this.shapeUsedIndex[2] = 0;
    }

    private void UpdateHistory()
    {
        Vector3 vector = this.player.transform.position;
        if (this.player.IsForceMoveActive())
        {
            vector.z = this.visualPlayer.transform.position.z;
        }
        if (this.followTargetTest)
        {
            vector = this.followTargetTest.position;
        }
        float speed = 0f;
        if (!this.player.IsDead())
        {
            Vector2 b = Vector2.zero;
            if (this.visualPlayer.GetFlyScrollingSpeed() > 0f)
            {
                speed = this.visualPlayer.GetFlyScrollingSpeed();
            }
            else
            {
                speed = (this.player.GetVelocity() - b).magnitude;
            }
        }
        this.history.UpdateHistory(this.visualPlayer.GetCurrentShape(), vector, this.rotationPivot.localRotation.eulerAngles.z, speed, Time.deltaTime);
        if (this.visualPlayer.GetFlyScrollingSpeed() > 0f)
        {
            this.scrollModeCount++;
            float num = Mathf.Abs(this.history.GetPos(0).y - this.history.GetPos(1).y);
            if (this.visualPlayer.GetFlyScrollingSpeed() > 0f)
            {
                num = 0f;
            }
            // While flying, older entries are shifted down by the scroll distance so the trail
            // moves with the level.
            for (int i = 1; i < PlayerHistory.historySize; i++)
            {
                if (i < this.scrollModeCount)
                {
                    this.history.AddToPos(i, Vector3.down * num);
                }
                this.history.AddToPos(i, Vector3.down * Time.deltaTime * this.visualPlayer.GetFlyScrollingSpeed() * 1f);
            }
        }
    }

    private List<Renderer> GetShapeList(int playerShape)
    {
        // 0 is square, 2 is triangle and every other value is circle; the value also indexes
        // shapeUsedIndex.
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
            color.a = (float)i / 255f;
            this.sharedMaterials[i].color = color;
        }
        float num = 0f;
        for (int j = 0; j < 3; j++)
        {
            List<Renderer> shapeList = this.GetShapeList(j);
            for (int k = 0; k < shapeList.Count; k++)
            {
                // Renderers are enabled from index 0 upward, so the enabled ones form a prefix and
                // the first disabled one ends the scan.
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
        float num3 = 1f;
        if (Globals.colorChangeSystem.GetPreviousColorSphere())
        {
            num3 = Globals.colorChangeSystem.GetPreviousColorSphere().trailAlphaScale;
        }
        // The tail spans 0.25 s of history at speeds up to 8, shrinking linearly to 0.125 s at 12
        // and above; at speed 10 it is 0.25 * (1 - 0.5 * 0.5) = 0.1875 s.
        while (num < 0.25f * (1f - 0.5f * Mathf.InverseLerp(8f, 12f, this.history.GetSpeed(0))))
        {
            float num5 = num;
            int num6 = -1;
            // Walk back through recorded frame durations until the target time is used up; num6
            // ends on the frame containing that moment and stays at least 0.
            while (num5 >= 0f)
            {
                num6++;
                num5 -= this.history.GetDeltaTime(num6);
            }
            int num7 = num6;
            int num8 = num6 + 1;
            // Blend weight between frame num7 and the older frame num8, taken from how far into
            // frame num7 the target time falls.
            float num9 = 1f - Mathf.Abs(num5) / this.history.GetDeltaTime(num7);
            if (num7 < 0)
            {
                num7 = 0;
            }
            int playerShape = (int)this.history.GetShape(num7);
            List<Renderer> shapeList2 = this.GetShapeList(playerShape);
            Vector3 position = this.history.GetPos(num7) * (1f - num9) + this.history.GetPos(num8) * num9;
            position.z = 5f;
            shapeList2[this.shapeUsedIndex[playerShape]].transform.position = position;
            float num10 = this.history.GetRot(num7) * (1f - num9) + this.history.GetRot(num8) * num9;
            Vector3 euler = new Vector3(0f, 0f, num10);
            shapeList2[this.shapeUsedIndex[playerShape]].transform.localRotation = Quaternion.Euler(euler);
            // Lerp clamps speed to 0..1, so any speed of 1 or more gives full alpha and a dead
            // player, recorded at speed 0, leaves no visible trail.
            float num11 = Mathf.Lerp(0f, 1f, this.history.GetSpeed(num7));
            float a = this.alpha * (1f - num / 0.25f) * num3 * num11;
            shapeList2[this.shapeUsedIndex[playerShape]].enabled = true;
            shapeList2[this.shapeUsedIndex[playerShape]].sharedMaterial = this.GetMaterialFromAlpha(a);
            this.shapeUsedIndex[playerShape]++;
            float num12 = Mathf.InverseLerp(9f, 15f, this.history.GetSpeed(0));
            num12 = 1f - 0.5f * num12;
            // Samples start 0.007 s apart at the head and widen to 0.035 s at the tail, and are
            // packed up to twice as densely as speed goes from 9 to 15.
            num += Mathf.Lerp(0.007f, 0.035f, num / 0.25f) * num12;
        }
    }

    private Material GetMaterialFromAlpha(float a)
    {
        // Alpha is quantised to whole 1/255 steps, and anything above 9/255 uses the last
        // material; the default 0.02 rounds to 5, giving alpha 5/255.
        int num = Mathf.RoundToInt(a * 255f);
        num = Mathf.Min(num, this.sharedMaterials.Count - 1);
        return this.sharedMaterials[num];
    }

    private void Update()
    {
        this.UpdateHistory();
        // A short history is filled by recording 50 extra samples at once, so the render walk has
        // earlier frames to step back through.
        if (this.history.CurrentHistorySize() >= 50)
        {
            this.RenderHistory();
            return;
        }
        for (int i = 0; i < 50; i++)
        {
            this.UpdateHistory();
        }
        this.RenderHistory();
    }
}
