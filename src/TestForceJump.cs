/*
 * A trigger that turns on the player controller's TestForceJump mode when the player's collider
 * object enters it. It turns the mode off again once 200.6 seconds of frame time have passed;
 * entering again restarts the timer.
 */
using UnityEngine;

public class TestForceJump : MonoBehaviour 
{
	MyCharacterController player;
	bool forceJumpActive;
	float forceJumpTimer;


	// Use this for initialization
	void Start () 
	{
		player = Globals.player.GetComponent<MyCharacterController>();
	}

	void Update () 
	{
		if(forceJumpActive)
		{
			forceJumpTimer += Time.deltaTime;
			if(forceJumpTimer > 200.6f)
			{
				Globals.player.GetComponent<MyCharacterController>().TestForceJump(false);
				forceJumpActive = false;
			}
		}
	}

	void OnTriggerEnter2D(Collider2D coll) 
	{
		if(coll.gameObject == player.colliderObject)
		{
			Globals.player.GetComponent<MyCharacterController>().TestForceJump(true);
			forceJumpTimer = 0;
			forceJumpActive = true;
		}
	}
}
