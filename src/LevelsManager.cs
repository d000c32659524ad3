using UnityEngine;
using System.Collections.Generic;

public class LevelsManager : MonoBehaviour {
    
    int currentLevel = 0;
    int currentCheckPoint = 0;
    GameObject levelsFolder;

    // all saved savepoints
    List<Savepoint> savepoints = new List<Savepoint>();

    string previousLevel = string.Empty;

    // Returns the currentCheckpoint
    public int GetCurrentCheckPoint()
    {
        return currentCheckPoint; 
    }

    // Sets the previousLevel, this is used when the level is reloaded after death for knowing which level to reload
    public void SetPreviousLevel(string levelName)
    {
        previousLevel = levelName;
    }

    // Returns the previousLevel
    public string GetPreviousLevel()
    {
        return previousLevel;
    }

    // This returns the savepoint our player currently is at
    public Savepoint GetSavepoint()
    {
        
        // If the gameobject is non existing, then it probably means all savepoints in the level are destroyed
        // Reset them
        if (savepoints[currentCheckPoint] == null)
        {
            DistributeSavepointIDs();
            DisablePreviousCheckPoint();
           
        }
        return savepoints[currentCheckPoint]; // Return the savepoint at ID [currentCheckPoint]
    }

    // This sets the correct id for the checkPoint we currently are at
    public void SetCurrentCheckpoint(int id)
    {
        // The id is not range-checked, so a later GetSavepoint with a bad id throws.
        currentCheckPoint = id;
    }

    // This function is executed when we enter a transition to ge a CheckpPoint
    public void IncreaseLevel()
    {
        currentLevel++;
    }

    // This is executed when we enter a trigger to get a newCheckPoint
    public void IncreaseCheckPoint()
    {
        // There is no upper bound here; moving past the last savepoint makes GetSavepoint throw.
        currentCheckPoint++;
    }

    // This function is called when we first start a scene or reload a scene
    public void InitializeForNewScene()
    {
        // This distributes savepoint ids after how they lie in the Levels object
        DistributeSavepointIDs();

        DisablePreviousCheckPoint();

        // sets the currentCheckPoint to 0, as we are entering a new scene, and we start the scene at the spawn point
        currentCheckPoint = 0;
    }

    // The levelsManger is alive for the trun of the entire game, so set a pointer to it in the globals class for easy access
    void Awake()
    {
        // This must run before other scripts read Globals.levelsManager, so it is set in Awake.
        Globals.levelsManager = this;
        InitializeForNewScene();
    }

    // Sorts all savepoints by their x position
    Savepoint[] SortLevelSavePoints(Savepoint[] savepoints)
    {
        // A bubble sort by x position; equal x keeps the current order, and an empty or
        // single-item array returns as is.
        List<Savepoint> list = new List<Savepoint>(savepoints);
        bool swapped = true;

        while (swapped)
        {
            swapped = false;
            for (int i = 0; i < list.Count-1; i++)
            {
                if(list[i].transform.position.x > list[i+1].transform.position.x)
                {
                    Savepoint tempSP = list[i];
                    list[i] = list[i + 1];
                    list[i + 1] = tempSP;
                    swapped = true;
                }
            }
        }
        return list.ToArray();
    }

    // returns the levels folder which contain all levels and saepoints for the current scene
    public GameObject GetLevelsFolder()
    {
        return levelsFolder;
    }

    // This is used to distribute all savepoints in the list
    void DistributeSavepointIDs()
    {
        // Clear the list
        savepoints.Clear();
        
        // This requires an object named Levels with a SpawnPoint under it, or the calls below
        // throw.
        levelsFolder = GameObject.Find("Levels");
      
        int currentIndex = 0;

        // The first item in the list, is always the spawnPoint
        SpawnPoint spawnPoint = levelsFolder.GetComponentInChildren<SpawnPoint>();
        // The spawn point always takes id 0, so checkpoint index 0 means the start of the scene.
        savepoints.Add(spawnPoint);
        spawnPoint.SetGlobalSavepointID(currentIndex);
        currentIndex++;

        // Now add all savepoints from the level to the savepoint list
        Savepoint[] savepointArray = levelsFolder.gameObject.GetComponentsInChildren<Savepoint>(); // Get savepoint componentes
        savepointArray = SortLevelSavePoints(savepointArray);

        foreach (Savepoint sp in savepointArray)
        {
            // The spawn point is also a Savepoint and was already added, so it is skipped to avoid
            // a duplicate.
            if (sp is SpawnPoint)
                continue;

            savepoints.Add(sp);
            sp.SetGlobalSavepointID(currentIndex); //set the globalId for the savepoint,this helps utilizing the lists globally
            currentIndex++;
        }
    }

    void DisablePreviousCheckPoint()
    {
        for (int i = 0; i < currentCheckPoint; i++)
        {
        }
    }

    void Update()
    {

       

    }
}
