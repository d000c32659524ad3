using UnityEngine;

/// <summary>
/// Pooled bullet of the gravity boss. It is thrown sideways out of the boss, arcs towards the floor or
/// the ceiling, whichever its gravity sign points at, and then slides along that surface; it kills
/// the player on contact. It leaves at the arena's side walls (after one rebound when it has to cover
/// the other side too) or is frozen, harmless, and removed after frozenTime.
/// </summary>
public class GravityBossBullet : MonoBehaviour {
	public float speed = 7f;
	const float gravity = 30f;
	const float launchSpeed = 6f;
	// As long as the boss pauses after a milestone hit (GravityBoss.LaserHit).
	const float frozenTime = 0.8f;

	private GravityBossBulletCollection collection;
	private MyCharacterController player;
	private Vector3 velocity;
	private float gravSign;
	private float bulletRadius;
	private int reboundsLeft;
	private bool isActive;
	private bool frozen;
	private float frozenTimer;

	void Awake () {
		collection = GetComponentInParent<GravityBossBulletCollection>();
		// Treats the bullet as a circle whose diameter is its x scale.
		bulletRadius = transform.localScale.x * 0.5f;
	}

	/// <summary>
	/// startGrav is +1 with floor gravity and -1 with ceiling gravity; gravSignFlipper -1 sends the
	/// bullet to the other surface. lineSign is the horizontal direction. While the player may be on
	/// the opposite side, and for a lone shot, the bullet rebounds once off the side wall so that it
	/// sweeps both halves of the arena.
	/// </summary>
	public void InitializeBullet(float startGrav, float lineSign, float speedScale, float gravSignFlipper, bool charactersOppositeSide, bool singleShot) {
		gravSign = Mathf.Sign(startGrav * gravSignFlipper);
		velocity = new Vector3(lineSign * speed * speedScale, -gravSign * launchSpeed, 0f);
		reboundsLeft = (charactersOppositeSide || singleShot) ? 1 : 0;
		frozen = false;
		isActive = true;
		gameObject.SetActive(true);
	}

	public bool IsBulletActive() {
		return isActive;
	}

	public void Freeze() {
		frozen = true;
		frozenTimer = 0f;
	}

	public void RemoveBullet() {
		isActive = false;
		frozen = false;
		gameObject.SetActive(false);
	}

	void Update () {
		if (!isActive) {
			return;
		}
		if (frozen) {
			frozenTimer += Time.deltaTime;
			if (frozenTimer > frozenTime) {
				RemoveBullet();
			}
			return;
		}

		// The step is capped at 0.06 s so a long frame cannot jump far.
		float time = Mathf.Min(0.06f, Time.deltaTime);
		velocity.y -= gravSign * gravity * time;
		Vector3 pos = transform.position + velocity * time;
		pos.z = 0f;

		// Once on the surface its gravity points at, it slides along it.
		if (gravSign > 0f && pos.y - bulletRadius < collection.floor.position.y) {
			pos.y = collection.floor.position.y + bulletRadius;
			velocity.y = 0f;
		} else if (gravSign < 0f && pos.y + bulletRadius > collection.ceiling.position.y) {
			pos.y = collection.ceiling.position.y - bulletRadius;
			velocity.y = 0f;
		}
		transform.position = pos;

		bool hitsLeft = velocity.x < 0f && pos.x - bulletRadius < collection.arenaLeft.position.x;
		bool hitsRight = velocity.x > 0f && pos.x + bulletRadius > collection.arenaRight.position.x;
		if (hitsLeft || hitsRight) {
			if (reboundsLeft > 0) {
				reboundsLeft--;
				velocity.x = -velocity.x;
			} else {
				RemoveBullet();
				return;
			}
		}
		UpdateKill();
	}

	private void UpdateKill() {
		if (player == null) {
			player = Globals.player.GetComponent<MyCharacterController>();
		}
		if (player.IsDead()) {
			return;
		}
		Vector3 distToPlayer = transform.position - player.transform.position;
		// Square hitbox: the player is hit when both |dx| and |dy| are under 0.6.
		if (Mathf.Abs(distToPlayer.x) < 0.6f && Mathf.Abs(distToPlayer.y) < 0.6f) {
			player.Kill();
		}
	}
}
