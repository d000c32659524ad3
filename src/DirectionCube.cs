using UnityEngine;

public class DirectionCube : MonoBehaviour, IWeaponLaserReceiver
{
	// Use this for initialization

    public delegate void DirectionCubeEvent(DirectionCube cube);
    /// <summary>
    /// Raised whenever any laser hits the cube; subclasses decide what else a hit does.
    /// </summary>
    public event DirectionCubeEvent cubeHit;

    void Start () {
	
	}

    public virtual void LaserHit(Weapon laser)
    {
        if (cubeHit != null)
        {
            cubeHit(this);
        }
    }
	
	// Update is called once per frame
	void Update () {
	
	}
}
