/*
 * Base class for boss cubes that react to a weapon laser. Start gives each cube its own copy of
 * killerMaterial, registers that copy with the killer colour system, and puts it on every renderer
 * under gfxParent. The cube is started right away when startActive is set. The first laser hit
 * marks it damaged, raises hit and plays the sound; later hits do nothing until Reset. While
 * damaged, FixedUpdate fades the material from black to white and then deactivates the object.
 */
using UnityEngine;

public abstract class BossCube : MonoBehaviour, IWeaponLaserReceiver  {
	public GameObject gfxParent;
	public bool startActive;
	public AudioSource cubeHitSound;
	
	public delegate void BossEvent (BossCube cube);
	public event BossEvent hit;
	public event BossEvent started;
	public event BossEvent bossFightEndedEvent;
	
	Color startColor;
	
	bool isDamaged;
	
	public Material killerMaterial;
	protected Material uniqueMaterial;
	
	protected bool isStarted;
	
	public bool enableOnWaveStart = true;
	
	// Use this for initialization
	protected virtual void Start () {
		Globals.player.GetComponent<MyCharacterController>().Respawned += OnRespawned;
		// Each cube owns its material copy, so colour changes through GetUniqueMaterial affect
		// only this cube's renderers.
		uniqueMaterial = new Material(killerMaterial);
		Globals.killerColorChangeSystem.AddUniqueMaterial(uniqueMaterial);
		foreach (Renderer r in gfxParent.GetComponentsInChildren<Renderer>()) {
			r.sharedMaterial = uniqueMaterial;
		}
		if (startActive) {
			StartCube();
		}
	}
	
	public Material GetUniqueMaterial () {
		return uniqueMaterial;
	}
	
	protected void SendHitEvent () {
		if (hit != null) {
			hit(this);
		}
	}
	
	void OnRespawned () {
	}
	
	public virtual void Reset () {
		isDamaged = false;
		fadeOut = false;
		uniqueMaterial.color = Color.white;
		damageTimer = 0;
		// isStarted goes back to startActive, so a cube that only starts on a wave counts as not
		// started again.
		isStarted = startActive;
	}
	
	public bool IsDamaged () {
		return isDamaged;
	}
	
	public virtual void LaserHit (Weapon laser) {
		if (!isDamaged) {
			uniqueMaterial.color = Color.white;
			isDamaged = true;
			if (hit != null) {
				hit(this);	
			}
			cubeHitSound.Play();
		}
	}
	
	public virtual void BossFightEnded () {
		if (bossFightEndedEvent != null) {
			bossFightEndedEvent(this);
		}
		// Ending the fight sets isDamaged, which starts the same fade and deactivation as a hit,
		// but without raising hit.
		isDamaged = true;
	}
	
	public void WaveStarted () {
		if (enableOnWaveStart) {
			StartCube();
		}
	}
	
	public bool IsStarted () {
		return isStarted;
	}
	
	public virtual void StartCube () {
		isStarted = true;
		gameObject.SetActive(true);
		if (started != null) {
			started(this);
		}
	}
	
	protected float damageTimer;
	void UpdateDamaged () {
		// Inside FixedUpdate, Time.deltaTime returns the fixed step, so the timer reaches its cap
		// of 1 after about one second.
		damageTimer = Mathf.Min(1,damageTimer + Time.deltaTime*1);
		
		// Color.Lerp clamps, so the colour reaches full white at 0.5 s and stays white until
		// deactivation at 1 s.
		uniqueMaterial.color = Color.Lerp(Color.black, Color.white, damageTimer*2);
		
		if (damageTimer >= 1) {
			gameObject.SetActive(false);
		}
	}
	
	bool fadeOut;
	public bool IsFadingOut () {
		return fadeOut;
	}
	
	public virtual void StartFadeOut () {
		fadeOut = true;
	}
	
	protected void FixedUpdate () {
		if (isDamaged) {
			UpdateDamaged();
		}
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
