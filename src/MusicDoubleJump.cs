/*
 * Gives the player a beat-timed jump. The pre-jump beat replays a warning sound, and the jump beat
 * replays a jump sound and adds an upward velocity to the player's controller. An optional
 * terminate beat unsubscribes both handlers.
 */
using UnityEngine;

public class MusicDoubleJump : MonoBehaviour
{
    public BeatListener preJumpBeat;
    public BeatListener jumpBeat;
    public BeatListener terminateBeat;
    public AudioSync preJumpSound;
    public AudioSync jumpSound;
    public float jumpVelocity = 5;

	void Start ()
    {
        jumpBeat.onBeat += DoJump;
        preJumpBeat.onBeat += PreJump;
        if (terminateBeat)
            terminateBeat.onBeat += Terminate;
    }

    void Terminate()
    {
        // The section is over: no further pre-jump sounds or jumps.
        jumpBeat.onBeat -= DoJump;
        preJumpBeat.onBeat -= PreJump;
    }

    void PreJump()
    {
        preJumpSound.Stop();
        preJumpSound.Play();
    }

    void DoJump()
    {

        jumpSound.Stop();
        jumpSound.Play();
        var vel = Globals.player.GetComponent<MyCharacterController>().GetVelocity();

        // Damps the current vertical speed before the boost: rising speed is halved and falling
        // speed cut to a tenth. Example: vel.y = -10 with jumpVelocity 5 gives -1 + 5 = 4.
        if (vel.y > 0)
            vel.y = vel.y * 0.5f;        
        else
            vel.y = vel.y * 0.1f;        

        Globals.player.GetComponent<MyCharacterController>().SetVelocity(vel + Vector2.up * jumpVelocity);
    }

    void Update () 
    {
		
	}
}
