/*
 * Moves the global player to the target's position when a collider whose attached rigidbody
 * belongs to the player object enters this trigger.
 */
using UnityEngine;

public class Teleporter : MonoBehaviour
{
  public Transform target;

  private void Start()
  {
  }

  private void DoTeleport()
  {
    Globals.player.transform.position = target.transform.position;
  }

  private void OnTriggerEnter(Collider coll)
  {
    if (!(coll.attachedRigidbody == null) && !(coll.attachedRigidbody.gameObject != Globals.player))
    {
      DoTeleport();
    }
  }
}
