/*
 * Starts an auto-scroll on the first beat: the camera switches to a target placed at the player,
 * and that target moves right while keeping the player's height. Its speed ramps up from zero over
 * 2 seconds. The two killers switch on and widen from zero to their starting x scale over half a
 * second. Later beats do nothing, because the flag is never cleared.
 */
using UnityEngine;

public class CameraScroll : MonoBehaviour {

    public GameObject cameraTarget;
    public float speed;

    public Killer killerLeft;
    public Killer killerRight;

    bool cameraScrollActive = false;

    Vector3 killerStartScale;

    float timer = 0f;



	void Start () {
        GetComponent<BeatListener>().onBeat += OnBeat;
        killerStartScale = killerLeft.transform.localScale;        
	}



    void OnBeat() {
        if (cameraScrollActive)
            return;

        cameraScrollActive = true;
        killerLeft.gameObject.SetActive(true);
        killerRight.gameObject.SetActive(true);

        cameraTarget.transform.position = Globals.player.transform.position;
        Globals.Camera.GetComponent<CameraScript>().targetObject = cameraTarget;
    }


	void Update () {
        if (!cameraScrollActive)
            return;

        timer += Time.deltaTime;

        float speedFrac = Mathf.InverseLerp(0f, 2f, timer);

        Vector3 pos = cameraTarget.transform.position;
        pos.x += speed * Time.deltaTime * speedFrac;
        pos.y = Globals.player.transform.position.y;

        float widenFrac = Mathf.InverseLerp(0f, 0.5f, timer);
        Vector3 scale = killerStartScale;
        scale.x *= widenFrac;

        killerLeft.transform.localScale = scale;
        killerRight.transform.localScale = scale;

        cameraTarget.transform.position = pos;

	}
}
