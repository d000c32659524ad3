/*
 * Keeps the last historySize (50) samples of the player's shape, position, rotation, speed and
 * frame time in five parallel lists that act as one ring buffer. UpdateHistory inserts at the
 * front until the lists are full, then overwrites slots from the end backwards. Every getter maps
 * a logical index to a slot, where index 0 is the newest sample and larger indices are older.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerHistory : MonoBehaviour {
	
	public static int historySize = 50;
	List<Vector3> posHistory = new List<Vector3>();
	List<float> rotHistory = new List<float>();
	List<VisualShapes.PlayerShapes> shapeHistory = new List<VisualShapes.PlayerShapes>();
	List<float> speedHistory = new List<float>();
	List<float> deltaTimeHistory = new List<float>();
	/// <summary>
	/// Slot written next once the lists are full; while they fill it stays at historySize - 1,
	/// which makes the getters' mapping the identity.
	/// </summary>
	int cycleIndex = PlayerHistory.historySize - 1;

	// Use this for initialization
	void Start () {
	}


	public void UpdateHistory(VisualShapes.PlayerShapes shape, Vector3 pos, float rot, float speed, float deltaTime)
	{
		if (posHistory.Count < PlayerHistory.historySize)
		{
			shapeHistory.Insert(0, shape);
			posHistory.Insert(0, pos);
			rotHistory.Insert(0, rot);

			speedHistory.Insert(0, speed);
			deltaTimeHistory.Insert(0, deltaTime);
		}
		else
		{
			shapeHistory[cycleIndex] = shape;
			posHistory[cycleIndex] = pos;
			rotHistory[cycleIndex] = rot;

			speedHistory[cycleIndex] = speed;
			deltaTimeHistory[cycleIndex] = deltaTime;

			// Stepping downward keeps the newest sample at cycleIndex + 1, which the getters treat
			// as index 0.
			cycleIndex--;
			if (cycleIndex < 0)
			{
				cycleIndex = PlayerHistory.historySize - 1;
			}
		}
	}

	public int CurrentHistorySize()
	{
		return posHistory.Count;
	}

	public void AddToPos(int index, Vector3 addition)
	{
		// Example with 50 slots after one overwrite: cycleIndex is 48, so index 0 maps to slot 49
		// (the newest) and index 1 to 50 - 50 = 0. The index must be below CurrentHistorySize.
		int slot = index + (cycleIndex+1);
		if (slot > PlayerHistory.historySize - 1)
		{
			slot -= PlayerHistory.historySize;
		}
		posHistory[slot] += addition;
	}

	public Vector3 GetPos(int index)
	{
		int slot = index + (cycleIndex+1);
		if (slot > PlayerHistory.historySize - 1)
		{
			slot -= PlayerHistory.historySize;
		}
		return posHistory[slot];
	}

	public float GetRot(int index)
	{
		int slot = index + (cycleIndex+1);
		if (slot > PlayerHistory.historySize - 1)
		{
			slot -= PlayerHistory.historySize;
		}
		return rotHistory[slot];
	}

	public VisualShapes.PlayerShapes GetShape(int index)
	{
		int slot = index + (cycleIndex + 1);
		if (slot > PlayerHistory.historySize - 1)
		{
			slot -= PlayerHistory.historySize;
		}
		return shapeHistory[slot];
	}

	public float GetSpeed(int index)
	{
		int slot = index + (cycleIndex + 1);
		if (slot > PlayerHistory.historySize - 1)
		{
			slot -= PlayerHistory.historySize;
		}
		return speedHistory[slot];
	}

	public float GetDeltaTime(int index)
	{
		int slot = index + (cycleIndex + 1);
		if (slot > PlayerHistory.historySize - 1)
		{
			slot -= PlayerHistory.historySize;
		}
		return deltaTimeHistory[slot];
	}

	// Update is called once per frame
	void Update () {
	}
}
