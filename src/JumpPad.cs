/*
 * Counts how many of the player's colliders overlap this trigger and, while the pad is on, tells
 * the global player's MyCharacterController when the first one enters and the last one leaves;
 * TurnOn and TurnOff swap the graphics and send that call at once if the player is already inside.
 */
using UnityEngine;

public class JumpPad : MonoBehaviour
{
  public bool startOn;

  public GameObject triggeredGfx;

  public GameObject turnedOnGfx;

  /// <summary>
  /// Counted per collider, so a player built from several colliders gives one enter call and one
  /// leave call, not one per collider.
  /// </summary>
  private int playerCollidersInside;

  private bool isOn;

  private void Start()
  {
    if (startOn)
    {
      TurnOn();
    }
  }

  private void Update()
  {
  }

  /// <summary>
  /// Acts only while the pad is on: a count of 1 means the first collider just entered, 0 means the
  /// last one left, and 2 or more changes nothing.
  /// </summary>
  private void UpdateState()
  {
    if (isOn)
    {
      if (playerCollidersInside == 1)
      {
        PlayerEnter();
      }
      else if (playerCollidersInside == 0)
      {
        PlayerLeave();
      }
    }
  }

  private void PlayerEnter()
  {
    triggeredGfx.active = true;
    Globals.player.GetComponent<MyCharacterController>().JumpPadEntered();
  }

  private void PlayerLeave()
  {
    triggeredGfx.active = false;
    Globals.player.GetComponent<MyCharacterController>().JumpPadLeaved();
  }

  public void TurnOn()
  {
    GetComponent<Renderer>().enabled = false;
    turnedOnGfx.active = true;
    isOn = true;
    // A player already on the pad gets the enter call now, because no new trigger event will fire
    // for it.
    if (playerCollidersInside > 0)
    {
      PlayerEnter();
    }
  }

  public void TurnOff()
  {
    GetComponent<Renderer>().enabled = true;
    turnedOnGfx.active = false;
    isOn = false;
    if (playerCollidersInside > 0)
    {
      PlayerLeave();
    }
  }

  private void OnTriggerEnter(Collider collider)
  {
    if (collider.attachedRigidbody && collider.attachedRigidbody.GetComponent<MyCharacterController>())
    {
      playerCollidersInside++;
      UpdateState();
    }
  }

  private void OnTriggerExit(Collider collider)
  {
    if (collider.attachedRigidbody && collider.attachedRigidbody.GetComponent<MyCharacterController>())
    {
      playerCollidersInside--;
      if (playerCollidersInside == 0)
      {
        UpdateState();
      }
    }
  }
}
