/*
 * Spawns a world-type reflection bullet from a prefab and acts as its owner. When the bullet is
 * collected, the emitter removes it.
 */
using UnityEngine;

public class BallEmitter : MonoBehaviour, IBulletOwner 
{
	public GameObject specificSpawnPoint;

	void Start () 
	{
	
	}
	
	void Update () 
	{
	
	}

	public void CollectBullet (PlayerReflectionBullet bullet)
	{
		bullet.RemoveBullet(false);
	}

	public GameObject GetGameObject ()
	{
		return gameObject;
	}

	public void EmitBall ()
	{
		// The prefab is loaded by resource path and instantiated anew on every emit.
		GameObject ballObj = Instantiate(Resources.Load("Prefabs/PlayerReflectionBullet")) as GameObject;
		PlayerReflectionBullet ball = ballObj.GetComponent<PlayerReflectionBullet>();
		Vector3 spawnPoint = transform.position;
		Vector3 spawnDir = transform.right;
		
		// Without a specificSpawnPoint, the emitter's own position and right axis are used.
		if (specificSpawnPoint)
		{
			spawnPoint = specificSpawnPoint.transform.position;
			spawnDir = specificSpawnPoint.transform.right;
		}
		
		ball.SpawnBullet(spawnPoint, spawnDir, PlayerReflectionBullet.BallType.World, this);
		ball.SyncToGrid();
	}
}
