/*
 * A floating laser weapon waits at its start point, flies in once the player is near, is picked up
 * by touch, then follows the player and fires a vertical beam on the beat. Beats from this
 * object's BeatListener alternate, so one beat starts a charge and the next fires. Each frame
 * Update runs the beat-reset timer, pick-up, movement (entry flight before pick-up, following
 * after), the ceiling flip, then the fading beam. Boss-layer hits raise hitEvent, anything else
 * raises missEvent, and IWeaponLaserReceiver components on the hit object are told.
 */
using UnityEngine;

public class WeaponLaser : Weapon
{
  public GameObject idleTarget;

  public Animation animationNode;

  public GameObject gfxLaser;

  public AnimationCurve laserWidthAnimation;

  public float startMoveDist = 12f;

  public AudioSource pickUpSound;

  public GameObject collectedLoopSound;

  public AudioSource chargeSound;

  public AudioSyncLayer shootSoundLayer;

  public AudioSource shootAudioToPitch;

  public Vector2 floatOffset = new Vector2(1f, 1f);

  public float afterUseMaxDistanceScale = 0.5f;

  public Transform enterSceneTarget;

  public AnimationCurve enterSceneSpeedCurve;

  public Transform arenaEnterPos;

  public bool trailerWeaponCollected;

  public AudioSource trailerAudioToStopOnHit;

  public Transform laserGfxSphere;

  public bool shootIn2D;

  public bool useBoss4RespawnSystem;

  private Renderer weaponRenderer;

  private bool weaponCollected;

  private bool aimActive;

  private float aimFraction;

  private Vector3 startPos;

  private Vector3 target;

  private Vector3 shootPos;

  private float startRotation;

  private bool useCounterStarted;

  private int useAnimationBeatCounter = 2;

  private AudioSource collectedSoundLoop;

  private Color startLaserColor;

  private float weaponCollectedTime;

  /// <summary>
  /// Starts high so beats are accepted before ResetGlobalBeat is first called; OnBeatListener drops
  /// beats while this is under 0.25 s.
  /// </summary>
  private float timeSinceGlobalBeatReset = 100f;

  /// <summary>
  /// Beam radius taken from the laser's starting x scale; it is the cast radius and the base of the
  /// width animation.
  /// </summary>
  private float laserBeamStartWidth;

  /// <summary>
  /// Seconds left of the pick-up flash; while above zero Update fades the weapon from white to
  /// black and skips the beam update.
  /// </summary>
  private float collectBlink;

  private MyCharacterController player;

  private Renderer gfxLaserRenderer;

  private Transform myTransform;

  private RaycastHit2D[] hits2D;

  private RaycastHit[] hits;

  private int bossLayer;

  private int playerMask;

  private Vector3 startArenaEnterPos;

  private bool playPickUpSound;

  /// <summary>
  /// Toggles on every accepted beat: false means the next beat is an aim beat, true means it is a
  /// fire beat.
  /// </summary>
  private bool aimBeatOn;

  private bool weaponFinished;

  /// <summary>
  /// Set to 1 by a shot and lowered by one per second in Update; drives beam alpha and width, and
  /// while it is 0.5 or more the weapon is held at the firing point.
  /// </summary>
  private float laserFraction;

  private bool arenaEnterPosMoved;

  private float arenaEnterPosMovedTimer;

  /// <summary>
  /// Direction of the last shot, 1 up or -1 down, so Update puts the end sphere at the right end of
  /// the beam.
  /// </summary>
  private float shootCeilingSign = 1f;

  private bool ceilingGravity;

  /// <summary>
  /// 0 upright, 1 turned over for ceiling gravity; it moves 2 per second, so a full flip takes half
  /// a second.
  /// </summary>
  private float ceilingRotFrac;

  private float facingFraction;

  private float followStartUp;

  private bool skipNextShoot;

  private bool enterScene;

  private float enterTimer;

  public event WeaponEvent hitEvent;
  public event WeaponEvent missEvent;

  public event WeaponEventBool preShotEvent;

  public delegate void WeaponEvent();

  public delegate void WeaponEventBool(bool charging);

  private void Start()
  {
    player = Globals.player.GetComponent<MyCharacterController>();
    player.Respawned += OnRespawned;
    bossLayer = LayerMask.NameToLayer("Boss");
    int layer = LayerMask.NameToLayer("Player");
    playerMask = 1 << layer;
    // Fixed buffers of 30 keep the casts from allocating; hits past the 30th are not reported.
    hits2D = new RaycastHit2D[30];
    hits = new RaycastHit[30];
    myTransform = base.transform;
    gfxLaserRenderer = gfxLaser.GetComponent<Renderer>();
    startPos = base.transform.position;
    // Priority beats only play the pending pick-up sound; the aim-and-fire cycle runs off this
    // object's own BeatListener.
    Globals.beatMaster.onBeatPriority += OnBeat;
    GetComponent<BeatListener>().onBeat += OnBeatListener;
    if (idleTarget == null)
    {
      idleTarget = gameObject;
    }
    animationNode[animationNode.clip.name].speed = 2f;
    animationNode.Rewind();
    startLaserColor = gfxLaser.GetComponent<Renderer>().material.color;
    startPos = base.transform.position;
    laserBeamStartWidth = gfxLaser.transform.localScale.x;
    if (collectedLoopSound)
    {
      collectedSoundLoop = collectedLoopSound.GetComponent<AudioSource>();
    }
    weaponRenderer = animationNode.GetComponentInChildren<Renderer>();
    // Kept so the shift applied to arenaEnterPos on respawn can be undone.
    startArenaEnterPos = arenaEnterPos.position;
  }

  private void PlaySound(AudioSource source)
  {
    // Plays only with the player within 30 units, so distant weapons stay silent.
    float magnitude = (Globals.player.transform.position - base.transform.position).magnitude;
    if (magnitude < 30f)
    {
      source.Play();
    }
  }

  public void WeaponFinished()
  {
    weaponFinished = true;
    weaponRenderer.enabled = false;
  }

  public bool IsWeaponCollectedImmediate()
  {
    return weaponCollected;
  }

  /// <summary>
  /// Needs more than a second of following after pick-up (weaponCollectedTime grows only while
  /// following), or the trailer flag; this gates aiming, while pick-up itself only sets
  /// weaponCollected.
  /// </summary>
  private bool IsWeaponCollected()
  {
    return (weaponCollected && weaponCollectedTime > 1f) || (weaponCollected && trailerWeaponCollected);
  }

  /// <summary>
  /// Drops beats for the next 0.25 s, makes the next accepted beat an aim beat, and holds the
  /// charge animation at its first frame.
  /// </summary>
  public void ResetGlobalBeat()
  {
    timeSinceGlobalBeatReset = 0f;
    aimBeatOn = false;
    aimActive = false;
    animationNode[animationNode.clip.name].time = 0f;
    animationNode[animationNode.clip.name].speed = 0f;
  }

  private void OnBeatListener()
  {
    // Beats are dropped after WeaponFinished, for an inactive trailer weapon, or within 0.25 s of
    // ResetGlobalBeat; a dropped beat does not toggle aimBeatOn.
    if (weaponFinished || (trailerWeaponCollected && !gameObject.active) || timeSinceGlobalBeatReset < 0.25f)
    { }
    else
    {
      if (!aimBeatOn)
      {
        aimBeatOn = true;
        // SkipNextShoot uses up this aim beat, so the following fire beat finds aimActive false
        // and nothing fires.
        if (skipNextShoot)
        {
          skipNextShoot = false;
        }
        else if (IsWeaponCollected() && base.transform.position.x > arenaEnterPos.position.x)
        {
          aimActive = true;
          animationNode[animationNode.clip.name].speed = 2f;
          animationNode.Play();
          chargeSound.Play();
          if (preShotEvent != null)
          {
            preShotEvent(true);
          }
        }
        else if (IsWeaponCollected() && preShotEvent != null)
        {
          preShotEvent(false);
        }
      }
      else
      {
        aimBeatOn = false;
        // Fires only if this cycle's aim beat started a charge; the sound plays even for a dead
        // player, but the cast needs a collected weapon and a living player.
        if (IsWeaponCollected() && aimActive)
        {
          aimActive = false;
          // Reset before playing because a boss hit in Shoot lowers it to 0.89.
          shootAudioToPitch.pitch = 1f;
          shootSoundLayer.Stop();
          shootSoundLayer.Play();
          chargeSound.Stop();
          if (weaponCollected && !player.IsDead())
          {
            if (!shootIn2D)
            {
              Shoot();
            }
            else
            {
              Shoot2D();
            }
          }
        }
      }
    }
  }

  private void Shoot()
  {
    // Casts down instead of up once the weapon is more than halfway through its ceiling flip.
    float shootSign = 1f;
    if (ceilingRotFrac > 0.5f)
    {
      shootSign = -1f;
    }
    shootCeilingSign = shootSign;
    // Sphere cast of beam radius over 20 units against every layer except the player's.
    int hitCount = Physics.SphereCastNonAlloc(base.transform.position, laserBeamStartWidth, Vector3.up * shootSign, hits, 20f, ~playerMask);
    RaycastHit closestHit = MathUtil.GetClosestHitNONAlloc(hits, hitCount);
    shootPos = base.transform.position;
    if (closestHit.collider == null)
    {
      // With no hit the beam is drawn 100 units long.
      closestHit.distance = 100f;
    }
    Vector3 localScale = gfxLaser.transform.localScale;
    // Example: radius 0.5 and a hit at 4 give y scale 4 - 0.2 + 0.5 = 4.3, centred 4 * 0.5 + 0.1 +
    // 0.25 = 2.35 from the weapon along the shot.
    localScale.y = closestHit.distance - 0.2f + laserBeamStartWidth;
    gfxLaser.transform.localScale = localScale;
    Vector3 position = base.transform.position + shootSign * Vector3.up * closestHit.distance * 0.5f + shootSign * Vector3.up * (0.1f + laserBeamStartWidth * 0.5f);
    position.z = gfxLaser.transform.position.z;
    gfxLaser.transform.position = position;
    laserFraction = 1f;
    // Only a boss-layer hit counts as a hit; any other hit, or none, raises missEvent.
    if (closestHit.collider != null && closestHit.collider.gameObject.layer == bossLayer)
    {
      shootAudioToPitch.pitch = 0.89f;
      if (hitEvent != null)
      {
        hitEvent();
      }
      if (trailerAudioToStopOnHit)
      {
        trailerAudioToStopOnHit.Stop();
      }
    }
    else if (missEvent != null)
    {
      missEvent();
    }
    // Every component on the hit object or its children that implements IWeaponLaserReceiver is
    // told, boss or not.
    if (closestHit.collider != null)
    {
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

  /// <summary>
  /// Same steps as Shoot, selected by shootIn2D, but with a 2D circle cast in the x/y plane; beam
  /// placement, events and receivers are handled identically.
  /// </summary>
  private void Shoot2D()
  {
    float shootSign = 1f;
    if (ceilingRotFrac > 0.5f)
    {
      shootSign = -1f;
    }
    shootCeilingSign = shootSign;
    int hitCount = Physics2D.CircleCastNonAlloc(new Vector2(base.transform.position.x, base.transform.position.y), laserBeamStartWidth, Vector2.up * shootSign, hits2D, 20f, ~playerMask);
    RaycastHit2D closestHit = MathUtil.GetClosestHit2DNONAlloc(hits2D, hitCount);
    shootPos = base.transform.position;
    if (closestHit.collider == null)
    {
      closestHit.distance = 100f;
    }
    Vector3 localScale = gfxLaser.transform.localScale;
    localScale.y = closestHit.distance - 0.2f + laserBeamStartWidth;
    gfxLaser.transform.localScale = localScale;
    Vector3 position = base.transform.position + shootSign * Vector3.up * closestHit.distance * 0.5f + shootSign * Vector3.up * (0.1f + laserBeamStartWidth * 0.5f);
    position.z = gfxLaser.transform.position.z;
    gfxLaser.transform.position = position;
    laserFraction = 1f;
    if (closestHit.collider != null && closestHit.collider.gameObject.layer == bossLayer)
    {
      shootAudioToPitch.pitch = 0.89f;
      if (hitEvent != null)
      {
        hitEvent();
      }
      if (trailerAudioToStopOnHit)
      {
        trailerAudioToStopOnHit.Stop();
      }
    }
    else if (missEvent != null)
    {
      missEvent();
    }
    if (closestHit.collider != null)
    {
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
    // Plays the pick-up sound on the first priority beat after Collect, so it lands on the beat.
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
    // Only a collected weapon reacts; it stays collected and is placed one unit above the
    // respawned player with aim, follow ramp, beam and animation reset.
    if (weaponCollected)
    {
      if (useBoss4RespawnSystem)
      {
        // Pushes arenaEnterPos 100 units right for half a second, which blocks new charges in
        // OnBeatListener until Update restores it.
        arenaEnterPos.position = startArenaEnterPos + Vector3.right * 100f;
        arenaEnterPosMovedTimer = 0f;
        arenaEnterPosMoved = true;
      }
      myTransform.position = player.transform.position + Vector3.up * 1f;
      laserFraction = 0f;
      facingFraction = 0f;
      followStartUp = 0f;
      aimActive = false;
      aimFraction = 0f;
      animationNode.Rewind();
      animationNode[animationNode.clip.name].speed = 0f;
    }
  }

  public void EnableCeilingGravity()
  {
    ceilingGravity = true;
  }

  public void DisableCeilingGravity()
  {
    ceilingGravity = false;
  }

  private void UpdateCollect()
  {
    if (!player.IsDead())
    {
      Vector3 offsetFromPlayer = myTransform.position - player.transform.position;
      // Pick-up needs the weapon within 0.7 units of the player's position on both x and y; no
      // trigger is involved.
      if (Mathf.Abs(offsetFromPlayer.x) < 0.7f && Mathf.Abs(offsetFromPlayer.y) < 0.7f)
      {
        Collect();
      }
    }
  }

  private void Update()
  {
    // Lets the 0.25 s beat block from ResetGlobalBeat run out.
    timeSinceGlobalBeatReset += Time.deltaTime;
    if (arenaEnterPosMoved)
    {
      arenaEnterPosMovedTimer += Time.deltaTime;
      if (arenaEnterPosMovedTimer > 0.5f)
      {
        arenaEnterPos.position = startArenaEnterPos;
        arenaEnterPosMoved = false;
      }
    }
    UpdateCollect();
    UpdateFixedUpdate();
    if (ceilingGravity)
    {
      ceilingRotFrac = Mathf.MoveTowards(ceilingRotFrac, 1f, Time.deltaTime * 2f);
    }
    else
    {
      ceilingRotFrac = Mathf.MoveTowards(ceilingRotFrac, 0f, Time.deltaTime * 2f);
    }
    // Turns the weapon's parent about x by up to 180 degrees so it hangs under the ceiling.
    animationNode.transform.parent.localRotation = Quaternion.Euler(ceilingRotFrac * 180f, 0f, 0f);
    if (collectBlink > 0f)
    {
      collectBlink = Mathf.Max(0f, collectBlink - Time.deltaTime);
      weaponRenderer.material.color = Color.Lerp(Color.black, Color.white, collectBlink);
      // Returning here means laserFraction does not fall during the flash.
      return;
    }
    weaponRenderer.material.color = Color.Lerp(Color.black, Color.white, aimFraction);
    laserFraction -= Time.deltaTime;
    Color laserColor = startLaserColor;
    laserColor.a = Mathf.Max(0f, laserFraction);
    gfxLaserRenderer.material.color = laserColor;
    Vector3 laserScale = gfxLaser.transform.localScale;
    // The curve is read at the time since the shot: 1 - laserFraction runs from 0 at firing to 1 a
    // second later, when alpha also reaches zero.
    laserScale.x = laserBeamStartWidth * laserWidthAnimation.Evaluate(1f - laserFraction);
    gfxLaser.transform.localScale = laserScale;
    Vector3 spherePosition = gfxLaser.transform.position;
    // Puts the sphere at the beam's far end, half the beam length from its centre in the shot
    // direction.
    spherePosition.y += gfxLaser.transform.localScale.y * 0.5f * shootCeilingSign;
    laserGfxSphere.transform.position = spherePosition;
    Vector3 sphereScale = laserGfxSphere.localScale;
    sphereScale.x = laserScale.x;
    laserGfxSphere.localScale = sphereScale;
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

  private void UpdateFollowState()
  {
    weaponCollectedTime += Time.deltaTime;
    // Gap between player facing and facingFraction, used as a rate: turning from -1 to 1 starts at
    // 2 * 2 = 4 per second and slows near the end.
    float facingPace = Mathf.Abs(player.GetFacing() - facingFraction);
    if (weaponCollected)
    {
      // Ramps 0 to 1 over a second after pick-up or respawn, so the weapon eases into following.
      followStartUp = Mathf.Min(1f, followStartUp + Time.deltaTime);
    }
    Vector3 currentTarget;
    // 1 upright, -1 turned over, so offsets above the player become offsets below.
    float ceilingSign = Mathf.Lerp(1f, -1f, ceilingRotFrac);
    if (weaponCollected)
    {
      // Rest spot beside the player on the facing side and above, bobbing 0.2 units at 5 radians
      // per second, with z set to 0.
      currentTarget = new Vector3(player.transform.position.x + facingFraction * floatOffset.x, player.transform.position.y + floatOffset.y * ceilingSign + Mathf.Sin(Time.time * 5f) * 0.2f, 0f);
      if (player.GetFacing() > 0f)
      {
        facingFraction = Mathf.Min(1f, facingFraction + Time.deltaTime * 2f * facingPace);
      }
      else
      {
        facingFraction = Mathf.Max(-1f, facingFraction - Time.deltaTime * 2f * facingPace);
      }
    }
    else
    {
      currentTarget = startPos;
    }
    if (aimActive)
    {
      // The aim blend takes half a second each way.
      aimFraction = Mathf.Min(1f, aimFraction + 2f * Time.deltaTime);
    }
    else
    {
      aimFraction = Mathf.Max(0f, aimFraction - 2f * Time.deltaTime);
    }
    Vector3 positionNow = myTransform.position;
    // While aiming the weapon moves to 1.33 units above the player, or below when turned over, so
    // the vertical shot passes through the player's line.
    Vector3 end = player.transform.position + Vector3.up * 1.33f * ceilingSign;
    currentTarget = Vector3.Lerp(currentTarget, end, aimFraction);
    // For half a second after a shot the weapon is pulled toward the firing point; after that it
    // follows its target, up to six times faster when fully aiming.
    if (laserFraction < 0.5f)
    {
      if (weaponCollected)
      {
        positionNow = Vector3.Lerp(positionNow, currentTarget, Time.deltaTime * 7.5f * followStartUp * Mathf.Lerp(1f, 6f, aimFraction));
      }
      else
      {
        positionNow = Vector3.Lerp(positionNow, currentTarget, Time.deltaTime * 7.5f);
      }
    }
    else
    {
      positionNow = Vector3.Lerp(positionNow, shootPos, Time.deltaTime * 10.5f);
    }
    myTransform.position = positionNow;
  }

  private void UpdateEnterSceneState()
  {
    // Before the flight, waits for the player within startMoveDist horizontally and 50 units
    // vertically; once set, enterScene stays set.
    if (!enterScene)
    {
      float distanceX = Mathf.Abs(player.transform.position.x - myTransform.position.x);
      float distanceY = Mathf.Abs(player.transform.position.y - myTransform.position.y);
      if (distanceX < startMoveDist && distanceY < 50f)
      {
        enterScene = true;
      }
      return;
    }
    // Speed is the curve at the share of height covered between startPos and enterSceneTarget,
    // clamped 0 to 1, times 18; halfway up with a curve value of 0.5 gives 9 units per second.
    float t = Mathf.InverseLerp(startPos.y, enterSceneTarget.position.y, myTransform.position.y);
    float speed = enterSceneSpeedCurve.Evaluate(t) * 18f;
    myTransform.position = Vector3.MoveTowards(myTransform.position, enterSceneTarget.position, speed * Time.deltaTime);
  }

  private void UpdateFixedUpdate()
  {
    if (!weaponCollected)
    {
      UpdateEnterSceneState();
    }
    else
    {
      UpdateFollowState();
    }
  }

  public bool GetPublicPlayerCollectedWeapon()
  {
    return weaponCollected;
  }

  private void Collect()
  {
    // Repeat calls are ignored; the sound waits for the next priority beat, and the trailer weapon
    // skips the flash.
    if (!weaponCollected)
    {
      weaponCollected = true;
      playPickUpSound = true;
      if (!trailerWeaponCollected)
      {
        collectBlink = 1f;
      }
    }
  }
}
