/*
 * Each beat from flipBeat toggles levelToFlip between upright and a 180-degree rotation about Y
 * and Z, then moves the player to a ground spawn point found through MyCharacterController. The
 * flipped flag alternates, so the rotations swap on consecutive beats.
 */
using UnityEngine;

public class UpDownFlip : MonoBehaviour
{
	public BeatListener flipBeat;
	public Transform levelToFlip;
	public Transform playerPosInsideLevel;
	private bool flipped;

	public UpDownFlip()
	{
	}

	private void Start()
	{
		flipBeat.onBeat += OnFlipBeat;
	}

	private void OnFlipBeat()
	{
		if( !flipped )
		{
			// The player's position is stored before the rotation and read back after it, so this
			// order matters whenever playerPosInsideLevel moves with levelToFlip.
			playerPosInsideLevel.position = Globals.player.transform.position;
			levelToFlip.localRotation = Quaternion.Euler( new Vector3( 0f, 180f, 180f ) );
			var realPos = Globals.player.GetComponent<MyCharacterController>().GetProperGroundSpawnPos( playerPosInsideLevel.position, true );
			Debug.Log( "test: " + realPos );
			Globals.player.transform.position = realPos;
			flipped = true;
		}
		else
		{
			playerPosInsideLevel.position = Globals.player.transform.position;
			levelToFlip.localRotation = Quaternion.Euler( new Vector3( 0f, 0f, 0f ) );
			var realPos = Globals.player.GetComponent<MyCharacterController>().GetProperGroundSpawnPos( playerPosInsideLevel.position, true );
			Debug.Log( "test: " + realPos );
			Globals.player.transform.position = realPos;
			flipped = false;
		}
	}

	private void Update()
	{
	}
}
