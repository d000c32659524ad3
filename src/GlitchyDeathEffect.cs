/*
 * Shows a flickering overlay on the player at death. The chance of showing it grows with the
 * player's x position between two markers. The overlay follows the player and picks red, green or
 * blue every frame.
 */
using System;
using UnityEngine;

public class GlitchyDeathEffect : MonoBehaviour
{
    private int frameCount = 0;
    private int previousRandom = -1;
    private float deathTimer;

    public Transform leftBlendPos;
    public Transform rightBlendPos;
    public float maxChanceForGlitch = 0.75f;

    void Start()
    {

        MyCharacterController character = Globals.player.GetComponent<MyCharacterController>();
        // Subscribes to the player's death and respawn so the overlay is decided at death and
        // hidden at respawn.
        character.Killed += new MyCharacterController.PlayerKilledHandler(PlayerKilled);
        character.Respawned += new MyCharacterController.PlayerKilledHandler(PlayerRespawned);
        GetComponent<Renderer>().enabled = false;
    }

    void PlayerKilled()
    {
        // InverseLerp clamps to 0..1. Halfway between the markers, blend is 0.5, giving a chance
        // of 0.5*0.75 = 0.375.
        float blend = Mathf.InverseLerp(leftBlendPos.position.x, rightBlendPos.position.x, Globals.player.transform.position.x);
        if(UnityEngine.Random.Range(0f,1f) < blend*maxChanceForGlitch)
        {
            GetComponent<Renderer>().enabled = true;
        }
        else
        {
            GetComponent<Renderer>().enabled = false;
        }
    }

    void PlayerRespawned()
    {
        GetComponent<Renderer>().enabled = false;
    }

    void UpdateDarkAntiSphereColor()
    {
        frameCount++;
        // The counter resets every time, so a new color is picked every frame.
        if (frameCount == 1)
        {
            frameCount = 0;
            int newRandomVal = UnityEngine.Random.Range(0, 3);
            // A repeated color is rerolled only once, so the same color can still appear twice in
            // a row.
            if (previousRandom == newRandomVal)
            {
                newRandomVal = UnityEngine.Random.Range(0, 3);
            }
            if (newRandomVal == 0)
            {
                GetComponent<Renderer>().material.color = Color.red;
            }
            else if (newRandomVal == 1)
            {
                GetComponent<Renderer>().material.color = Color.green;
            }
            else if (newRandomVal == 2)
            {
                GetComponent<Renderer>().material.color = Color.blue;
            }
            previousRandom = newRandomVal;
        }
    }

    void Update()
    {
        UpdateDarkAntiSphereColor();
        MyCharacterController character = Globals.player.GetComponent<MyCharacterController>();
        Vector3 pos = transform.position;
        pos.x = character.transform.position.x;
        pos.y = character.transform.position.y;
        transform.position = pos;
        // Counts seconds since death and resets to 0 while the player is alive.
        if (character.IsDead())
        {
            deathTimer += Time.deltaTime;
        }
        else
        {
            deathTimer = 0;
        }
    }
}
