/*
 * Keeps a smoothed copy of the player's SpeedBoostManager speed scale. It moves toward the target
 * at speedUp per second when rising and speedDown per second when falling, and never overshoots;
 * e.g. from 0 to 1 with speedUp 100 it arrives in a single step.
 */
using UnityEngine;

public class SpeedBoostFSMValue : MonoBehaviour
{
    float currentValue;

    public float speedUp = 100;
    public float speedDown = 1;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    void FixedUpdate()
    {
        SpeedBoostManager speedBoostManager = Globals.player.GetComponent<SpeedBoostManager>();

        float diff = speedBoostManager.GetSpeedScale() - currentValue;

        float speedToUse = speedUp * Time.deltaTime;
        if(diff < 0.0f)
        {
            speedToUse = speedDown * Time.deltaTime;
        }

        if(speedToUse > Mathf.Abs(diff))
        {
            speedToUse = Mathf.Abs(diff);
        }

        currentValue += speedToUse * Mathf.Sign(diff);
    }
}
