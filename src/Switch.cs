/*
 * Toggles on or off at each bullet hit, showing green when on and its starting material color when
 * off. Either state can lock the switch on entry; hits are then ignored until OnUnlockAndTurnOff
 * clears the lock.
 */
using UnityEngine;

public class Switch : MonoBehaviour, IBulletReceiver {
	
	public bool startOn;
	public bool lockedOnState;
	public bool lockedOffState;
	
	private bool locked;
	private bool isOn;
	
	private Color onColor;
	private Color offColor;
	
	/// <summary>
	/// offColor and onColor are read before TurnOn, so a switch with startOn set turns green.
	/// </summary>
	void Start()
	{
		offColor = GetComponent<Renderer>().material.color;
		onColor = Color.green;
		
		if (startOn)
			TurnOn();
	}

	void Update()
	{
	
	}
		
	public void BulletHit (RaycastHit hitInfo, Bullet bullet)
	{
		if (locked)
			return;
		
		if (isOn)
			TurnOff();
		else 
			TurnOn();
	}
	
	private void TurnOn()
	{
		// Repeat calls return early, so a lock is only set on an actual change of state.
		if (isOn)
			return;
		
		isOn = true;
		GetComponent<Renderer>().material.color = onColor;
		
		if (lockedOnState)
			locked = true;
	}
	
	private void TurnOff()
	{
		if (!isOn)
			return;
		
		isOn = false;
		GetComponent<Renderer>().material.color = offColor;
		
		if (lockedOffState)
			locked = true;
	}
	
	public void OnUnlockAndTurnOff()
	{
		locked = false;
		TurnOff();
	}
}
