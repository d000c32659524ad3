/*
 * Tracks reflection bullets that hit this receiver, optionally only Green or Blue ones. Each ball
 * is dropped from the list once its BallReturned event fires.
 */
using UnityEngine;
using System.Collections.Generic;

public class BallHitReturn : MonoBehaviour, IBulletReceiver 
{
	public bool onlyPlayerBalls;
	
	private List<PlayerReflectionBullet> ballsHit = new List<PlayerReflectionBullet>();
	
	bool CorrectBallType (PlayerReflectionBullet ball)
	{
		if (onlyPlayerBalls)
		{
			if (ball.GetBallType() == PlayerReflectionBullet.BallType.Green)
				return true;
			else if (ball.GetBallType() == PlayerReflectionBullet.BallType.Blue)
				return true;
			else
				return false;
		} 
		else 
		{
			return true;
		}
	}
	
	public void BulletHit (RaycastHit hitInfo, Bullet bullet)
	{
		PlayerReflectionBullet ball = bullet as PlayerReflectionBullet;
		
		// The Contains check keeps a ball from being listed twice and from subscribing
		// BallReturned more than once while it is listed.
		if (ball && CorrectBallType(ball) && !ballsHit.Contains(ball))
		{
			ballsHit.Add (ball);
			ball.BallReturned += new PlayerReflectionBullet.BulletEvent(BallReturned);
		}
	}
	
	void BallReturned (PlayerReflectionBullet ball)
	{
		ballsHit.Remove(ball);
	}
	
	void Start () 
	{
	
	}
	
	void Update () 
	{
	
	}
}
