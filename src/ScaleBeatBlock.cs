/*
 * Each beat toggles the scale between startScale and startScale times ScaledSize, animated over
 * 1/ScaleSpeed seconds by a state delegate run from Update. During the animation killerBlock is
 * shown, its Killer is enabled and its layer is set to Killer. At rest these are undone, except at
 * small size when stayKillerInSmallSize is set. It raises scaleDownStart as shrinking begins and
 * scaleUpFinished once growing ends.
 */
using UnityEngine;

public class ScaleBeatBlock : MonoBehaviour {

	public GameObject killerBlock;

	public float ScaledSize=4.5f;
	public float ScaleSpeed=3.0f;
	public bool startSmall=true;
	public bool stayKillerInSmallSize;

	private Renderer myRenderer;
	private Killer myKiller;

	private int startLayer;
	private int killerLayer;

	public delegate void MyState();
	private MyState myState;

	private Vector3 startScale;
	private float timer;

	private bool isSmall=false;


	public delegate void ScaleBeatBlockEvent();
	public event ScaleBeatBlockEvent scaleDownStart;
	public event ScaleBeatBlockEvent scaleUpFinished;

	// Use this for initialization
	void Start () {
		GetComponent<BeatListener>().onBeat+=OnBeat;
		Globals.beatMaster.onBeatReset+=OnBeatReset;

		startScale = transform.localScale;

		myRenderer = killerBlock.GetComponent<Renderer>();
		myKiller = killerBlock.GetComponent<Killer>();

		startLayer = killerBlock.gameObject.layer;
		killerLayer = LayerMask.NameToLayer("Killer");

		if(startSmall)
			SetSmall();
		else
			SetBig();

	}
	void OnBeatReset()
	{
	}
	public bool GetIsSmall()
	{
		return isSmall;
	}

	void OnBeat()
	{
		// isSmall changes only when an animation finishes, so a beat during growth restarts growth
		// from the small scale.
		if(isSmall)
		{
			//Scale up
			StartScaleUp();
		}
		else
		{
			//Scale Down
			StartScaleDown();
		}
	}

	void SetSmall()
	{
		if(!stayKillerInSmallSize)
		{
			myRenderer.enabled = false;
			myKiller.SetKillerEnabled(false);
			killerBlock.layer = startLayer;
		}
		transform.localScale = startScale;
		isSmall=true;
		// With the state cleared, Update does nothing until the next beat.
		myState=null;
	}
	void StartScaleUp()
	{
		timer=0.0f;
		myState = ScaleUpState;
		myRenderer.enabled = true;
		myKiller.SetKillerEnabled(true);

		killerBlock.layer = killerLayer;
	}
	void ScaleUpState()
	{
		// With ScaleSpeed 3 the timer reaches 1 after about 0.33 seconds; Vector3.Lerp clamps its
		// factor, so a final-frame overshoot lands exactly on the end scale.
		timer+=Time.deltaTime*ScaleSpeed;


		transform.localScale = Vector3.Lerp(startScale,startScale*ScaledSize,timer);
		if(timer>=1.0f)
		{
			SetBig();
			if(scaleUpFinished!=null)
				scaleUpFinished();


		}
	}
	void SetBig()
	{
		myRenderer.enabled = false;
		myKiller.SetKillerEnabled(false);

		killerBlock.layer = startLayer;

		
		transform.localScale = startScale*ScaledSize;
		isSmall=false;
		myState=null;
	}

	void StartScaleDown()
	{
		if(scaleDownStart!=null)
			scaleDownStart();

		timer=0.0f;
		myState = ScaleDownState;
		myRenderer.enabled = true;
		myKiller.SetKillerEnabled(true);

		killerBlock.layer = killerLayer;
	}
	void ScaleDownState()
	{
		timer+=Time.deltaTime*ScaleSpeed;
		transform.localScale = Vector3.Lerp(startScale*ScaledSize,startScale,timer);
		if(timer>=1.0f)
		{
			SetSmall();

		}
	}


	// Update is called once per frame
	void Update () {
		if(myState!=null)
			myState();

	}

}
