/*
 * Toggles its first child block on or off each time a PlayerReflectionBullet hits it. It then
 * flashes both renderers back from white over half a second and plays a sound when the camera is
 * near. A bullet counts once until it leaves the trigger. Reset restores startOn and ignores hits
 * for the next 0.2 seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class OnOffBlock : MonoBehaviour, IBulletReceiverTrigger {
	
	//Whether block is on or off at start.
	public bool startOn = true;
	private List<PlayerReflectionBullet> bulletsInsideTrigger = new List<PlayerReflectionBullet>();
	
	GameObject block;
	
	AudioSource emitSound;

	bool blinkActive=false;
	float blinkTimer=0.0f;
	const float colorFlashTime = 0.5f;

	Color startColor,blockStartColor;

	public void Reset()
	{
		block.active = startOn;
		resetTimer=0.2f;
	}

	void Start () {

		block = transform.GetChild(0).gameObject;
		
		GameObject soundObj = Instantiate(Resources.Load("Prefabs/Sounds/Blocks/OnOffBlock")) as GameObject;
		soundObj.transform.parent = this.transform;
		emitSound = soundObj.GetComponent<AudioSource>();
		emitSound.transform.position=transform.position;
		// This flips the child's active state from the scene, so startOn false expects the child
		// to start active.
		if(!startOn)
			block.active = !block.active;

		startColor = GetComponent<Renderer>().material.color;
		blockStartColor = transform.GetChild(0).GetComponent<Renderer>().material.color;

	}

	public void BulletHit (RaycastHit hitInfo, Bullet bullet)
	{
		PlayerReflectionBullet reflectionBullet = bullet as PlayerReflectionBullet;
		// A bullet still listed as inside the trigger is ignored, so one pass toggles the block
		// only once.
		if( !reflectionBullet || bulletsInsideTrigger.Contains(reflectionBullet) )
			return;

		BlockTrigger(reflectionBullet);
		bulletsInsideTrigger.Add(reflectionBullet);



	}
	
	void OnTriggerExit(Collider collider)
	{
		PlayerReflectionBullet reflectionBullet = collider.GetComponent<PlayerReflectionBullet>();
		if( reflectionBullet != null && bulletsInsideTrigger.Contains(reflectionBullet))
			bulletsInsideTrigger.Remove(reflectionBullet);
	}
	
	void UpdateBlink()
	{
		blinkTimer=Mathf.Max(0.0f,blinkTimer-Time.deltaTime);

		// The remaining time is mapped to a 0..1 flash: 0.25 seconds left gives 0.5, halfway
		// between the start colour and white.
		float colorFlash = Mathf.InverseLerp(0.0f,colorFlashTime,blinkTimer);
		GetComponent<Renderer>().material.color = Color.Lerp(startColor,Color.white,colorFlash);
		transform.GetChild(0).GetComponent<Renderer>().material.color = Color.Lerp(blockStartColor,new Color(0.75f,0.75f,0.75f),colorFlash);

		if(blinkTimer<=0.0f)
		{
			blinkActive=false;
		}

	}

	void Update()
	{
		if(blinkActive)
			UpdateBlink();
	}
	float resetTimer;
	void FixedUpdate()
	{
		// Inside FixedUpdate, Time.deltaTime returns the fixed step, so the 0.2-second guard
		// counts physics time.
		resetTimer-=Time.deltaTime;
	}
	protected void BlockTrigger (PlayerReflectionBullet bullet)
	{
		//Reset, so ignore for 0.2 sec after reset.
		if(resetTimer>0.0f)
			return;

		block.active = !block.active;
		blinkTimer=colorFlashTime;
		blinkActive=true;

		float camDist = (Camera.main.transform.position - transform.position).magnitude;
		if(camDist<(emitSound.maxDistance+10))
			emitSound.Play();
	}
}
