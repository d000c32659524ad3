/*
 * On each physics step, maps the player's position across this object's box to a value from 0 to
 * 1, along x or, when x blending is off, along y.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlendBox : MonoBehaviour {

	public bool xAxisBlend = true;
	public bool yAxisBlend;

	public float leftOrBottomValue;
	public float rightOrTopValue = 1;

	public string fsmFloatVariableName = "blendValue";

	List<int> fsmVariableIndices = new List<int> ();

	// Use this for initialization
	void Start () {


	}

	// Update is called once per frame
	void Update () {

	}

	void FixedUpdate()
	{
		float value = 0;

		if (xAxisBlend) { 
			float playerXPos = Globals.player.transform.position.x;

			// The box is the transform centre plus or minus half the world scale. A scale of 4 at
			// x 10 spans 8 to 12, so a player at 9 gives 0.25, and InverseLerp clamps positions
			// outside the box to 0 or 1.
			float leftBoundary = transform.position.x - transform.lossyScale.x * 0.5f;
			float rightBoundary = transform.position.x + transform.lossyScale.x * 0.5f;

			value = Mathf.InverseLerp (leftBoundary, rightBoundary, playerXPos);
		} else if (yAxisBlend) {
			float playerYPos = Globals.player.transform.position.y;

			float bottomBoundary = transform.position.y - transform.lossyScale.y * 0.5f;
			float topBoundary = transform.position.y + transform.lossyScale.y * 0.5f;

			value = Mathf.InverseLerp (bottomBoundary, topBoundary, playerYPos);
		}
	}

}
