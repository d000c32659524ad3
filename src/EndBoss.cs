/*
 * Base for boss objects hit by the laser. A hit enables NextBoss, if set, and hides this object,
 * while Update fades its material from black to white over one second.
 */
using UnityEngine;

public abstract class EndBoss : MonoBehaviour, IWeaponLaserReceiver
{
    protected float timer;
    public GameObject NextBoss;

	// Use this for initialization
	void Start () 
    {
	}
	
	public virtual void LaserHit (Weapon laser)
    {
        if (NextBoss)
            NextBoss.SetActive(true);
        gameObject.SetActive(false);
	}

	// Update is called once per frame
	protected virtual void Update () {
        timer += Time.deltaTime;
        Color newColor = Color.Lerp(Color.black, Color.white, timer);
        GetComponent<Renderer>().material.color = newColor;
	}
}
