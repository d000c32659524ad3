/*
 * A player-operated laser waits at its start point until the player touches it, then floats beside
 * the player. Pressing X starts a charge at a spot ahead of the player, and the first beat from
 * this object's BeatListener after half a second of charge fires a horizontal sphere cast in the
 * locked facing, drawing a fading beam and telling each IWeaponLaserReceiver on the hit object.
 * Update reads input and the stick and fades the beam; FixedUpdate moves and turns the weapon.
 * Respawning puts the weapon back at its start.
 */
using System;
using UnityEngine;

public class WeaponLaserInteractive : Weapon
{
  public GameObject idleTarget;

  public GameObject gfxNode;

  public GameObject gfxLaser;

  public GameObject pickUpSoundPrefab;

  public GameObject collectedLoopSound;

  public AudioSource chargeSound;

  public AudioSource shootSound;

  public Vector2 floatOffset = new Vector2(1f, 1f);

  public float afterUseMaxDistanceScale = 0.5f;

  private int useAnimationBeatCounter = 2;

  private bool weaponCollected;

  private bool aimActive;

  private float aimFraction;

  private Vector3 startPos;

  private Vector3 target;

  private Vector3 shootPos;

  private float startRotation;

  private bool useCounterStarted;

  private AudioSource pickUpSound;

  private AudioSource collectedSoundLoop;

  private Color startColor;

  private Color startLaserColor;

  private float weaponCollectedTime;

  private bool playPickUpSound;

  private bool weaponFinished;

  private float laserFraction;

  private Vector3 aimPos;

  /// <summary>
  /// Time spent charging; OnBeatListener fires only once it reaches 0.5.
  /// </summary>
  private float aimTimer;

  /// <summary>
  /// Horizontal shot direction, 1 or -1 once the stick has passed the dead zone or a charge has
  /// locked it; it starts at 0.
  /// </summary>
  private float currentTargetFacing;

  private float aimFacing = 1f;

  private float facingFraction;

  private float followStartUp;

  private bool skipNextShoot;

  private void Start()
  {
    MyCharacterController player = Globals.player.GetComponent<MyCharacterController>();
    player.Respawned += OnRespawned;
    startPos = base.transform.position;
    Globals.beatMaster.onBeat += OnBeat;
    GetComponent<BeatListener>().onBeat += OnBeatListener;
    if (idleTarget == null)
    {
      idleTarget = gameObject;
    }
    if (pickUpSoundPrefab)
    {
      // The pick-up sound object is made a child at the weapon's position so it plays from there.
      GameObject pickUpSoundObj = UnityEngine.Object.Instantiate(pickUpSoundPrefab);
      pickUpSoundObj.transform.parent = base.transform;
      pickUpSoundObj.transform.position = base.transform.position;
      pickUpSound = pickUpSoundObj.GetComponent<AudioSource>();
    }
    startColor = gfxNode.GetComponent<Renderer>().material.color;
    startLaserColor = gfxLaser.GetComponent<Renderer>().material.color;
    startPos = base.transform.position;
    if (collectedLoopSound)
    {
      collectedSoundLoop = collectedLoopSound.GetComponent<AudioSource>();
    }
  }

  private void PlaySound(AudioSource source)
  {
    // The distance check uses the main camera, not the player.
    float magnitude = (Camera.main.transform.position - base.transform.position).magnitude;
    if (magnitude < 30f)
    {
      source.Play();
    }
  }

  public void WeaponFinished()
  {
    weaponFinished = true;
    gfxNode.GetComponent<Renderer>().enabled = false;
  }

  private void OnBeatListener()
  {
    // A beat before half a second of charge is ignored and the charge keeps running for a later
    // beat.
    if (!weaponFinished && !(aimTimer < 0.5f))
    {
      if (weaponCollected && aimActive)
      {
        aimActive = false;
        shootSound.Play();
        chargeSound.Stop();
        if (!Globals.player.GetComponent<MyCharacterController>().IsDead())
        {
          Shoot();
        }
      }
    }
  }

  private void Shoot()
  {
    // Casts up to 200 units along currentTargetFacing, which Update locks to aimFacing while
    // charging.
    Ray ray = new Ray(base.transform.position, Vector3.right * currentTargetFacing);
    int layer = LayerMask.NameToLayer("Player");
    int playerMask = 1 << layer;
    RaycastHit[] hits = Physics.SphereCastAll(ray, gfxLaser.transform.localScale.x, 200f, ~playerMask);
    RaycastHit closestHit = MathUtil.GetClosestHit<BossCube>(hits);
    shootPos = base.transform.position;
    // Without a hit nothing is drawn or notified; only shootPos changes.
    if (closestHit.collider != null)
    {
      Vector3 localScale = gfxLaser.transform.localScale;
      // Example: a hit at 6 gives y scale 6.5 and a centre 3 + 0.25 = 3.25 units ahead of the
      // weapon.
      localScale.y = closestHit.distance + 0.5f;
      gfxLaser.transform.localScale = localScale;
      Vector3 position = base.transform.position + Vector3.right * aimFacing * closestHit.distance * 0.5f;
      position.x += currentTargetFacing * 0.25f;
      position.z = gfxLaser.transform.position.z;
      gfxLaser.transform.position = position;
      laserFraction = 1f;
      foreach (Component component in closestHit.collider.gameObject.GetComponentsInChildren<Component>())
      {
        IWeaponLaserReceiver weaponLaserReceiver = component as IWeaponLaserReceiver;
        if (weaponLaserReceiver != null)
        {
          weaponLaserReceiver.LaserHit(this);
        }
      }
    }
  }

  private void OnBeat(int index)
  {
    if (playPickUpSound && pickUpSound)
    {
      PlaySound(pickUpSound);
      playPickUpSound = false;
    }
    if (useCounterStarted && useAnimationBeatCounter > 0)
    {
      useAnimationBeatCounter--;
    }
  }

  private void OnRespawned()
  {
    // Respawning returns a collected weapon to its start and makes it collectable again.
    if (weaponCollected)
    {
      base.transform.position = startPos;
      weaponCollected = false;
      laserFraction = 0f;
      facingFraction = 0f;
      followStartUp = 0f;
      aimActive = false;
      aimFraction = 0f;
      weaponCollectedTime = 0f;
    }
  }

  private void UpdateInput()
  {
    // X starts a charge only with the weapon held; aimPos is fixed at the press, 1 unit up and one
    // facing unit ahead of the player.
    if (weaponCollected && Input.GetKeyDown(KeyCode.X) && !aimActive)
    {
      aimActive = true;
      aimTimer = 0f;
      chargeSound.Play();
      MyCharacterController player = Globals.player.GetComponent<MyCharacterController>();
      aimPos = Globals.player.transform.position + Vector3.up * 1f + Vector3.right * player.GetFacing();
      aimFacing = player.GetFacing();
    }
    else if (Input.GetKeyDown(KeyCode.X) && aimActive)
    {
      aimActive = false;
    }
  }

  private void Update()
  {
    UpdateInput();
    gfxNode.GetComponent<Renderer>().material.color = Color.Lerp(startColor, Color.white, aimFraction);
    laserFraction -= Time.deltaTime;
    Color laserColor = startLaserColor;
    laserColor.a = Mathf.Max(0f, laserFraction);
    gfxLaser.GetComponent<Renderer>().material.color = laserColor;
    float horizontalStick = PlayerInput.GetHorizontalStick();
    // Dead zone of 0.33: inside it the last direction is kept, and while charging the direction
    // stays locked.
    if (!aimActive)
    {
      if (horizontalStick > 0.33f)
      {
        currentTargetFacing = 1f;
      }
      else if (horizontalStick < -0.33f)
      {
        currentTargetFacing = -1f;
      }
    }
    else
    {
      currentTargetFacing = aimFacing;
    }
  }

  public void SkipNextShoot()
  {
    skipNextShoot = true;
  }

  public void StopLoopSound()
  {
    if (collectedSoundLoop.GetComponent<AudioSync>() != null)
    {
      collectedSoundLoop.GetComponent<AudioSync>().Mute();
    }
    else
    {
      collectedSoundLoop.Stop();
    }
  }

  private void FixedUpdate()
  {
    if (aimActive)
    {
      // Time.deltaTime inside FixedUpdate is the fixed step, so this counts physics time.
      aimTimer += Time.deltaTime;
    }
    weaponCollectedTime += Time.deltaTime;
    MyCharacterController player = Globals.player.GetComponent<MyCharacterController>();
    float facingPace = Mathf.Abs(player.GetFacing() - facingFraction);
    if (weaponCollected)
    {
      followStartUp = Mathf.Min(1f, followStartUp + Time.fixedDeltaTime);
    }
    Vector3 currentTarget;
    if (weaponCollected)
    {
      currentTarget = new Vector3(player.transform.position.x + facingFraction * floatOffset.x, player.transform.position.y + floatOffset.y + Mathf.Sin(Time.time * 5f) * 0.2f, 0f);
      if (player.GetFacing() > 0f)
      {
        facingFraction = Mathf.Min(1f, facingFraction + Time.fixedDeltaTime * 2f * facingPace);
      }
      else
      {
        facingFraction = Mathf.Max(-1f, facingFraction - Time.fixedDeltaTime * 2f * facingPace);
      }
    }
    else
    {
      currentTarget = startPos;
    }
    if (aimActive)
    {
      // The charge blend rises in 0.2 s and falls in 0.5 s.
      aimFraction = Mathf.Min(1f, aimFraction + 5f * Time.deltaTime);
    }
    else
    {
      aimFraction = Mathf.Max(0f, aimFraction - 2f * Time.deltaTime);
    }
    Vector3 positionNow = base.transform.position;
    // While charging the weapon heads for aimPos instead of its rest spot.
    currentTarget = Vector3.Lerp(currentTarget, aimPos, aimFraction);
    // For half a second after a shot the weapon is drawn back to the firing point.
    if (laserFraction < 0.5f)
    {
      if (weaponCollected)
      {
        positionNow = Vector3.Lerp(positionNow, currentTarget, Time.fixedDeltaTime * 7.5f * followStartUp * Mathf.Lerp(1f, 6f, aimFraction));
      }
      else
      {
        positionNow = Vector3.Lerp(positionNow, currentTarget, Time.fixedDeltaTime * 7.5f);
      }
    }
    else
    {
      positionNow = Vector3.Lerp(positionNow, shootPos, Time.fixedDeltaTime * 10.5f);
    }
    base.transform.position = positionNow;
    if (weaponCollected)
    {
      // Points the weapon along the shot: facing 1 gives -90 degrees about z, facing -1 gives 90.
      base.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, (0f - currentTargetFacing) * 90f));
    }
  }

  private void Collect()
  {
    if (!weaponCollected)
    {
      weaponCollected = true;
      playPickUpSound = true;
    }
  }

  private void OnTriggerEnter(Collider coll)
  {
    // Pick-up needs a living player's rigidbody touching this trigger.
    if (coll.attachedRigidbody != null && coll.attachedRigidbody.GetComponent<MyCharacterController>() && !coll.attachedRigidbody.GetComponent<MyCharacterController>().IsDead())
    {
      Collect();
    }
  }
}
