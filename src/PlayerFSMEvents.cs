using UnityEngine;

/// <summary>
/// Hooks empty handlers to the player controller's Killed and Respawned events.
/// </summary>
public class PlayerFSMEvents : MonoBehaviour {
	void OnPlayerKilled()
	{

	}

	void OnPlayerRespawned()
	{

	}

	// Use this for initialization
	void Start () {
		Globals.player.GetComponent<MyCharacterController>().Killed += OnPlayerKilled;
		Globals.player.GetComponent<MyCharacterController>().Respawned += OnPlayerRespawned;
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
