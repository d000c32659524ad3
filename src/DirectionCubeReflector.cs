/*
 * A cube that flies in opposite attackDir and waits near the arena; a laser hit makes it charge
 * the arena center and raise attacked on arrival, while a retreat beat sends it back out instead.
 * Each entry method sets myState and zeroes stateTimer, and Update runs the current state each
 * frame. It starts inactive and SpawnCube activates it.
 */
using UnityEngine;

public class DirectionCubeReflector : DirectionCube {

  public Transform arenaCenter;
  public BeatListener retreatBeat;

  /// <summary>
  /// Seconds since the current state began; each state setter resets it.
  /// </summary>
  private float stateTimer;
  private Vector3 attackDir;
  private delegate void MyState();
  private MyState myState;
  private Vector3 startPos;
  private Vector3 spawnPos;
  private Vector3 retreatDir;
  private Vector3 startAttackPos;

  public delegate void DirectionReflectorEvent(DirectionCubeReflector cube);
  public event DirectionReflectorEvent attacked;

  // Use this for initialization
  void Start () {
    Globals.player.GetComponent<MyCharacterController>().Respawned += new MyCharacterController.PlayerKilledHandler(OnRespawned);
    retreatBeat.onBeat += new BeatListener.OnBeat(OnRetreatBeat);
    // Hidden until SpawnCube.
    gameObject.SetActive(false);
  }

  private void OnRespawned() {
    GetComponent<Renderer>().material.color = Color.white;
  }

  /// <summary>
  /// Retreats back the way it came; the state is set even while inactive, but Unity runs no Update
  /// then, and the next SpawnCube replaces it.
  /// </summary>
  private void OnRetreatBeat() {
    SetRetreatState(-attackDir);
  }

  private void SetRetreatState(Vector3 retreatDir) {
    this.retreatDir = retreatDir;
    myState = RetreatState;
    stateTimer = 0f;
  }

  private void RetreatState() {
    stateTimer += Time.deltaTime;
    transform.Translate(retreatDir * Time.deltaTime * 5f, Space.World);
    // After 2 seconds at 5 units per second, 10 units out, it is hidden.
    if (stateTimer > 2f) {
      gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// A hit starts the charge and darkens the cube; OnRespawned and SpawnCube restore white.
  /// </summary>
  public override void LaserHit(Weapon laser) {
    Attack();
    GetComponent<Renderer>().material.color = Color.black;
    base.LaserHit(laser);
  }

  public void SpawnCube(Vector3 attackDir) {
    GetComponent<Renderer>().material.color = Color.white;
    this.attackDir = attackDir;
    // Starts 20 units out opposite attackDir and stops 12 units out for horizontal attacks or 9
    // for vertical ones.
    if (Mathf.Abs(attackDir.x) > 0.5f) {
      transform.position = arenaCenter.position - attackDir * 20f;
      spawnPos = arenaCenter.position - attackDir * 12f;
    } else {
      transform.position = arenaCenter.position - attackDir * 20f;
      spawnPos = arenaCenter.position - attackDir * 9f;
    }
    // Only exact axis directions match; any other direction keeps the previous rotation.
    if (attackDir.x >= 1f) {
      transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
    }
    if (attackDir.x <= -1f) {
      transform.localRotation = Quaternion.Euler(0f, 0f, 270f);
    }
    if (attackDir.y >= 1f) {
      transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
    }
    if (attackDir.y <= -1f) {
      transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
    }
    startPos = transform.position;
    gameObject.SetActive(true);
    myState = EnterSceneState;
    stateTimer = 0f;
  }

  private void EnterSceneState() {
    stateTimer += Time.deltaTime;
    // Reaches spawnPos after 0.5 seconds; Lerp clamps t, so the cube then stays put.
    float t = stateTimer * 2f;
    transform.position = Vector3.Lerp(startPos, spawnPos, t);
  }

  private void Attack() {
    myState = AttackState;
    startAttackPos = transform.position;
    stateTimer = 0f;
  }

  private void AttackState() {
    stateTimer += Time.deltaTime;
    // Clamped to 0..1, reaching 1 after a third of a second.
    float timeInterp = Mathf.InverseLerp(0f, 1f, stateTimer * 3f);
    // Stops 1.5 units short of the center, on the side it came from.
    Vector3 curTargetPos = arenaCenter.position - attackDir * 1.5f;
    transform.position = Vector3.Lerp(startAttackPos, curTargetPos, timeInterp);
    if (timeInterp >= 1f) {
      if (attacked != null) {
        attacked(this);
      }
      gameObject.SetActive(false);
    }
  }

  // Update is called once per frame
  void Update () {
    if (myState != null) {
      myState();
    }
  }
}
