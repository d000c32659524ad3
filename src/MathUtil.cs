/*
 * Picks the nearest usable hit from raycast result arrays. The plain variants skip trigger
 * colliders. The generic variant keeps a trigger only if it carries a component of type T. The
 * NONAlloc variants read just the first hitCount entries, as filled by non-allocating casts. If no
 * hit qualifies, each returns a default hit, which has a null collider and a distance of 0.
 */
using UnityEngine;

// Just to be able to have generic method in here.
public abstract class MathUtil : MonoBehaviour {
    /// <summary>
    /// Non-trigger hits always count. For triggers, every component on the collider is tested
    /// against T. A hit passes if any component matches.
    /// </summary>
    public static RaycastHit GetClosestHit<T>(RaycastHit[] hits)
    {
        RaycastHit closest = new RaycastHit();
        // Starting at MaxValue makes the first qualifying hit win. Because the comparison is
        // strict, the earliest of several hits at equal distance is kept.
        float minDistance = float.MaxValue;
        for (int i=0;i<hits.Length;i++) {
            var hit = hits[i];
            bool canCollide = false;
            if (hit.collider.isTrigger) {
                foreach (var component in hit.collider.GetComponents<Component>()) {
                    if (component is T) {
                        canCollide = true;
                    }
                }
            } else {
                canCollide = true;
            }

            if (canCollide && hit.distance < minDistance)
            {
                closest = hit;
                minDistance = hit.distance;
            }
        }
        return closest;
    }

    public static RaycastHit2D GetClosestHit2D(RaycastHit2D[] hits)
    {
        RaycastHit2D closest = new RaycastHit2D();
        float minDistance = float.MaxValue;
        for (int i = 0; i < hits.Length; i++)
        {
            var hit = hits[i];
            bool canCollide = true;
            if (hit.collider.isTrigger)
            {
                canCollide = false;
            }

            if (canCollide && hit.distance < minDistance)
            {
                closest = hit;
                minDistance = hit.distance;
            }
        }

        return closest;
    }

    /// <summary>
    /// hitCount must not exceed hits.Length. Entries at or beyond hitCount may be left over from
    /// earlier casts and are ignored.
    /// </summary>
    public static RaycastHit2D GetClosestHit2DNONAlloc(RaycastHit2D[] hits, int hitCount)
    {
        RaycastHit2D closest = new RaycastHit2D();
        float minDistance = float.MaxValue;
        for (int i = 0; i < hitCount; i++)
        {
            var hit = hits[i];
            bool canCollide = true;
            if (hit.collider.isTrigger)
            {
                canCollide = false;
            }

            if (canCollide && hit.distance < minDistance)
            {
                closest = hit;
                minDistance = hit.distance;
            }
        }

        return closest;
    }

    public static RaycastHit GetClosestHit(RaycastHit[] hits) 
	{
		RaycastHit closest = new RaycastHit();
		float minDistance = float.MaxValue;
		for (int i=0;i<hits.Length;i++) {
		    var hit = hits[i];
            bool canCollide = true;
            if (hit.collider.isTrigger)
            {
                canCollide = false;
            }

		    if (canCollide && hit.distance < minDistance)
		    {
		        closest = hit;
                minDistance = hit.distance;
		    }
		}

		return closest;    
	}

    /// <summary>
    /// Same as GetClosestHit, but only indices 0 to hitCount−1 are considered. For example, a
    /// buffer of 8 with hitCount 3 checks three entries.
    /// </summary>
    public static RaycastHit GetClosestHitNONAlloc(RaycastHit[] hits, int hitCount)
    {
		RaycastHit closest = new RaycastHit();
		float minDistance = float.MaxValue;
		for (int i=0;i<hitCount;i++) {
		    var hit = hits[i];
            bool canCollide = true;
            if (hit.collider.isTrigger)
            {
                canCollide = false;
            }

		    if (canCollide && hit.distance < minDistance)
		    {
		        closest = hit;
                minDistance = hit.distance;
		    }
		}

		return closest;    
	}
}
