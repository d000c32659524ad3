/*
 * Runs a three-part boss pattern of direction cubes driven by beat events. A color-sphere
 * expansion sets bossProgessIndex to 0 and brings in the initial cube. Hitting that cube sets the
 * index to 1, and from then on each spawn beat for the current part increments it and spawns up to
 * four attack cubes in distinct directions. Hitting an attacking cube once the index is 8 or more
 * finishes the part, resets the index to 0 and calls the initial cube back, so each part needs
 * another initial-cube hit to restart. After part 2, pre-rotate beats set up the background cubes'
 * rotation and this transform follows the rotation target's angle each frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class DirectionCubePattern : MonoBehaviour {

  public ColorSphere colorSphere;
  public SphereBossControls controls;
  public DirectionCubeInitial cubeInitial;
  public List<DirectionCubeAttack> attackCubes;
  public BeatListener rotateCubesBeat;
  public BeatListener preRotateCubesBeat;
  public BeatListener spawnBeat1;
  public BeatListener spawnBeat2;
  public BeatListener spawnBeat3;
  public Transform bg3CubesParent;
  public Transform bgCubeRotTarget;

  public delegate void PatterEvent();
  public event PatterEvent part1DoneEvent;
  public event PatterEvent part2DoneEvent;
  public event PatterEvent part3DoneEvent;
  public event PatterEvent attack;

  /// <summary>
  /// -1 until the color sphere expands, 0 while waiting for the initial cube, then counts spawn
  /// beats from 1; values above 2, 4 and 6 add a second, third and fourth cube per beat, and 8 or
  /// more lets a part end.
  /// </summary>
  private int bossProgessIndex = -1;
  /// <summary>
  /// Toggled only by CountEveryOtherShot; in parts 2 and 3 it picks whether the avoided direction
  /// advances by 2 (true) or by 1.
  /// </summary>
  private bool everyOtherShot = true;
  /// <summary>
  /// Direction index (0 right, 1 down, 2 left, 3 up, see IndexToDir) of the last first cube spawned
  /// on a beat; -1 before any.
  /// </summary>
  private int previousAttackIndex = -1;

  private float rotateSign = -1f;
  /// <summary>
  /// Persistent flags survive OnRespawned; each is set from the matching partNDone only in
  /// OnInitialCubeHit.
  /// </summary>
  private bool part1PersistentDone = false;
  private bool part2PersistentDone = false;
  private bool part3PersistentDone = false;
  /// <summary>
  /// Gate for OnPreRotateCubesBeat; set when the initial cube is hit after part 2 is done, or by
  /// any part-3 spawn beat.
  /// </summary>
  private bool doRotation = false;
  private bool part1Done = false;
  private bool part2Done = false;
  private bool part3Done = false;
  /// <summary>
  /// Set when part 2 finishes; OnPreRotateCubesBeat does nothing while it is false.
  /// </summary>
  private bool rotationModeActive = false;
  /// <summary>
  /// Base rotation captured at each rotation jump; UpdateCubesRotation adds the target's current
  /// angle to it.
  /// </summary>
  private Quaternion startRotation;
  private float rotateAmount;
  private float speedScale = 1f;
  /// <summary>
  /// Set by the first rotation jump after part 2 and never cleared here, so from then on Update
  /// drives this transform's rotation.
  /// </summary>
  private bool followRotTargetActive = false;

  /// <summary>
  /// Wires every beat, cube, sphere and player event to its handler; all attack cubes share the
  /// same two handlers, so the hit cube is read from the handler argument.
  /// </summary>
  void Start () {
    colorSphere.colorSphereExpanding += new ColorSphere.ColorSphereEvent(OnColorExpand);
    spawnBeat1.onBeat += new BeatListener.OnBeat(OnSpawnBeat1);
    spawnBeat2.onBeat += new BeatListener.OnBeat(OnSpawnBeat2);
    spawnBeat3.onBeat += new BeatListener.OnBeat(OnSpawnBeat3);
    rotateCubesBeat.onBeat += new BeatListener.OnBeat(OnRotateCubesBeat);
    preRotateCubesBeat.onBeat += new BeatListener.OnBeat(OnPreRotateCubesBeat);
    cubeInitial.cubeHit += new DirectionCube.DirectionCubeEvent(OnInitialCubeHit);
    bgCubeRotTarget.GetComponent<BossRotaterBGCube>().preRotJump += new BossRotaterBGCube.rotationJumpEvent(RotJumpEvent);

    // add attack cubes
    foreach (DirectionCubeAttack cube in attackCubes) {
      cube.cubeHit += new DirectionCube.DirectionCubeEvent(OnAttackCubeHit);
      cube.attacked += new DirectionCubeAttack.DirectionCubeEvent(OnAttackCubeAttacked);
    }
    Globals.player.GetComponent<MyCharacterController>().Respawned += new MyCharacterController.PlayerKilledHandler(OnRespawned);
    Globals.player.GetComponent<MyCharacterController>().Killed += new MyCharacterController.PlayerKilledHandler(OnKilled);
  }

  /// <summary>
  /// Any attack cube raising attacked kills the player.
  /// </summary>
  private void OnAttackCubeAttacked(DirectionCubeAttack cube) {
    Globals.player.GetComponent<MyCharacterController>().Kill();
  }

  public void CountEveryOtherShot() {
    everyOtherShot = !everyOtherShot;
  }

  /// <summary>
  /// Hits every active cube, initial or attack, whose direction from this object lies within about
  /// 41 degrees of dir (dot above 0.75 of unit vectors, so dir must be normalized for that angle);
  /// one shot can hit several cubes.
  /// </summary>
  public void Shoot(Vector3 dir) {
    if (cubeInitial.gameObject.active) {
      Vector3 cubeDir = (cubeInitial.transform.position - transform.position).normalized;
      float dot = Vector3.Dot(cubeDir, dir);
      if (dot > 0.75f) {
        cubeInitial.LaserHit(null);
      }
    }
    foreach (DirectionCubeAttack cube in attackCubes) {
      if (cube.gameObject.active) {
        Vector3 cubeDir = (cube.transform.position - transform.position).normalized;
        float dot = Vector3.Dot(cubeDir, dir);
        if (dot > 0.75f) {
          cube.LaserHit(null);
        }
      }
    }
  }

  /// <summary>
  /// Each death brings the initial cube back, so hitting it sets the index to 1 again.
  /// </summary>
  private void OnKilled() {
    cubeInitial.EnterScene(2f);
  }

  private void OnRespawned() {
    // Nothing to reset before the color sphere has expanded.
    if (bossProgessIndex < 0) {
      return;
    }
    for (int i = 0; i < bg3CubesParent.GetChildCount(); i++) {
      BossRotaterBGCube cube = bg3CubesParent.GetChild(i).GetComponent<BossRotaterBGCube>();
      cube.ResetRot();
    }
    startRotation = Quaternion.identity;
    // Index 0 stops the spawn beats from counting, so no cubes spawn until the initial cube is hit
    // again.
    bossProgessIndex = 0;
    // A part finished but not yet followed by an initial-cube hit is lost on respawn and must be
    // played again.
    if (!part1PersistentDone) {
      part1Done = false;
    }
    if (!part2PersistentDone) {
      part2Done = false;
      rotationModeActive = false;
    }
    if (!part3PersistentDone) {
      part3Done = false;
    }
  }

  private void OnColorExpand() {
    bossProgessIndex = 0;
    cubeInitial.EnterScene(2f);
  }

  private void OnInitialCubeHit(DirectionCube cube) {
    // Index 1 makes the next spawn beat of the current part advance to 2 and spawn the first cube.
    bossProgessIndex = 1;
    // Locks in finished parts so OnRespawned no longer clears them; a finished part 2 also enables
    // the pre-rotate beat.
    if (part1Done) {
      part1PersistentDone = true;
    }
    if (part2Done) {
      part2PersistentDone = true;
      doRotation = true;
    }
    if (part3Done) {
      part3PersistentDone = true;
    }
  }

  /// <summary>
  /// Only the first unfinished part is checked, and only a cube whose IsAttackingCube is true ends
  /// it once the index is 8 or more, which the spawn beats reach on the seventh beat after an
  /// initial-cube hit (1 becomes 2 on the first).
  /// </summary>
  private void OnAttackCubeHit(DirectionCube cubeHit) {
    if (!part1Done) {
      if (bossProgessIndex >= 8) {
        if ((cubeHit as DirectionCubeAttack).IsAttackingCube()) {
          part1Done = true;
          bossProgessIndex = 0;
          // Ending part 1 switches the controls to rotation mode; the index reset to 0 pauses
          // spawning until the returning initial cube is hit.
          controls.SetRotationMode(true);
          cubeInitial.EnterScene(2f);
          if (part1DoneEvent != null) {
            part1DoneEvent();
          }
        }
      }
    } else if (!part2Done) {
      if (bossProgessIndex >= 8) {
        if ((cubeHit as DirectionCubeAttack).IsAttackingCube()) {
          part2Done = true;
          bossProgessIndex = 0;
          cubeInitial.EnterScene(2f);
          // Enables pre-rotate beats for part 3.
          rotationModeActive = true;
          if (part2DoneEvent != null) {
            part2DoneEvent();
          }
        }
      }
    } else if (!part3Done) {
      // Ending part 3 leaves the index and the initial cube as they are.
      if ((cubeHit as DirectionCubeAttack).IsAttackingCube() &&
           bossProgessIndex >= 8) {
        part3Done = true;
        if (part3DoneEvent != null) {
          part3DoneEvent();
        }
      }
    }
  }

  public int GetBossProgressIndex() {
    return bossProgessIndex;
  }

  public List<DirectionCubeAttack> GetAttackCubes() {
    return attackCubes;
  }

  /// <summary>
  /// Maps 0 to right, 1 to down, 2 to left and 3 to up, a clockwise order; any other value yields
  /// right.
  /// </summary>
  private Vector3 IndexToDir(int index) {
    Vector3 dir = Vector3.right;
    if (index == 1) {
      dir = Vector3.down;
    } else if (index == 2) {
      dir = Vector3.left;
    } else if (index == 3) {
      dir = Vector3.up;
    }
    return dir;
  }

  /// <summary>
  /// Part 1 spawn beat. Directions are drawn from a fresh list of four without replacement, so
  /// cubes on one beat never share a direction. At index 5 after the increment, three cubes spawn:
  /// the first with 1f, the others with -1f. Each spawn takes the first inactive cube in
  /// attackCubes and is skipped if none is free.
  /// </summary>
  private void OnSpawnBeat1() {
    if (part1Done) {
      return;
    }
    if (Globals.player.GetComponent<MyCharacterController>().IsDead()) {
      return;
    }
    // make dir list to insert/remove
    List<int> dirIndexList = new List<int>();
    dirIndexList.Add(0);
    dirIndexList.Add(1);
    dirIndexList.Add(2);
    dirIndexList.Add(3);
    // Counts only once the initial cube has been hit (index 1 or more).
    if (bossProgessIndex > 0) {
      bossProgessIndex++;
    }
    if (bossProgessIndex > 0) {
      if (attack != null) {
        attack();
      }
      int rndIndex = Random.Range(0, dirIndexList.Count);
      // skip index if it's the same as previous 
      for (int i = 0; i < 2; i++) {
        if (rndIndex == previousAttackIndex) {
          rndIndex++;
          if (rndIndex >= dirIndexList.Count) {
            rndIndex = 0;
          }
        }
      }
      // Stored before RemoveAt, while the list index still equals the direction index.
      previousAttackIndex = rndIndex;
      Vector3 dir = IndexToDir(dirIndexList[rndIndex]);
      dirIndexList.RemoveAt(rndIndex);
      foreach (DirectionCubeAttack cube in attackCubes) {
        if (!cube.gameObject.active) {
          float delayAmount = 1f;
          cube.SpawnCube(dir, delayAmount);
          break;
        }
      }
    }
    if (bossProgessIndex > 2) {
      int rndIndex = Random.Range(0, dirIndexList.Count);
      Vector3 dir = IndexToDir(dirIndexList[rndIndex]);
      dirIndexList.RemoveAt(rndIndex);
      foreach (DirectionCubeAttack cube in attackCubes) {
        if (!cube.gameObject.active) {
          cube.SpawnCube(dir, -1f); 
          break;
        }
      }
    }
    if (bossProgessIndex > 4) {
      int rndIndex = Random.Range(0, dirIndexList.Count);
      Vector3 dir = IndexToDir(dirIndexList[rndIndex]);
      dirIndexList.RemoveAt(rndIndex);
      foreach (DirectionCubeAttack cube in attackCubes) {
        if (!cube.gameObject.active) {
          cube.SpawnCube(dir, -1f);
          break;
        }
      }
    }
    // Part 1 stops adding the fourth cube at index 10 and above.
    if (bossProgessIndex > 6 && bossProgessIndex < 10) {
      int rndIndex = Random.Range(0, dirIndexList.Count);
      Vector3 dir = IndexToDir(dirIndexList[rndIndex]);
      dirIndexList.RemoveAt(rndIndex);
      foreach (DirectionCubeAttack cube in attackCubes) {
        if (!cube.gameObject.active) {
          cube.SpawnCube(dir, -1f);
          break;
        }
      }
    }
  }

  /// <summary>
  /// Part 2 spawn beat, run only between the ends of part 1 and part 2; it spawns the same cube
  /// counts as part 1, but the fourth cube has no upper index bound.
  /// </summary>
  private void OnSpawnBeat2() {
    if (!part1Done || part2Done) {
      return;
    }
    if (Globals.player.GetComponent<MyCharacterController>().IsDead()) {
      return;
    }
    List<int> dirIndexList = new List<int>();
    dirIndexList.Add(0);
    dirIndexList.Add(1);
    dirIndexList.Add(2);
    dirIndexList.Add(3);
    if (bossProgessIndex > 0) {
      bossProgessIndex++;
    }
    if (bossProgessIndex > 0) {
      if (attack != null) {
        attack();
      }
      int rndIndex = Random.Range(0, dirIndexList.Count);
      // Instead of the last direction, the one 1 or 2 steps clockwise from it is avoided: previous
      // 3 with everyOtherShot true gives 5, wrapped to 1, so a pick of 1 becomes 2.
      if (!everyOtherShot) {
        previousAttackIndex++;
      } else {
        previousAttackIndex += 2;
      }
      if (previousAttackIndex >= dirIndexList.Count) {
        previousAttackIndex -= dirIndexList.Count;
      }
      // skip index if it's the same as previous 
      for (int i = 0; i < 2; i++) {
        if (rndIndex == previousAttackIndex) {
          rndIndex++;
          if (rndIndex >= dirIndexList.Count) {
            rndIndex = 0;
          }
        }
      }
      previousAttackIndex = rndIndex;
      Vector3 dir = IndexToDir(dirIndexList[rndIndex]);
      dirIndexList.RemoveAt(rndIndex);

      foreach (DirectionCubeAttack cube in attackCubes) {
        if (!cube.gameObject.active) {
          float delayAmount = 1f;
          cube.SpawnCube(dir, delayAmount);
          break;
        }
      }
    }
    if (bossProgessIndex > 2) {
      int rndIndex = Random.Range(0, dirIndexList.Count);
      Vector3 dir = IndexToDir(dirIndexList[rndIndex]);
      dirIndexList.RemoveAt(rndIndex);
      foreach (DirectionCubeAttack cube in attackCubes) {
        if (!cube.gameObject.active) {
          cube.SpawnCube(dir, -1f);
          break;
        }
      }
    }
    if (bossProgessIndex > 4) {
      int rndIndex = Random.Range(0, dirIndexList.Count);
      Vector3 dir = IndexToDir(dirIndexList[rndIndex]);
      dirIndexList.RemoveAt(rndIndex);
      foreach (DirectionCubeAttack cube in attackCubes) {
        if (!cube.gameObject.active) {
          cube.SpawnCube(dir, -1f);
          break;
        }
      }
    }
    if (bossProgessIndex > 6) {
      int rndIndex = Random.Range(0, dirIndexList.Count);
      Vector3 dir = IndexToDir(dirIndexList[rndIndex]);
      dirIndexList.RemoveAt(rndIndex);
      foreach (DirectionCubeAttack cube in attackCubes) {
        if (!cube.gameObject.active) {
          cube.SpawnCube(dir, -1f);
          break;
        }
      }
    }
  }

  /// <summary>
  /// Part 3 spawn beat: like part 2, but a death zeroes the index, the avoided direction is shifted
  /// by the coming rotation, and doRotation is turned on.
  /// </summary>
  private void OnSpawnBeat3() {
    if (!part2Done || part3Done) {
      return;
    }
    if (Globals.player.GetComponent<MyCharacterController>().IsDead()) {
      // Death o' rotation
      bossProgessIndex = 0;
      return;
    }
    List<int> dirIndexList = new List<int>();
    dirIndexList.Add(0);
    dirIndexList.Add(1);
    dirIndexList.Add(2);
    dirIndexList.Add(3);
    if (bossProgessIndex > 0) {
      bossProgessIndex++;
    }
    doRotation = true;
    if (bossProgessIndex > 0) {
      if (attack != null) {
        attack();
      }
      int rndIndex = Random.Range(0, dirIndexList.Count);
      if (!everyOtherShot) {
        previousAttackIndex++;
      } else {
        previousAttackIndex += 2;
      }
      if (previousAttackIndex >= dirIndexList.Count) {
        previousAttackIndex -= dirIndexList.Count;
      }
      // special handle for phase 2
      int indexShift = Mathf.RoundToInt(GetNextRotationSign() * (GetRotationDegrees() / 90f));
      previousAttackIndex -= indexShift;
      // The shift is at most 2 either way, so one wrap brings the value back into 0 to 3.
      if (previousAttackIndex >= dirIndexList.Count) {
        previousAttackIndex -= dirIndexList.Count;
      } else if (previousAttackIndex < 0) {
        previousAttackIndex += dirIndexList.Count;
      }

      // skip index if it's the same as previous 
      for (int i = 0; i < 2; i++) {
        if (rndIndex == previousAttackIndex) {
          rndIndex++;
          if (rndIndex >= dirIndexList.Count) {
            rndIndex = 0;
          }
        }
      }
      previousAttackIndex = rndIndex;        
      Vector3 dir = IndexToDir(dirIndexList[rndIndex]);
      dirIndexList.RemoveAt(rndIndex);

      foreach (DirectionCubeAttack cube in attackCubes) {
        if (!cube.gameObject.active) {
          float delayAmount = 1f;
          cube.SpawnCube(dir, delayAmount);
          break;
        }
      }
    }
    if (bossProgessIndex > 2) {
      int rndIndex = Random.Range(0, dirIndexList.Count);
      Vector3 dir = IndexToDir(dirIndexList[rndIndex]);
      dirIndexList.RemoveAt(rndIndex);
      foreach (DirectionCubeAttack cube in attackCubes) {
        if (!cube.gameObject.active) {
          cube.SpawnCube(dir, -1f);
          break;
        }
      }
    }
    if (bossProgessIndex > 4) {
      int rndIndex = Random.Range(0, dirIndexList.Count);
      Vector3 dir = IndexToDir(dirIndexList[rndIndex]);
      dirIndexList.RemoveAt(rndIndex);
      foreach (DirectionCubeAttack cube in attackCubes) {
        if (!cube.gameObject.active) {
          cube.SpawnCube(dir, -1f);
          break;
        }
      }
    }
    if (bossProgessIndex > 6) {
      int rndIndex = Random.Range(0, dirIndexList.Count);
      Vector3 dir = IndexToDir(dirIndexList[rndIndex]);
      dirIndexList.RemoveAt(rndIndex);
      foreach (DirectionCubeAttack cube in attackCubes) {
        if (!cube.gameObject.active) {
          cube.SpawnCube(dir, -1f);
          break;
        }
      }
    }
    // Clears this object's rotation after each beat's spawns.
    transform.localRotation = Quaternion.identity;
  }

  // quick and dirty
  private float GetNextRotationSign() {
    if (bossProgessIndex == 2 || bossProgessIndex == 5 ||
        bossProgessIndex == 6 || bossProgessIndex == 9) {
      return 1f;
    }
    return -1f;
  }

  /// <summary>
  /// Returns 90 at indices 2, 4, 6 and 8 and 180 at all others; with the sign, index 2 gives +90
  /// and index 3 gives -180.
  /// </summary>
  private float GetRotationDegrees() {
    if (bossProgessIndex == 2 || bossProgessIndex == 4 ||
        bossProgessIndex == 6 || bossProgessIndex == 8) {
      return 90f;
    }
    return 180f;
  }

  /// <summary>
  /// Passes only when part 3 is unfinished, rotationModeActive and doRotation are set, the player
  /// is alive and the index is above 0; cases with index -1 or 0 all end at the final index check.
  /// </summary>
  private void OnPreRotateCubesBeat() {
    if (part3Done) {
      return;
    }
    if (!rotationModeActive && bossProgessIndex >= 0) {
      return;
    }
    if (!doRotation && bossProgessIndex != 0) {
      return;
    }
    if (Globals.player.GetComponent<MyCharacterController>().IsDead()) {
      return;
    }
    if (bossProgessIndex <= 0) {
      return;
    }
    rotateSign = GetNextRotationSign();
    float numDegrees = GetRotationDegrees();
    // Indices 4, 5 and 8 upward use a smaller per-child step (0.035 instead of 0.065) and 1.7
    // instead of 1.4; each child gets the negated signed angle, so index 2 passes -90.
    if (bossProgessIndex == 4 || bossProgessIndex == 5 ||
        bossProgessIndex > 7) {
      for (int i = 0; i < bg3CubesParent.GetChildCount(); i++) {
        BossRotaterBGCube cube = bg3CubesParent.GetChild(i).GetComponent<BossRotaterBGCube>();
        cube.SetInitialRotationState(i * 0.035f, 1.7f, -numDegrees * rotateSign, true);
      }
    } else {
      for (int i = 0; i < bg3CubesParent.GetChildCount(); i++) {
        BossRotaterBGCube cube = bg3CubesParent.GetChild(i).GetComponent<BossRotaterBGCube>();
        cube.SetInitialRotationState(i * 0.065f, 1.4f, -numDegrees * rotateSign, true);
      }
    }

  }

  /// <summary>
  /// Raised by the rotation target before each jump; after part 2 it captures the current rotation
  /// as the base that UpdateCubesRotation adds the target's angle to.
  /// </summary>
  private void RotJumpEvent(Quaternion q) {
    if (part2Done) {
      followRotTargetActive = true;
      startRotation = transform.localRotation;
    }
  }

  private void OnRotateCubesBeat() {

  }

  /// <summary>
  /// Only the z angle follows the target; x and y come from startRotation.
  /// </summary>
  private void UpdateCubesRotation() {
    if (!followRotTargetActive) {
      return;
    }
    // add target rotation
    Vector3 eulers = startRotation.eulerAngles;
    eulers.z += bgCubeRotTarget.GetComponent<BossRotaterBGCube>().GetCurrentRot();
    transform.localRotation = Quaternion.Euler(eulers);
  }

  void Update () {
    UpdateCubesRotation();
  }
}
