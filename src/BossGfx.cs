/*
 * Base for boss graphics: Enable shows every child and then raises enabled, while Finish raises
 * transformFinished and then hides every child. Subclasses decide when to call each.
 */
using UnityEngine;

public abstract class BossGfx : MonoBehaviour
{
	
	public delegate void BossGfxEvent();
	public event BossGfxEvent enabled;
	public event BossGfxEvent transformFinished;
	
	protected void Finish()
	{
		if (transformFinished != null) {
			transformFinished();
		}
		EnableGfx(false);
	}
	
	protected void Enable()
	{
		EnableGfx(true);
		if (enabled != null) {
			enabled();
		}
	}
	
	public void EnableGfx(bool enable)
	{
		for (int i = 0; i < gameObject.transform.GetChildCount(); ++i) {
			transform.GetChild(i).gameObject.SetActive(enable);
		}
	}
}
