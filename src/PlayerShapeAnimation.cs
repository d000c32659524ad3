/*
 * Wraps one child Animation for a player shape and plays its clip forward or backward from an
 * offset. Init must run before any play, stop or seek call, since it caches the Animation and its
 * clip state and multiplies the clip speed by speed, negated when playReversed is set.
 * PlayAnimation activates the animation's object and seeks to startTime, measured back from the
 * clip end when reversed; Disable stops, rewinds and deactivates it.
 */
using UnityEngine;

public class PlayerShapeAnimation : MonoBehaviour
{
	public delegate void ShapeAnimationEvent();

	public VisualShapes.PlayerShapes shape;
	public bool playReversed = false;
	public float startTime = 0.4f;
	public float speed = 1.5f;
		
	Animation shapeAnimation;
	ShapeAnimationEvent animationFinished;
	Renderer[] myRenderers;
	AnimationState animationState;

	// Use this for initialization
	void Start ()
	{
		myRenderers = GetComponentsInChildren<Renderer>();
	}

	public Renderer[] GetRenderers()
	{
		return myRenderers;
	}

	public void Init()
	{
		shapeAnimation = gameObject.GetComponentInChildren<Animation>();
		animationState = shapeAnimation[shapeAnimation.clip.name];
		if(playReversed)
		{
			// Multiplies the current speed, so a second Init compounds it; e.g. speed 1.5 applied
			// twice gives 2.25.
			animationState.speed = animationState.speed * -speed; 
		}
		else
		{
			animationState.speed = animationState.speed * speed; 
		}
	}

	public void PlayAnimation()
	{
		shapeAnimation.gameObject.SetActive (true);
		shapeAnimation.Play(PlayMode.StopSameLayer);
		
		if(!playReversed)
		{
			animationState.time = startTime;
		} 
		else
		{
			// Reversed playback starts startTime before the end, e.g. a 2 s clip with startTime
			// 0.4 starts at 1.6 and runs toward 0.
			animationState.time = shapeAnimation.clip.length - startTime;
		}
	}

	public void Disable()
	{
		shapeAnimation.Stop ();
		shapeAnimation.Rewind ();
		shapeAnimation.gameObject.SetActive (false);
	}

	public void TRAILER_SetTimeToEndOfAnim()
	{
		shapeAnimation.Play(PlayMode.StopSameLayer);
		animationState.time = shapeAnimation.clip.length-0.01f;
	}

	public void TRAILER_JumpToStartOfAnim()
	{
		shapeAnimation.Play(PlayMode.StopSameLayer);
		animationState.time = 0.01f;
	}

	void Update()
	{

	}
}
