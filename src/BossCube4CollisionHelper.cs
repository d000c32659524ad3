using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Laser target that stands in for whichever cube evolved, leading it slightly so hits register on
/// the spinning cube.
/// </summary>
public class BossCube4CollisionHelper : MonoBehaviour, IWeaponLaserReceiver
{
	public List<BossCube4> cubes;
	
	BossCube4 cubeToTrack;
	bool isActive;
	Vector3 startPosition;
	
	// Use this for initialization
	void Start ()
	{
		foreach (BossCube4 cube in cubes)
		{
			cube.evolvedEvent += OnBossCubeEvolved;
		}
		
		// On respawn the helper parks at its start and stops following until another cube evolves.
		Globals.player.GetComponent<MyCharacterController>().Respawned += OnRespawned;
		
		startPosition = transform.position;
	}
	
	public void LaserHit(Weapon laser)
	{
		// A hit before any cube has evolved is ignored, since cubeToTrack is unset until then.
		if (cubeToTrack)
			cubeToTrack.LaserHit(laser);
	}
	
	void OnBossCubeEvolved(BossCube4 cube)
	{
		isActive = true;
		cubeToTrack = cube;
	}
	
	void OnRespawned()
	{
		transform.position = startPosition;
		isActive = false;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (isActive) {
			transform.rotation = cubeToTrack.transform.rotation;
			// Placed 0.15 s of current velocity ahead of the cube; e.g. velocity (4,0,0) puts it
			// 0.6 units in front.
			transform.position = cubeToTrack.transform.position + (cubeToTrack.GetCurrentVelocity() * 0.15f);
		}
	}
}
