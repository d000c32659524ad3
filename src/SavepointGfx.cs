/*
 * Animates a savepoint's marker. Each frame it checks whether its savepoint is the current
 * checkpoint and eases activeTimer toward 1 or 0 over 0.2 s; that value stretches the marker and
 * lifts it from its start position. In the mirrored camera view the marker hides itself.
 */
using UnityEngine;

public class SavepointGfx : MonoBehaviour
{
    public Savepoint savepoint;
    public AnimationCurve scaleCurve;

    private float timer;
	private Vector3 startPos;
	private Vector3 startScale;
	private bool isActive;
	private float activeTimer;

	// Use this for initialization
	void Start ()
    {
        startPos = transform.position;
        startScale= transform.localScale;
        if (Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored())
        {
            this.gameObject.SetActive(false);
        }
    }

    void OnEnable()
    {
        if (Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored())
        {
            this.gameObject.SetActive(false);
        }
    }

    void UpdateState()
    {
        if (Globals.levelsManager.GetCurrentCheckPoint() == savepoint.GetGlobalSavepointID())
        {
            isActive = true;
        }
        else
        {
            isActive = false;
        }
    }
	
	// Update is called once per frame
    void Update()
    {
        UpdateState();
		timer += Time.deltaTime * 1.25f;

		if(isActive) 
        {
			// At 5 per second, activeTimer goes from 0 to 1, or back, in 0.2 s and is clamped at
			// both ends.
			activeTimer = Mathf.Min(1f, activeTimer + Time.deltaTime * 5f);
		}
        else
        {
			activeTimer = Mathf.Max(0f, activeTimer - Time.deltaTime * 5f);
		}
		
		Vector3 newScale = startScale;
		newScale.y += activeTimer * 4f;
		// At activeTimer 0 the factor is scaleCurve(timer). At 1 it is 0.85 plus 0.15 times
		// scaleCurve(1.5 × timer), so the pulse shrinks to 15% and runs faster. The base y has
		// also grown by 4 at that point.
		newScale.y *= Mathf.Lerp(scaleCurve.Evaluate(timer), Mathf.Lerp(scaleCurve.Evaluate(timer * 1.5f), 1f, 0.85f), activeTimer);
		transform.localScale = newScale;

        float verticalFactor = 1f;
        if (savepoint.upsideDown)
        {
            // Fully active, the marker moves 9 units up, or 9 × -0.4 = 3.6 units down when
            // upsideDown.
            verticalFactor = -0.4f;
        }

        Vector3 newPos = startPos;
		newPos += Vector3.up * activeTimer * 9f * verticalFactor;
		transform.position = newPos;
	}
}
