/*
 * Runs a vertical scrolling section. When the player enters the trigger, the float zone's speed
 * moves into the scrolling and the zone stops. Blocks under scrollingBlocksParent then slide down
 * and wrap to the top, while the player's vertical velocity is zeroed each physics step. Each
 * block gets its own material copy, grouped by its original material. After the linked sphere
 * expands, every copy mirrors its original's shader values each frame, the player speeds up, and
 * the camera's X axis stays locked until the player rises above tunnelTopPos. StopScrolling
 * restores the zone speed, camera offset and move speed.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlyScrolling : MonoBehaviour
{
	public ColorSphere colorSphere;
	public GameObject enabledWhenScrolling;
	public Transform scrollingBlocksParent;
	public FloatZone floatZone;

	public Transform tunnelTopPos;

	public delegate void FlyScrollingEvent();
	public event FlyScrollingEvent scrollStarted;

	List<Transform> scrollingBlocks = new List<Transform>();

	bool scrollingActive;
	float heightDiff;
	float scrollSpeed;
	/// <summary>
	/// These start at the extremes so the first block sets both bounds.
	/// </summary>
	float minY = float.MaxValue;
	float maxY = float.MinValue;
	float scrollSpeedScale = 1.0f;

	Dictionary<Material, List<Material>> connectedMaterials_old = new Dictionary<Material, List<Material>>();

	/// <summary>
	/// Parallel lists: connectedMaterials[i] holds the copies made from masterMaterials[i].
	/// </summary>
	List<Material> masterMaterials = new List<Material>();
	List<List<Material>> connectedMaterials = new List<List<Material>>();

	MyCharacterController player;
	VisualShapes playerVisualShapes;
	CameraScript cameraScript;

	bool cameraLocked;

	float flyRotationActiveTimer;

	float timeSinceRespawn = 100.0f;

	float zoneSpeed;

	float standardMoveSpeed;

	bool colorSphereExpanded;

	int swapColorIndex;

	// Use this for initialization
	void Start()
	{
		GetComponent<Renderer>().enabled = false;
		player = Globals.player.GetComponent<MyCharacterController>();
		playerVisualShapes = player.visualPlayer.GetComponent<VisualShapes>();
		cameraScript = Globals.Camera.GetComponent<CameraScript>();

		if(colorSphere)
		{
			colorSphere.colorSphereExpanding += OnColorSphereExpand;
		}

		// The original shared material is read before it is replaced, so blocks that share one
		// original are grouped under one master entry.
		for(int i = 0; i < scrollingBlocksParent.GetChildCount(); i++)
		{
			scrollingBlocks.Add(scrollingBlocksParent.GetChild(i));

			Material newMaterial = new Material(scrollingBlocks[i].GetComponent<Renderer>().sharedMaterial);

			int masterMaterialIndex = 0;
			if(masterMaterials.Contains(scrollingBlocks[i].GetComponent<Renderer>().sharedMaterial))
			{
				masterMaterialIndex = masterMaterials.IndexOf(scrollingBlocks[i].GetComponent<Renderer>().sharedMaterial);
				connectedMaterials[masterMaterialIndex].Add(newMaterial);
			}
			else
			{
				masterMaterials.Add(scrollingBlocks[i].GetComponent<Renderer>().sharedMaterial);
				masterMaterialIndex = masterMaterials.Count - 1;

				connectedMaterials.Add(new List<Material>());
				connectedMaterials[masterMaterialIndex].Add(newMaterial);
			}

			scrollingBlocks[i].GetComponent<Renderer>().sharedMaterial = newMaterial;

			if (scrollingBlocksParent.GetChild(i).localPosition.y > maxY)
			{
				maxY = scrollingBlocksParent.GetChild(i).localPosition.y;
			}
			if (scrollingBlocksParent.GetChild(i).localPosition.y < minY)
			{
				minY = scrollingBlocksParent.GetChild(i).localPosition.y;
			}
		}
		// The wrap distance is the blocks' local-Y span plus 2.5. Example: blocks from 0 to 10
		// give 12.5, so a block that drops to -0.1 jumps to 12.4.
		heightDiff = maxY - minY+2.5f;

		player.Killed += OnKilled;
		player.Respawned += OnRespawn;
	}

	void OnKilled()
	{
	}

	void OnRespawn()
	{
		// This happens only while scrolling; resetting the timer makes Update snap the jump
		// animation to its start for the next second.
		if(scrollingActive)
		{
			playerVisualShapes.SetVisualState(VisualPlayer.VisualState.jump);
			timeSinceRespawn = 0.0f;
		}
	}

	void OnColorSphereExpand()
	{
		// The original speed is stored so StopScrolling can restore it; example: 6 becomes 7.98.
		standardMoveSpeed = player.movementSpeed;
		player.movementSpeed = standardMoveSpeed * 1.33f;

		playerVisualShapes.SetFlyRotationActive(true);

		cameraScript.SetXAxisLock(true);
		cameraLocked = true;
		colorSphereExpanded = true;
	}

	// Update is called once per frame
	void Update()
	{
		if (scrollingActive)
		{
			for(int i = 0; i < scrollingBlocks.Count; i++)
			{
				Transform block = scrollingBlocks[i];

				// scrollSpeed is the float zone speed captured in StartScrolling, scaled by
				// SetScrollSpeedScale.
				block.localPosition += Vector3.down * scrollSpeed * Time.deltaTime * scrollSpeedScale;

				if(block.localPosition.y < minY)
				{
					block.localPosition += Vector3.up * heightDiff;
				}
			}
		}

		if(colorSphereExpanded)
		{
			for (int i = 0; i < masterMaterials.Count; i++)
			{
				Material masterMaterial = masterMaterials[i];

				for(int j = 0; j < connectedMaterials[i].Count; j++)
				{
					Material connectedMaterial = connectedMaterials[i][j];

					// Each copy takes its master's colors, center, radius and death values every
					// frame.
					connectedMaterial.SetColor("_Color", masterMaterial.GetColor("_Color"));
					connectedMaterial.SetColor("_Color2", masterMaterial.GetColor("_Color2"));

					connectedMaterial.SetVector("_Center", masterMaterial.GetVector("_Center"));
					connectedMaterial.SetFloat("_Radius", masterMaterial.GetFloat("_Radius"));
					connectedMaterial.SetFloat("_Death", masterMaterial.GetFloat("_Death"));

					connectedMaterial.SetVector("_Center", masterMaterial.GetVector("_Center"));
					connectedMaterial.SetFloat("_Radius", masterMaterial.GetFloat("_Radius"));
				}
			}

			if (scrollingActive)
			{
				timeSinceRespawn += Time.deltaTime;
				if (timeSinceRespawn < 1.0f)
				{
					playerVisualShapes.GetCurrentAnimation().TRAILER_JumpToStartOfAnim();
				}

				// Each frame, one block's own copy has its _Color3 toggled between black and
				// white, with a red channel above 0.9 counting as white. swapColorIndex cycles
				// through all the blocks.
				Renderer r = scrollingBlocks[swapColorIndex].GetComponent<Renderer>();
				Color swapColor = r.sharedMaterial.GetColor("_Color3");
				if (swapColor.r > 0.9f)
				{
					swapColor = Color.black;
				}
				else
				{
					swapColor = Color.white;
				}
				r.sharedMaterial.SetColor("_Color3", swapColor);

				swapColorIndex++;
				if(swapColorIndex == scrollingBlocks.Count)
				{
					swapColorIndex = 0;
				}
			}
		}
	}

	void FixedUpdate()
	{
		if (cameraLocked)
		{
			if(player.transform.position.y > tunnelTopPos.position.y)
			{
				cameraLocked = false;
				cameraScript.SetXAxisLock(false);
			}
		}

		// Outside the float zone, fly rotation stays on for just over 0.15 s of accumulated time,
		// then turns off.
		if (!floatZone.IsActive() && playerVisualShapes.GetFlyRotationActive())
		{
			flyRotationActiveTimer += Time.deltaTime;
			if(flyRotationActiveTimer > 0.15f)
			{
				playerVisualShapes.SetFlyRotationActive(false);
				flyRotationActiveTimer = 0;
			}
		}

		if (!scrollingActive)
		{
			return;
		}

		// Zeroing the vertical velocity holds the player's height while the blocks move instead.
		player.SetVelocity(new Vector2(player.GetVelocity().x, 0.0f));
	}

	public void SetScrollSpeedScale(float scale)
	{
		scrollSpeedScale = scale;
	}

	public void StartScrolling()
	{
		enabledWhenScrolling.SetActive(true);

		scrollingActive = true;
		// zoneSpeed keeps the original value so StopScrolling can hand it back to the zone.
		scrollSpeed = floatZone.floatSpeed;

		zoneSpeed = floatZone.floatSpeed;

		floatZone.floatSpeed = 0.0f;

		playerVisualShapes.SetScrollingSpeed(zoneSpeed);

		if(scrollStarted != null)
		{
			scrollStarted();
		}
	}

	public void StopScrolling()
	{
		// The guard makes repeated calls do nothing.
		if (!scrollingActive)
		{
			return;
		}
		enabledWhenScrolling.SetActive(false);

		scrollingActive = false;

		// From here, scrollSpeed holds the player's vertical velocity, which feeds the camera
		// offset below.
		scrollSpeed = player.GetVelocity().y;

		floatZone.floatSpeed = zoneSpeed;

		// Example: with the camera 2 units from the player, a scrollSpeed of 10 and a fixed step
		// of 0.02, the offset's Y grows by 2 + 0.2 - 1.25 = 0.95.
		float camPlayerDiff = Mathf.Abs(Globals.Camera.transform.position.y - Globals.player.transform.position.y);
		Vector3 currentOffset = cameraScript.GetCurrentOffset();
		currentOffset.y += camPlayerDiff + scrollSpeed * Time.fixedDeltaTime * 1.0f - 1.25f;
		cameraScript.SetCurrentOffset(currentOffset);

		// standardMoveSpeed is set only by OnColorSphereExpand, so the speed is put back only if
		// that ran.
		if (colorSphereExpanded)
			player.movementSpeed = standardMoveSpeed;

		playerVisualShapes.SetScrollingSpeed(0.0f);

		// The player leaves the section with the zone's speed as its vertical velocity.
		player.SetVelocity(new Vector2(player.GetVelocity().x, zoneSpeed));
	}

	void OnTriggerEnter(Collider coll)
	{
		if (coll.attachedRigidbody != null)
		{
			// Only the player's rigidbody starts scrolling, and only while scrolling is inactive.
			if (coll.attachedRigidbody.gameObject == Globals.player && !scrollingActive)
			{
				StartScrolling();
			}
		}
	}
}
