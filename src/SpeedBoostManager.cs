/*
 * Computes a boost scale from 0 to 1 while the player holds a direction inside an active speed
 * block and moves that way. It maps that scale onto the player's movement, jump and acceleration
 * scales and onto a white-to-green tint. Update samples the arrow keys and FixedUpdate does the
 * rest. Speed blocks report entry and exit through EnterSpeedBlock and ExitSpeedBlock; the last
 * block entered stays the source of the target scales after leaving it, so the boost can wind down
 * with its values.
 */
using UnityEngine;

public class SpeedBoostManager : MonoBehaviour
{
    SpeedBlock currentSpeedBlock;

    SpeedBlock previousActiveSpeedBlock;

    float speedScale = 0;

    float inputX;
    
    // Use this for initialization
    void Start()
    {
    }

    public float GetSpeedScale()
    {
        return speedScale;
    }

    // Update is called once per frame
    void Update()
    {
        inputX = 0.0f;
        if (Input.GetKey("left"))
        {
            inputX = -1.0f;
        }
        else if (Input.GetKey("right"))
        {
            inputX = 1.0f;
        }
    }

    void UpdateSpeedValue()
    {
        MyCharacterController playerController = Globals.player.GetComponent<MyCharacterController>();
		if(playerController.IsDead())
	    {
			return;	
	    }

        // Horizontal speed relative to the ground, so riding a moving platform does not count as
        // moving.
        float playerSpeed = playerController.GetVelocity().x - playerController.GetGroundVelocity().x;

        float oldSpeedScale = speedScale;
        if (Mathf.Abs(inputX) > 0.5f)
        {
            // Mathf.Sign returns 1 for 0, so holding right while standing still counts as the same
            // direction. The scale rises by deltaTime per step, so a full boost takes one second
            // in an active block; input against the motion zeroes it at once.
            if (Mathf.Sign(inputX) == Mathf.Sign(playerSpeed))
            {
                if (currentSpeedBlock && currentSpeedBlock.IsActive())
                {
                    speedScale = Mathf.Min(1f, speedScale + (Time.deltaTime));
                }
            }
            else
            {
                speedScale = 0.0f;
            }
        }
        else
        {
            speedScale = 0.0f;
        }

        // Outside an active block the scale is zeroed only on the ground, so a boost carries into
        // the air.
        if(currentSpeedBlock == null || currentSpeedBlock.IsActive() == false)
        {
            if (playerController.IsOnGround() == true)
            {
                speedScale = 0.0f;
            }
        }


        // Also runs on the step the boost reaches 0, so the scales are written back to exactly 1
        // and the tint to white.
        if (speedScale > 0.0f || oldSpeedScale > 0.0f)
        {
            if (Mathf.Sign(inputX) != Mathf.Sign(playerSpeed) || Mathf.Abs(inputX) < 0.1f)
            {
                speedScale = Mathf.Max(0.0f, speedScale - Time.deltaTime * 2);
            }
            else if(playerController.IsOnGround() == false && speedScale < 0.75f)
            {
                speedScale = Mathf.Max(0.0f, speedScale - Time.deltaTime * 2);
            }

            // Each scale blends from 1 with no boost to the block's value at full boost; a block
            // speedScale of 2 at half boost gives 1.5.
            playerController.SetMovementSpeedScale(Mathf.Lerp(1.0f, previousActiveSpeedBlock.speedScale, speedScale));
            playerController.SetJumpForceScale(Mathf.Lerp(1.0f, previousActiveSpeedBlock.jumpScale, speedScale));
            playerController.SetAccelScale(Mathf.Lerp(1.0f, previousActiveSpeedBlock.accelScale, speedScale));

            playerController.visualPlayer.SetColor(Color.Lerp(Color.white, Color.green, speedScale), 1.0f);
        }
    }

    void FixedUpdate()
    {
        UpdateSpeedValue();
    }

    public void EnterSpeedBlock(SpeedBlock block)
    {
        currentSpeedBlock = block;
        previousActiveSpeedBlock = block;
    }

    public void ExitSpeedBlock(SpeedBlock block)
    {
        // Clears only when leaving the recorded block, so exiting an older block after entering a
        // newer one keeps the newer one.
        if(currentSpeedBlock == block)
        {
            currentSpeedBlock = null;
        }
    }

}
