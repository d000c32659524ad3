/*
 * Logs the build and Unity versions, sets quality level 1 and hides the cursor. Each FixedUpdate
 * it waits until more than 0.1 s has passed and save data is loaded. It then loads the menu, or
 * the reveal scene when the save data asks for it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameLauncher : MonoBehaviour {
	public BuildInfo buildInfo;
	
	void Awake()
	{
		Debug.LogFormat("140 version: [{0}], Unity: [{1}]", buildInfo.version, Application.unityVersion);
	}

	// Use this for initialization
	void Start () {
		QualitySettings.SetQualityLevel(1);
		Cursor.visible = false;
	}

	float timer = 0;
	bool sceneIsLoading = false;
	
	void FixedUpdate()
	{
		if (sceneIsLoading)
			return;
		
		timer += Time.deltaTime;
		
		if (timer > 0.1f && MySaveDataLoader.savedataLoaded)
		{
			// The flag is set before loading, so later FixedUpdate calls return early and the
			// scene is not requested twice.
			sceneIsLoading = true;
			Debug.Log("Load scene, timer: " + timer);
			if (MySaveDataLoader.showRevealScene == false)
				SceneManager.LoadScene("Level_Menu");
			else
				SceneManager.LoadScene("Level4Reveal");
		}
	}
}
