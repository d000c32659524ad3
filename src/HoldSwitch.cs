/*
 * Catches a player reflection bullet and holds it until released. A hit while empty snaps the
 * bullet 0.4 units toward -z from the switch centre. It registers this switch with the bullet
 * through HoldBullet, lightens the switch, and, if hideBallWhenHit is set, turns off the bullet's
 * renderers and lights. ReleaseBall restores the hidden parts and the colour and clears the held
 * reference.
 */
using UnityEngine;

public class HoldSwitch : MonoBehaviour, IBulletReceiver, IBulletHolder
{
    bool holding = false;

    GameObject ballHeld;

    Color onColor;
    Color offColor;

    public bool hideBallWhenHit;

    // Use this for initialization
    void Start()
    {
        offColor = GetComponent<Renderer>().material.color;
        // The on colour is the starting colour moved a quarter of the way toward white.
        onColor = Color.Lerp(offColor, Color.white, 0.25f);        

    }

    // Update is called once per frame
    void Update()
    {

    }

    void TurnOn(Bullet bullet)
    {
        holding = true;

        ballHeld = bullet.gameObject;

        GetComponent<Renderer>().material.color = onColor;

        bullet.gameObject.transform.position = transform.position + Vector3.back * 0.4f;

        bullet.GetComponent<PlayerReflectionBullet>().HoldBullet(this);

        if (hideBallWhenHit)
        {
            Renderer[] renderers = bullet.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; ++i)
            {
                renderers[i].enabled = false;
            }

            Light[] lights = bullet.GetComponentsInChildren<Light>();
            for (int i = 0; i < lights.Length; ++i)
            {
                lights[i].enabled = false;
            }
        }
    }

    public void ReleaseBall()
    {
        // With hideBallWhenHit set, call this only while a ball is held, because ballHeld is
        // dereferenced here.
        if (hideBallWhenHit)
        {
            Renderer[] renderers = ballHeld.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; ++i)
            {
                renderers[i].enabled = true;
            }

            Light[] lights = ballHeld.GetComponentsInChildren<Light>();
            for (int i = 0; i < lights.Length; ++i)
            {
                lights[i].enabled = true;
            }
        }

        holding = false;
        ballHeld = null;

        GetComponent<Renderer>().material.color = offColor;
    }

    public void ReleaseBullet()
    {
        ReleaseBall();
    }

    public void BulletHit(RaycastHit hitInfo, Bullet bullet)
    {
        // Hits while already holding, and hits from bullets without a PlayerReflectionBullet, are
        // ignored, so at most one ball is held at a time.
        if (holding || !bullet.GetComponent<PlayerReflectionBullet>())
        {
            return;
        }
            
        TurnOn(bullet);
    }
}
