/*
 * Persists Globals progress as a binary-serialized SaveData file. Saving copies the Globals save_
 * fields into a new SaveData and writes it either on the calling thread or on a new thread.
 * Loading creates the file from the current values if it is missing, deserializes it through a
 * binder that accepts only SaveData, and copies the fields back into Globals. SaveDataHelper
 * decides the directory and file name.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using System.Linq;
using UnityEngine;

#region Data (objects serialized)
/// <summary>
/// Uses custom ISerializable so that fields are stored under fixed string keys.
/// </summary>
[Serializable]
public class SaveData : ISerializable
{
	public int levelProgress;
	public bool bonusStageUnlocked;
	public bool bonusStageUnlocked_2;
	public bool bonusStageUnlocked_3;
	public bool bonusStageUnlockedMirror;
	public bool bonusStageUnlockedMirror_2;
	public bool bonusStageUnlockedMirror_3;

	public SaveData () {
	}

	/// <summary>
	/// Every key must be present. SerializationInfo.GetValue throws for a missing key, and Load
	/// treats that as a corrupted file and resets it.
	/// </summary>
	public SaveData (SerializationInfo info, StreamingContext ctxt) {
		levelProgress = (int)info.GetValue("levelProgress", typeof (int));
		bonusStageUnlocked = (bool)info.GetValue("bonusStageUnlocked", typeof (bool));
		bonusStageUnlocked_2 = (bool)info.GetValue("bonusStageUnlocked_2", typeof (bool));
		bonusStageUnlocked_3 = (bool)info.GetValue("bonusStageUnlocked_3", typeof (bool));
		bonusStageUnlockedMirror = (bool)info.GetValue("bonusStageUnlockedMirror", typeof (bool));
		bonusStageUnlockedMirror_2 = (bool)info.GetValue("bonusStageUnlockedMirror_2", typeof (bool));
		bonusStageUnlockedMirror_3 = (bool)info.GetValue("bonusStageUnlockedMirror_3", typeof (bool));
	}

	/// <summary>
	/// The keys here must match the ones read in the deserializing constructor exactly. Renaming
	/// one makes existing files fail to load.
	/// </summary>
	public void GetObjectData (SerializationInfo info, StreamingContext ctxt) {
        info.AddValue("levelProgress", levelProgress);
        info.AddValue("bonusStageUnlocked", bonusStageUnlocked);
        info.AddValue("bonusStageUnlocked_2", bonusStageUnlocked_2);
        info.AddValue("bonusStageUnlocked_3", bonusStageUnlocked_3);
        info.AddValue("bonusStageUnlockedMirror", bonusStageUnlockedMirror);
        info.AddValue("bonusStageUnlockedMirror_2", bonusStageUnlockedMirror_2);
        info.AddValue("bonusStageUnlockedMirror_3", bonusStageUnlockedMirror_3);
    }
}

#endregion

/// <summary>
/// Handles saving and loading data
/// </summary>
public class SaveLoad {
	enum SaveMode {
		Sync,
		Async
	};

	static SaveDataHelper saveDataHelper = new SaveDataHelper("140", "TeldatoGames"); // WARNING: must be unique for each Unity project or progress will be shared between projects

	public static void Save() {
		DoSave(saveDataHelper.GetSaveFilePath(), SaveMode.Sync);
	}

    /// <summary>
    /// Used after each completion so the game does not wait for the file write.
    /// </summary>
    public static void SaveAsync()
    {
        DoSave(saveDataHelper.GetSaveFilePath(), SaveMode.Async);
    }

    public static bool DoesSaveFileExist()
    {
        if (File.Exists(saveDataHelper.GetSaveFilePath()))
        {
            return true;
        }
        return false;
    }

	/// <summary>
	/// The snapshot is taken on the calling thread before any thread starts. Later changes to
	/// Globals therefore do not affect a save already under way.
	/// </summary>
	static void DoSave(string filePath, SaveMode saveMode) {
		// set save data
		SaveData data = new SaveData();
		data.levelProgress = Globals.save_LevelProgress;
		data.bonusStageUnlocked = Globals.save_bonusStage;
		data.bonusStageUnlocked_2 = Globals.save_bonusStage_2;
		data.bonusStageUnlocked_3 = Globals.save_bonusStage_3;
		data.bonusStageUnlockedMirror = Globals.save_bonusStageMirror;
		data.bonusStageUnlockedMirror_2 = Globals.save_bonusStageMirror_2;
		data.bonusStageUnlockedMirror_3 = Globals.save_bonusStageMirror_3;
		switch (saveMode) {
		case SaveMode.Async:
			// Each async save gets its own thread, which WriteSaveData runs with the snapshot as
			// its argument.
			System.Threading.Thread saveThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(WriteSaveData));
			saveThread.Start(data);
			break;
		case SaveMode.Sync:
			WriteSaveData(data);
			break;
		default:
			Debug.LogError("Unknown save mode");
			break;
		}
	}

	/// <summary>
	/// Takes object so it fits ParameterizedThreadStart. FileMode.Create truncates any existing
	/// file before the new data is written.
	/// </summary>
	static void WriteSaveData(object dataObj) {
		string filePath = saveDataHelper.GetSaveFilePath();
		var data = dataObj as SaveData;
		Stream stream = File.Open(filePath, FileMode.Create);
        BinaryFormatter bFormatter = new BinaryFormatter();
        // The same binder is set on write and read, so both paths agree on type resolution.
        bFormatter.Binder = new VersionDeserializationBinder();
        bFormatter.Serialize(stream, data);
        stream.Close();
    }

	public static void Load() {
		Load(saveDataHelper.GetSaveFilePath()); // default file
	}

	/// <summary>
	/// Order matters. The file must exist before it is opened, so a missing file is first written
	/// through Save from the current Globals values, which are the defaults at startup.
	/// </summary>
	public static void Load(string filePath) {
		string saveFilePath = saveDataHelper.GetSaveFilePath();
		string saveDir = saveDataHelper.GetSaveDir();
		SaveDataHelper.SaveDataLocation saveDataLocation = SaveDataHelper.SaveDataLocation.CurrentDir;
		bool externalSaveDir = false;
		Debug.LogFormat("Save data dir '{0}' ({2}), save file '{1}'", saveDir, saveFilePath, saveDataLocation);
		SaveData data = new SaveData();
		Stream stream = null;
		if (!File.Exists(filePath)) {
			bool oldProgressFound = false;
			Debug.Log("save files does not exist, so we create one");
			int registryProgress = 0;
			int achievementsProgress = 0;
			if (oldProgressFound) {
				if (achievementsProgress > registryProgress) {
					Globals.save_LevelProgress = achievementsProgress;
					Debug.Log("save file created from achivements");
				} else {
					Globals.save_LevelProgress = registryProgress;
					Debug.Log("save file created from registry");
				}
				if (Globals.save_LevelProgress >= 4) {
					MySaveDataLoader.showRevealScene = true;
				}
			} else {
				Debug.Log("no old progress has been found, so we create fresh file");
			}

			if (externalSaveDir && !Directory.Exists(saveDir)) {
				Debug.LogFormat("External save dir '{0}' doesn't exist, creating it.", saveDir);
				Directory.CreateDirectory(saveDir);
			}
			// Save writes the current Globals values, so a fresh file holds progress 0 and cleared
			// flags, unless these were changed before loading.
			Save(); // save defaults
        }
		stream = File.Open(filePath, FileMode.Open);
		BinaryFormatter bFormatter = new BinaryFormatter();
        bFormatter.Binder = new VersionDeserializationBinder(); 
        // On any deserialization failure, the stream is closed so the file can be rewritten. The
        // file is then overwritten from the current Globals values and read again. This resets
        // progress.
        try {
            data = (SaveData)bFormatter.Deserialize(stream);
		} catch (Exception) {
			Debug.Log("Save data corrupted, override content of save file (reset progress)");
			stream.Close();
			Save();
			stream = File.Open(filePath, FileMode.Open);
			data = (SaveData)bFormatter.Deserialize(stream);
        }
		stream.Close();

		// set data
		Globals.save_LevelProgress = data.levelProgress;
		Globals.save_bonusStage = data.bonusStageUnlocked;
		Globals.save_bonusStage_2 = data.bonusStageUnlocked_2;
		Globals.save_bonusStage_3 = data.bonusStageUnlocked_3;
		Globals.save_bonusStageMirror = data.bonusStageUnlockedMirror;
		Globals.save_bonusStageMirror_2 = data.bonusStageUnlockedMirror_2;
		Globals.save_bonusStageMirror_3 = data.bonusStageUnlockedMirror_3;
    }
}

/// <summary>
/// Controls which type the formatter creates for each serialized type name.
/// </summary>
public sealed class VersionDeserializationBinder : SerializationBinder
{
    public override Type BindToType(string assemblyName, string typeName)
    {
        // If either name is empty, this returns null, so the binder supplies no type.
        if (!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName))
        {
            // Any type name other than SaveData's full name stops deserialization with an
            // exception.
            if (typeName != typeof(SaveData).FullName)
            {
                throw new SerializationException("Unexpected type in save data: " + typeName);
            }

            Type typeToDeserialize = null;

            // Binding to the running assembly lets a file resolve even if it records a different
            // assembly name.
            assemblyName = Assembly.GetExecutingAssembly().FullName;

            // The following line of code returns the type.
            typeToDeserialize = Type.GetType(String.Format("{0}, {1}",
                typeName, assemblyName));

            return typeToDeserialize;
        }

        return null;
    }
}

/// <summary>
/// Helps finding paths for save data. 
/// </summary>

public class SaveDataHelper {

	#region specification
	/// <summary>
	/// The directory is chosen only by the two constants below. As set, GetSaveDir returns ".".
	/// </summary>
	public enum SaveDataLocation
	{
		AppdataRoaming,
		PersistentDataPath,
		CurrentDir
	}
	public const SaveDataLocation saveDataLocation = SaveDataLocation.CurrentDir;
	public const bool externalSaveDir = false; // if current dir or application presence folder should be used
	#endregion
	#region fields
	private string projectName;
	private string companyName;
	#endregion
	#region constructor
	public SaveDataHelper (string projectName, string companyName) {
		this.projectName = projectName;
		this.companyName = companyName;
	}
	#endregion
	#region public members
	/// <summary>
	/// If externalSaveDir is true, the current directory is used. Otherwise saveDataLocation picks
	/// among the roaming application data folder with company/project subfolders, Unity's
	/// persistentDataPath, and the current directory.
	/// </summary>
	public string GetSaveDir () {
		if (externalSaveDir) {
			return ".";
		} else {
			switch (saveDataLocation) {
				case SaveDataLocation.AppdataRoaming:
					// Example: this gives ApplicationData/companyName/projectName.
					return string.Format("{0}/{1}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), companyName+"/"+projectName);
				case SaveDataLocation.PersistentDataPath:
					return string.Format("{0}", Application.persistentDataPath);
				case SaveDataLocation.CurrentDir:
					return ".";
				default:
					Debug.LogErrorFormat("Unknown SaveDataLocation {0}", saveDataLocation);
					return null;
			}
		}
	}

	/// <summary>
	/// Example: with directory "." and project name P, the path is "./P.sav".
	/// </summary>
	public string GetSaveFilePath () {
		return string.Format("{0}/{1}.sav", GetSaveDir(), projectName);
	}

	public void EnsureSaveDirExists () {
	}

	/// <summary>
	/// Returns a readable line with the resolved save path, for logging.
	/// </summary>
	public string GetInfo () {
		return string.Format("GetSaveFilePath() = {0}", GetSaveFilePath());
	}
	#endregion
}
