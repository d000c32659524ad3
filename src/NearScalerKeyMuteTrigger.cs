/*
 * Mutes an audio source while the player is inside this 2D trigger. The trigger callbacks only set
 * a flag, and the change is applied on beats of the BeatListener on the same object, so muting and
 * unmuting fall on a beat.
 */
using UnityEngine;

public class NearScalerKeyMuteTrigger : MonoBehaviour
{
    public AudioSource audioToMute;
    bool playerInside = false;

    void Start ()
    {
        GetComponent<BeatListener>().onBeat += OnMuteBeat;
	}

    void OnMuteBeat()
    {
        if (playerInside)
        {
            // audioToMute is optional, so an unassigned source is skipped.
            if (audioToMute && !audioToMute.mute)
            {
                audioToMute.mute = true;
            }
        }
        else
        {
            if (audioToMute)
            {
                audioToMute.mute = false;
            }
        }
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.attachedRigidbody != null)
        {
            // Compares the controller on the collider's rigidbody with the player's, so other
            // bodies never change the flag.
            if (coll.attachedRigidbody.GetComponent<MyCharacterController>() == Globals.player.GetComponent<MyCharacterController>())
            {
                
                playerInside = true;
            }
        }
    }

    void OnTriggerExit2D(Collider2D coll)
    {
        if (coll.attachedRigidbody != null)
        {
            if (coll.attachedRigidbody.GetComponent<MyCharacterController>() == Globals.player.GetComponent<MyCharacterController>())
            {
                
                playerInside = false;
            }
        }
    }
}
