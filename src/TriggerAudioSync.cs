using UnityEngine;

public class TriggerAudioSync : MonoBehaviour {
	public bool mute;
	public bool unmute;
	public AudioSync sync;
	
	Collider2D playerCollider2D;
	bool hasDoneOperation = false;
	
	public bool once = true;
	
	// Use this for initialization
	void Start () 
	{
		playerCollider2D = Globals.player.GetComponent<MyCharacterController>().colliderObject.GetComponent<Collider2D>();
	}
	
	void OnTriggerEnter2D( Collider2D collider ) 
	{
		if (collider == playerCollider2D)
		{
			DoSyncOperation();
		}
	}
	
	// This way we can make the trigger somewhere and unmute it at a later time
	void DoSyncOperation()
	{
		if (once == true && hasDoneOperation == true)
			return;
		
		// If both flags are set, mute wins.
		if (mute == true)
		{
			sync.Mute();
		}
		else if (unmute == true)
		{
			sync.UnMute();
		}
	
		// Set even when neither flag is set, so a once-only zone is spent on first entry.
		hasDoneOperation = true;
	}
}
