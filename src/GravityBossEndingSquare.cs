/*
 * Grows a square into view after its delay, with both timers running at scaled speed. Once
 * delayTimer reaches zero, the scale curve turns the square towards -90 degrees and scales x and y
 * up to 31 at progress 1.
 */
using UnityEngine;

public class GravityBossEndingSquare: MonoBehaviour {
    public AnimationCurve scaleCurve;
    public float delayTimer;
    float timer = 0;

    void Start() {
        
    }
    
    void Update() {
        delayTimer -= Time.deltaTime * 0.4f * 1.2f;
        if (delayTimer <= 0) {
            timer += Time.deltaTime * 0.55f*1.2f;
            float progress = scaleCurve.Evaluate(timer);
            Vector3 eulers = new Vector3(0, 0, -90*progress);
            transform.localRotation = Quaternion.Euler(eulers);
            transform.localScale = new Vector3(31*progress, 31*progress, 1);
        }
    }
}
