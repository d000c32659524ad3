/*
 * Abstract base for the player's visual form. Subclasses decide how visual states, lock status,
 * colour and alpha are shown, and the speed boost and trail code reach them through the
 * controller's visualPlayer.
 */
using UnityEngine;

public abstract class VisualPlayer : MonoBehaviour
{
    public enum VisualState
    {
        idle,
        idleCirlce,
        respawn,
        runLeft,
        runRight,
        jump,
        hacking,
        hackComplete,
    };

    public abstract bool StateIsLocked();
    public abstract void SetColor(Color c, float fraction);
    public abstract Color GetColor();
	public abstract void SetAlpha(float alpha);
    public abstract void SetVisualState(VisualState state);
}
