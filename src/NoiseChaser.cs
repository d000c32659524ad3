/*
 * Moves right after the player at a speed set by their horizontal gap, and every third frame
 * scatters a pool of killer copies over a grid near its position. Awake builds the pool, and
 * respawn places the chaser 16 units left of the player.
 */
using UnityEngine;
using System.Collections.Generic;

public class NoiseChaser : MonoBehaviour {

	public GameObject killerTemplate;

	public float chaseSpeed = 3.0f;
	public float catchUpChaseSpeed = 5.0f;
	public float closeDistance = 3.0f;
	public float farAwayDistance = 10.0f;

	public List<Transform> killers;
	private int updateCount = 0;
	// Use this for initialization
	void Awake () 
	{
		// 600 copies are made, and the 14 × 40 grid uses the first 560 of them.
		for (int ii = 0; ii < 600; ii++)
		{
			GameObject killer = GameObject.Instantiate(killerTemplate);
			killer.transform.parent = transform;
			killer.GetComponent<Renderer>().material.SetColor("_DeathColor", Color.white);
			killers.Add(killer.transform);

		}
	}

	void Start()
	{

		Globals.player.GetComponent<MyCharacterController>().Killed += OnKilled;
		Globals.player.GetComponent<MyCharacterController>().Respawned += OnRespawned;
	}

	void OnEnable()
	{

	}

	void OnKilled()
	{
		
	}

	void OnRespawned()
	{
		Vector3 position = transform.position;
		position.x = Globals.player.transform.position.x - 16f;
		transform.position = position;
	}

	void OnGenerateNoise()
	{
		if (killers.Count == 0)
			return;

		foreach(Transform killer in killers)
		{
			killer.position = Vector3.zero;
		}
		int index = 0;
		for (int yy = 0; yy < 14; yy++)
		{
			for (int xx = 0; xx < 40; xx++)
			{
				Vector3 cellPos = transform.position + Vector3.up * 20.0f;
				


				// Each yy row steps 1.5 units left and each xx column steps 1.5 units down,
				// starting 20 units above this object.
				cellPos += Vector3.left * yy * 1.5f;
				cellPos += Vector3.down * xx * 1.5f;

				// The chance that a cell is filled falls as yy grows: about 91% at yy 0, about 48%
				// at yy 5 and about 27% at yy 13; empty cells go to the origin.
				if (Random.Range(0.9f - 0.2f*yy, 2.0f) > 1f)
			 	{
			 		killers[index].position = cellPos; 
		 		}
		 		else
		 		{
		 			killers[index].position = Vector3.zero;
		 		}

		 		index++;
			}
		}
	}

	void Update () 
	{
		updateCount++;
		// Regeneration runs when the count reaches 3 and then resets it, so it happens every third
		// frame.
		if (updateCount > 2)
		{
			OnGenerateNoise();
			updateCount = 0;
		}

		//Chasing speed adjustments according to player distance
		float playerDistance = Mathf.Abs(Globals.player.transform.position.x - transform.position.x);
		// With the defaults, a gap of 6.5 gives frac 0.5 and a speed of 4; a gap of 3 or less
		// gives 3, and a gap of 10 or more gives 5.
		float lerpFrac = Mathf.InverseLerp(closeDistance, farAwayDistance, playerDistance);
		float chasingSpeed = Mathf.Lerp(chaseSpeed, catchUpChaseSpeed, lerpFrac);
		//End of chasing speed adjustments according to player distance
		
		//If player is dead chase speed increases
		if (Globals.player.GetComponent<MyCharacterController>().IsDead())
		{
			// This replaces the distance-based speed; with the defaults it is 6.25.
			chasingSpeed = catchUpChaseSpeed * 1.25f;
		}
		//End of if player is dead chase speed increases

		transform.position = transform.position + Vector3.right * chasingSpeed * Time.deltaTime;
	}
}
