/*
 * Holds a version string assigned on the component; GameLauncher writes it to the log on Awake.
 */
using UnityEngine;

public class BuildInfo : MonoBehaviour {
	public string version;
}
