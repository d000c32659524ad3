/*
 * Unmutes climaxSound on the first beat heard while the player overlaps this trigger, and never
 * mutes it again. Trigger enter and exit events raise and lower a counter, but only for colliders
 * whose rigidbody carries the player's controller. BeatListener's onBeat checks that counter.
 */
using UnityEngine;

public class AudioLevel1CLimaxEnabler : MonoBehaviour {

    public AudioSync climaxSound;
    private bool soundHasBenStarted = false;
    /// <summary>
    /// Counts overlapping player colliders, so a player with several colliders adds several.
    /// </summary>
    private int boyProbesCount = 0;
    

    // Use this for initialization
    void Start () {

        
        GetComponent<BeatListener>().onBeat += OnBeatMethod;
	}

    void OnBeatMethod() {
        if (boyProbesCount > 0 && !soundHasBenStarted) {

            EnableAudio();
        }
    }

    void EnableAudio() {
        climaxSound.UnMute();
        soundHasBenStarted = true;
    }

 

    bool IsCorrectProbe(Collider2D coll) {
        if(coll.attachedRigidbody != null) {
            // Colliders without a rigidbody never count.
            if(coll.attachedRigidbody.GetComponent<MyCharacterController>() == Globals.player.GetComponent<MyCharacterController>()) {
                return true;
            }
           
            }
        return false;
    }

    void OnTriggerEnter2D(Collider2D coll) {
        if (IsCorrectProbe(coll)) {
            boyProbesCount++;
        }
    }

    void OnTriggerExit2D(Collider2D coll) {
        if (IsCorrectProbe(coll)) {
            boyProbesCount--;
        }
    }
}
