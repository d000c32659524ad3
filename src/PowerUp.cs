/*
 * A floating pickup that sways around its starting local position. It is collected when a collider
 * whose attached rigidbody carries a MyCharacterController enters its trigger. Collecting hides
 * its renderer and light, plays a sound spawned from a prefab in Start, and starts a five-second
 * countdown, after which FixedUpdate destroys the object.
 */
using UnityEngine;

public class PowerUp : MonoBehaviour
{
	public enum PowerType
	{
		GreenBall,
		BlueBall,
		PauseBalls,
		SlowMo
	}

	public PowerType powerType;
    public string collectText = "You found the X - Press Z to use it";
    bool pauseAndShowText;

	Vector3 startPos;
	float timer;
	AudioSource powerUpSound;

    // Use this for initialization
    void Start()
    {
		startPos = transform.localPosition;

		// The sound object is parented to the pickup, so destroying the pickup removes it too.
		GameObject soundObject = (GameObject)(Instantiate(Resources.Load("Prefabs/Sounds/Player/PowerUp")));
		soundObject.transform.parent = transform;
		powerUpSound = soundObject.GetComponent<AudioSource>();
		powerUpSound.transform.position = transform.position;
    }
    
    // Update is called once per frame
    void Update()
    {
    }

	void FixedUpdate()
	{
        Vector3 pos = startPos;
        // Two sine waves at different rates give a sway of 1 unit vertically and 0.5 horizontally
        // that does not repeat in step.
        pos.y += 1.0f * Mathf.Sin(Time.time * 2.11f);
        pos.x += 0.5f * Mathf.Sin(Time.time * 2.75f + 1.0f);
        transform.localPosition = pos;
        
        if (pauseAndShowText == true)
        {
            timer -= Time.deltaTime;

			if(timer <= 0)
			{
				Destroy(gameObject);
			}
        }
    }

	void MakeInvisible()
	{
		GetComponent<Renderer>().enabled = false;
		GetComponent<Light>().enabled = false;
	}

    void CollectPowerUp()
    {
		// Collection happens once; triggers during the countdown do nothing.
		if(	pauseAndShowText == true)
		{
			return;
		}

        pauseAndShowText = true;

		MakeInvisible();
        powerUpSound.Play();

		MyCharacterController player = Globals.player.GetComponent<MyCharacterController>();

        // Counted down in FixedUpdate; the pickup stays hidden but alive for these five seconds.
        timer = 5.0f;
    }

	void OnTriggerEnter(Collider coll) 
	{
		if(coll.attachedRigidbody && coll.attachedRigidbody.GetComponent<MyCharacterController>())
		{
			CollectPowerUp();
		}
	}
}
