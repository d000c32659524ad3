/*
 * Carries an uncollected key along a ring of spheres that a SphereConveyor moves, and hides the
 * sphere the key sits on. Update watches the conveyor's fraction, and each time it drops the key
 * steps to the next sphere, wrapping to 0. Once the key is collected and then reported in use, the
 * logic stops and the two conveyor groups swap their active states. Beat listeners can jump the
 * key to fixed spheres, and respawn puts it back if no savepoint was reached and the key is not in
 * use.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConveyorKey : MonoBehaviour 
{
	public GateKey key;

	public List<Transform> sphereList;
	public int startIndex = 3;
	public SphereConveyor conveyor;
	public AudioSource testSound;
	public BeatListener fastTransBeat;
	public BeatListener fastTransBeat2;
	private Renderer[] sphereRenderers;
	public GameObject conveyorsToDeactive;
	public GameObject conveyorsToActive;
	private Vector3 keyTarget;

	private bool keyCollectedAndConveyorWrapped = false;

	private bool keyHasBeenCollected = false;
	private bool keyLogicFinished = false;

	

	private float prevFrac;

	private int index = 0;
	// Use this for initialization
	void Start () 
	{		
		MyCharacterController player = Globals.player.GetComponent<MyCharacterController>();
		player.Respawned += OnRespawned;
		player.Killed += OnKilled;
		key.keyCollectedEvent += OnKeyCollected;

		// Renderers are cached by the same index as sphereList, so hiding and showing a sphere
		// only needs the current index.
		sphereRenderers = new Renderer[sphereList.Count];

		for (int ii = 0; ii < sphereList.Count; ii++)
		{
			sphereRenderers[ii] = sphereList[ii].GetComponent<Renderer>();

		}
		if (fastTransBeat)
		{
			fastTransBeat.onBeat += OnFastTransStarted;
		}
		if (fastTransBeat2)
		{
			fastTransBeat2.onBeat += OnFastTransStarted2;
		}

		index = startIndex;
	}

	void OnFastTransStarted()
	{
		if (keyHasBeenCollected)
		{
			return;
		}
		// Jumps the key to sphere 3, showing the sphere it left and hiding the new one, and does
		// nothing once the key is collected; the list needs at least four spheres.
		if (index != 3)
		{
			
			sphereRenderers[index].enabled = true;
			index = 3;
			sphereRenderers[index].enabled = false;
		}
	}

	void OnFastTransStarted2()
	{
		// This is the same jump but to sphere 0, and it runs with no collected check.
		if (index != 0)
		{
			sphereRenderers[index].enabled = true;
			index = 0;
			sphereRenderers[index].enabled = false;
		}
	}

	void OnRespawned()
	{

		// The reset runs only when no savepoint has been activated and the key is not in use, and
		// it makes this object the key's idle target again.
		if (key.GetLatestSavepointActivated() == null && !key.IsKeyInUse())
		{
			key.idleTarget = gameObject;
			key.transform.position = keyTarget;
			transform.position = keyTarget;
			keyHasBeenCollected = false;
			keyCollectedAndConveyorWrapped = false;
			sphereRenderers[index].enabled = false;
		}
	}

	void OnBeat()
	{
		if (!keyHasBeenCollected)
		{
			if (index >= 0)
			{
				sphereList[index].gameObject.SetActive(true);
			}
			else
			{
				index = startIndex;
			}
		}

		index++;

		if (index >= sphereList.Count)
		{
			index = 0;
		}

		if (keyHasBeenCollected)
		{
			return;
		}


		keyTarget = sphereList[index].transform.position;

		sphereList[index].gameObject.SetActive(false);
		lastIndexDisabled = index;

		key.transform.position = keyTarget;
		transform.position = keyTarget;



		testSound.Play();
	}

	void OnKeyCollected()
	{
		keyHasBeenCollected = true;
	}

	void OnKilled()
	{
		if (!keyHasBeenCollected)
		{
			return;
		}

		if (key.GetLatestSavepointActivated() == null && !key.IsKeyInUse())
		{
		
		}
	}

	public int GetIndex()
	{
		return index;
	}

	private bool firstUpdate = true;
	void FixedUpdate()
	{
		if (firstUpdate)
		{	
			// This runs on the first physics step, so the group that gets enabled later starts out
			// hidden.
			conveyorsToActive.SetActive(false);
			firstUpdate = false;
		}
	}


	private int lastIndexDisabled = -1;
	void Update () 
	{
		if (keyLogicFinished)
		{
			return;
		}

		float frac = conveyor.GetFrac();

		// A drop in frac, for example from 0.97 to 0.02, marks one conveyor cycle and moves the
		// key one sphere on.
		if (frac < prevFrac)
		{
			sphereRenderers[index].enabled = true;

			index++;
			if (index >= sphereList.Count)
			{
				// After a wrap with the key collected, no sphere is hidden again, so the whole
				// ring shows.
				if (keyHasBeenCollected)
				{
					keyCollectedAndConveyorWrapped = true;
				}
				index = 0;
				


			}
			if (!keyCollectedAndConveyorWrapped)
			{
				sphereRenderers[index].enabled = false;
			}
		}

		keyTarget = sphereList[index].transform.position;
		
		prevFrac = frac;

		if (!keyHasBeenCollected)
		{
			transform.position = keyTarget;
			key.transform.position = keyTarget;
		}
		else
		{
			// This branch runs only after collection, and once the key reports use, Update returns
			// early from then on.
			if (key.IsKeyInUse())
			{
				keyLogicFinished = true;
				conveyorsToActive.SetActive(true);
				conveyorsToDeactive.SetActive(false);
			}
		}

	}
}
