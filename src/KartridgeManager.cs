/*
 * An empty component. The attribute limits it to one instance per GameObject.
 */
using UnityEngine;

[DisallowMultipleComponent()]
public class KartridgeManager : MonoBehaviour
{
    public KartridgeManager()
    {
    }
}
