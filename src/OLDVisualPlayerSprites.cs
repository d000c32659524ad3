/*
 * Drives the player's look by switching between sprite states. Each frame it reads the player
 * controller's ground contact and velocity, picks idle, run or jump, and enables only the matching
 * PlayerSpriteState while disabling the previous one. Colour and alpha calls go to all six sprite
 * states, so hidden states keep the same tint when they are shown again. A locked current state
 * keeps the current sprite until it unlocks. When inUse is off, Start hides every child renderer
 * and Update does nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class OLDVisualPlayerSprites : VisualPlayer
{
	public PlayerSpriteState idleSpriteState;
    public PlayerSpriteState runSpriteState;
    public PlayerSpriteState jumpSpriteState;
	public PlayerSpriteState hackingSpriteState;
	public PlayerSpriteState hackingCompleteState;
	public PlayerSpriteState respawnSpriteState;
	
    public bool inUse;
    /// <summary>
    /// Last state passed to SetVisualState; together with currentSpriteState it lets a repeated
    /// request for the same state return early.
    /// </summary>
    VisualState currentState;
    PlayerSpriteState currentSpriteState;

    List<PlayerSpriteState> facingControlledSprites = new List<PlayerSpriteState>();

	public bool flipToFacing;
	
    // Use this for initialization
    void Start()
    {
        facingControlledSprites.Add(idleSpriteState);
        facingControlledSprites.Add(runSpriteState);
        facingControlledSprites.Add(jumpSpriteState);
        facingControlledSprites.Add(respawnSpriteState);

        // When not in use, every renderer under this object is switched off, and Update also
        // returns early, so the sprites stay hidden.
        if(inUse == false)
        {
            foreach(Renderer r in GetComponentsInChildren<Renderer>())
            {
                r.enabled = false;
            }
            return;
        }
    }

    /// <summary>
    /// True only when a sprite state has been chosen and that state reports itself locked; before
    /// the first SetVisualState it is false.
    /// </summary>
    public override bool StateIsLocked()
    {
        if (currentSpriteState != null)
        {
            if (	currentSpriteState.IsLocked()	)
            {
                return true;
            }
        }

        return false;
    }

    public override void SetColor(Color c, float fraction)
    {
        idleSpriteState.SetColor(c, fraction);
        runSpriteState.SetColor(c, fraction);
        jumpSpriteState.SetColor(c, fraction);
        hackingSpriteState.SetColor(c, fraction);
        hackingCompleteState.SetColor(c, fraction);
        respawnSpriteState.SetColor(c, fraction);
	}

	/// <summary>
	/// Returns white whatever colour was passed to SetColor; no colour is stored here.
	/// </summary>
	public override Color GetColor()
	{
		return Color.white;
	}

    public override void SetAlpha(float alpha)
    {
        idleSpriteState.SetAlpha(alpha);
        runSpriteState.SetAlpha(alpha);
        jumpSpriteState.SetAlpha(alpha);
        hackingSpriteState.SetAlpha(alpha);
        hackingCompleteState.SetAlpha(alpha);
        respawnSpriteState.SetAlpha(alpha);
    }

    public override void SetVisualState(VisualState state)
    {
        // currentState starts at its default, idle, so without the null check a first request for
        // idle would return without enabling any sprite.
        if(state == currentState && currentSpriteState != null)
        {
            return;
        }

        PlayerSpriteState oldSpriteState = currentSpriteState;

        // States with no case here (idleCirlce, runRight) leave currentSpriteState unchanged, so
        // the old state is disabled and then enabled again; runLeft serves both directions, with
        // direction coming from the texture flip.
        switch (state)
        {
            case VisualState.idle:
                currentSpriteState = idleSpriteState;
                break;
            case VisualState.respawn:
                currentSpriteState = respawnSpriteState;
                break;
            case VisualState.runLeft:
                currentSpriteState = runSpriteState;
                break;
            case VisualState.jump:
                currentSpriteState = jumpSpriteState;
                break;
            case VisualState.hacking:
                currentSpriteState = hackingSpriteState;
                break;
            case VisualState.hackComplete:
                currentSpriteState = hackingCompleteState;
                break;
        }

        // Disabling comes before enabling, so when old and new are the same object it ends up
        // enabled.
        if(oldSpriteState !=  null)
        {
            oldSpriteState.SetEnabled(false);
        }
        
        currentState = state;
        currentSpriteState.SetEnabled(true);
    }

    /// <summary>
    /// Picks idle, run or jump from the controller; a locked sprite or a dead player keeps the
    /// current sprite, but those checks apply only once some sprite state is active.
    /// </summary>
    void UpdateStateStatus()
    {
        MyCharacterController controller = Globals.player.GetComponent<MyCharacterController>();

        if (currentSpriteState != null)
        {
            if (currentSpriteState.IsLocked() || controller.IsDead())
            {
                return;
            }
        }

        if (controller.IsOnGround() == true)
        {
            // Velocity relative to the ground underneath, so riding a moving platform reads as
            // standing; e.g. velocity (3,0) on ground moving at (3,0) gives 0 and shows idle.
            Vector2 groundSpeed = controller.GetVelocity() - new Vector2(controller.GetGroundVelocity().x, controller.GetGroundVelocity().y);


            // Relative horizontal speed under 0.1 counts as standing still.
            if (Mathf.Abs(groundSpeed.x) < 0.1f)
            {
                SetVisualState(VisualState.idle);
            }
            else
            {
                SetVisualState(VisualState.runLeft);
            }
        }
        else
        {
            SetVisualState(VisualState.jump);
        }


    }

    /// <summary>
    /// Mirrors the current state's textures by setting each material's horizontal texture scale to
    /// the negated facing: facing 1 gives scale -1, facing -1 gives scale 1.
    /// </summary>
    void UpdateFacings()
    {
        MyCharacterController controller = Globals.player.GetComponent<MyCharacterController>();
        foreach (Renderer r in currentSpriteState.GetComponentsInChildren<Renderer>())
        {
			Vector2 textureScale = r.GetComponent<Renderer>().material.mainTextureScale;
			textureScale.x = controller.GetFacing() * -1;
			r.GetComponent<Renderer>().material.mainTextureScale = textureScale;
        }
    }
    
    // Update is called once per frame
    void Update()
    {
        if(inUse == false)
        {
            return;
        }

        // The state is chosen first so the flip applies to the sprite just enabled.
        UpdateStateStatus();

		if(flipToFacing)
		{
        	UpdateFacings();
		}
    }
}
