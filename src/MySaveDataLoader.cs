/*
 * Loads the save file once in Start, then raises savedataLoaded so other code can tell the Globals
 * save_ fields are filled.
 */
using UnityEngine;

public class MySaveDataLoader : MonoBehaviour
{
    public static bool showRevealScene = false;
    public static bool savedataLoaded;

    private float timeOutTimer;
    private bool waitForUserData;

    public MySaveDataLoader()
    {
    }


    private void Awake()
    {

    }
    private void Start()
    {
        SaveLoad.Load();
        savedataLoaded = true;
    }
    private void Update()
    {
    }
}
