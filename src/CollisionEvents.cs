/*
 * Passes the 2D trigger and collision callbacks this object receives on to subscribers through
 * four events, so other scripts can react to this object's contacts without being attached to it.
 */
using UnityEngine;

public class CollisionEvents : MonoBehaviour
{
    public delegate void OnCollisionEvent(Collision2D c);
    public delegate void OnTriggerEvent(Collider2D c);
    public event OnCollisionEvent onCollisionEnter;
    public event OnCollisionEvent onCollisionExit;
    public event OnTriggerEvent onTriggerEnter;
    public event OnTriggerEvent onTriggerExit;

    /// <summary>
    /// Each event is raised only when it has subscribers.
    /// </summary>
    void OnTriggerEnter2D(Collider2D coll) { if (onTriggerEnter != null) onTriggerEnter(coll); }
    void OnTriggerExit2D(Collider2D coll) { if (onTriggerExit != null) onTriggerExit(coll); }
    void OnCollisionEnter2D(Collision2D coll) {  if (onCollisionEnter != null) onCollisionEnter(coll); }
    void OnCollisionExit2D(Collision2D coll) { if (onCollisionExit != null) onCollisionExit(coll); }
}
