/*
 * Kills the player while any collider on the player's rigidbody overlaps this trigger and the
 * killer is enabled, checking on entry and on every physics step, so re-enabling kills a player
 * already inside.
 */
using UnityEngine;

public class Killer : MonoBehaviour {
    public bool resetCountOnKill; 

    private int noOfPlayerProbesInside = 0;
	private MyCharacterController player;
    private Rigidbody2D playerRigidBody2D;
    
    private bool isEnabled = true;

	// Use this for initialization
	void Start () {
        player = Globals.player.GetComponent<MyCharacterController>();
        playerRigidBody2D = player.GetComponent<Rigidbody2D>();
        player.Respawned += OnRespawned;
	}

    void OnRespawned() 
    {
        // Clears the count so a respawned player is not killed by overlaps counted before the
        // respawn.
        noOfPlayerProbesInside = 0;
    }

    public void SetKillerEnabled(bool enable) 
    {   
        isEnabled = enable;        
    }
	
	void FixedUpdate () {

        UpdateKill();       
	}

    void UpdateKill() 
    {
        if (noOfPlayerProbesInside > 0 && isEnabled)
        {
            player.Kill();
            // Reset so one stay kills only once; the exits that follow are clamped at zero below.
            noOfPlayerProbesInside = 0;           
        }
    }

 

	void OnTriggerEnter2D(Collider2D collider)
	{	
        if (collider.attachedRigidbody == playerRigidBody2D) 
        {
            noOfPlayerProbesInside++;
            UpdateKill();
        }
	}
	
    void OnTriggerExit2D(Collider2D collider)
	{
        if (collider.attachedRigidbody == playerRigidBody2D)
        {          
            noOfPlayerProbesInside--;
            if (noOfPlayerProbesInside < 0)
            {
                noOfPlayerProbesInside = 0;
            }            
        }
	}
}
