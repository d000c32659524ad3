/*
 * Holds game-wide state in static fields of one scene component. These are references to shared
 * systems, the player, a lazily cached camera, and the progress flags that SaveLoad copies to and
 * from the save file and ProgressAndAchivements raises. The instance registers itself in Awake,
 * and Update lets F10 switch the quality level.
 */
using UnityEngine;
using System.IO.Compression;


public class Globals : MonoBehaviour {
    public const bool FileDemo = false;
    public static GlobalBeatMaster beatMaster;
    public static ScreenColor screenColor;
    public GameObject musicLayersNode;
    public static Death death;
    public static GameObject player = null;

    /// <summary>
    /// Backing cache for the Camera property. It stays null until the property is first read.
    /// </summary>
    private static Camera gameCamera;
    public static Camera Camera
    {
        get
        {
            // Unity's overloaded null check also treats a destroyed camera as null, so a camera
            // lost to a scene change is looked up again through Util.GetCamera.
            if (gameCamera == null)
            {
                gameCamera = Util.GetCamera();
            }
            return gameCamera;
        }
    }
    public static LevelsManager levelsManager;
    public static float musicTimeSinceLevelLoad;
    private static Globals instance;

    public static ColorChangeSystem colorChangeSystem;
    public static ColorChangeKillersSystem killerColorChangeSystem;
    /// <summary>
    /// The save_ fields change only in memory until SaveLoad.Save or SaveAsync writes them out.
    /// </summary>
    public static int save_LevelProgress = 0;
    public static bool save_bonusStage;
    public static bool save_bonusStageMirror;
    public static bool save_bonusStage_2;
    public static bool save_bonusStageMirror_2;
    public static bool save_bonusStage_3;
    public static bool save_bonusStageMirror_3;

    /// <summary>
    /// Returns null until a Globals component has run Awake. If several exist, the last one to wake
    /// is returned.
    /// </summary>
    public static Globals Instance() {
        return instance;
    }

    void Awake() {
        instance = this;
    }

    private float resetDemoTimer;
    private float idleResetTimer;

    private void UpdateFILEDEMOReset() {
        // level resetten wenn 2 sec gedrückt gehalten wird
        if (Input.GetButton("Reset")) {
            resetDemoTimer += Time.deltaTime;
            if (resetDemoTimer >= 2) {
                Application.LoadLevel("Level_Menu");
            }
        } else {
            resetDemoTimer = 0;
        }


        if (Input.anyKey || PlayerInput.GetHorizontalStick() > 0 || PlayerInput.GetVerticalStick() > 0) {
            idleResetTimer = 0;
        } else {
            idleResetTimer += Time.deltaTime;
            // nach 120 sekunden wird das level neu geladen, wenn es das level_Menu sei nicht
            if (idleResetTimer > 120) {
                if (Application.loadedLevelName != "Level_Menu") {
                    Application.LoadLevel("Level_Menu");
                } else {
                    idleResetTimer = 0;
                }
            }
        }
    }

    void Update() {
	    if (Input.GetKeyDown(KeyCode.F10)) {
		    int qualityLevel = QualitySettings.GetQualityLevel();
		    // Any level other than 0, for example 2, goes to 0. Only level 0 goes to 1.
		    if (qualityLevel == 0) {
			    QualitySettings.SetQualityLevel(1);
		    } else {
			    QualitySettings.SetQualityLevel(0);
		    }
	    }
    }
}
