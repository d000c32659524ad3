/*
 * Flashes white on every beat and fades back, and latches as activated if a player collider is
 * touching when a beat arrives. Contact is counted through colliders whose parent is the player's
 * transform. Once latched, beats no longer restart the flash, and the fade ends on the Wall
 * material's colour instead of the starting colour.
 */
using UnityEngine;

public class BeatSwitchOLD : MonoBehaviour {
	int noOfPlayerColliders = 0;
	float beatCooldown = 0.0f;
	bool playerActivatedOnBeat = false;
	Color startColor;
	Color offColor;
    
	// Use this for initialization
	void Start () {
        startColor = GetComponent<Renderer>().material.color;
        offColor = ((Material)Resources.Load("Materials/Wall")).color;
	}

	void BeatSwitchActivated()
	{
        playerActivatedOnBeat = true;
	}

	public void OnBeat()
	{
		if (!playerActivatedOnBeat)
		{
			beatCooldown = 1.0f;
		
			if (noOfPlayerColliders > 0)
			{
			    BeatSwitchActivated();
			}
		}
	}

	void SetColor(Color c)
	{
        GetComponent<Renderer>().material.color = c;
	}

	void FixedUpdate () {
		// The flash strength drops by 2 per second, so a beat's white fades out over 0.5 s.
		beatCooldown = Mathf.Max(0.0f, beatCooldown-Time.deltaTime*2.0f);
        
		if (!playerActivatedOnBeat)
		{
			SetColor( Color.Lerp(Color.white, startColor, (1.0f-beatCooldown)) );				
		}
		else
		{
            SetColor(Color.Lerp(Color.white, offColor, (1.0f - beatCooldown)));			
		}
	}

	void OnCollisionEnter(Collision coll)
	{
		// The player is matched through the parent of the collider.
		if (coll.collider.transform.parent == Globals.player.transform)
		{
			noOfPlayerColliders++;
		}
	}

	void OnCollisionExit(Collision coll)
	{	
		if (coll.collider.transform.parent == Globals.player.transform)
		{
			noOfPlayerColliders--;
		}
	}
}
