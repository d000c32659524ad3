using UnityEngine;

public class EndBossLaser : EndBoss
{
  // Start is called before the first frame update
  private void Start()
  {
    // Hidden until other code reactivates it; Start never runs again.
    gameObject.SetActive(false);
  }

  public override void LaserHit(Weapon laser)
  {
    base.LaserHit(laser);
  }

  protected override void Update()
  {
    base.Update();
  }
}
