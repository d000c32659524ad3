using UnityEngine;

public class AudioDeathMute : AudioDeathMod {

	// Use this for initialization
	void Start () {
        base.Start();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public override void StartDeathMod()
    {
        // Stays muted through EndDeathMod. Sound returns only when EndDeathModFinished runs.
        GetComponent<AudioSource>().mute = true;        
    }
    public override void UpdateDeathMod(float fraction)
    {

    }
    public override void EndDeathMod()
    {
        
    }
    public override void EndDeathModFinished()
    {
        // Unmutes regardless of the mute state before death.
        GetComponent<AudioSource>().mute = false;
    }
}
