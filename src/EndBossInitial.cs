using UnityEngine;

/// <summary>
/// The overrides only forward to EndBoss.
/// </summary>
public class EndBossInitial: EndBoss
{
	// Use this for initialization
	void Start () 
    {
	}
	
	public override void LaserHit (Weapon laser)
    {
        base.LaserHit(laser);
	}

	// Update is called once per frame
	protected override void Update () {
        base.Update();
	}
}
