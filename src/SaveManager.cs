using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using PlayFab.ClientModels;

/// <summary>
/// Loads and saves the game. The local save is the file "savegame.json" in
/// Application.persistentDataPath, holding SaveState.Serialize (IdleEngine.Modules.Serializer's
/// JSON). The cloud save is the player's PlayFab user data in the records SaveState.ToJsonDict
/// writes. At load the PlayerPrefs flags choose between them:
/// - "legacyOverride" = 1: the old single-record cloud save (BackendManager.SAVE_DATA_KEY);
/// - "remoteOverride" = 1: the cloud save (the local one if the cloud holds none);
/// - "localOverride" = 1: the local save, or a new game if there is none;
/// - otherwise the cloud save when it carries admin edits, else the newer of the two by timestamp.
/// A flag is cleared once the cloud has been reached and it has decided. No save at all starts a
/// new game.
/// </summary>
public class SaveManager : Singleton<SaveManager>
{
	public const string SAVE_FILE_NAME = "savegame.json";
	public const string ADMIN_EDITS_KEY = "admin_edits";

	public SaveState lastSave;
	public SaveState legacySave;
	public string adminMessage;

	private List<ISaveStateListener> listeners = new List<ISaveStateListener>();
	// Saving waits for a load to be applied (saving the blank managers would overwrite the real
	// save), and stops once the save has been deleted, until the next load.
	private bool loaded = false;
	private bool deleted = false;

	public string SavePath()
	{
		return Path.Combine(Application.persistentDataPath, SAVE_FILE_NAME);
	}

	public void AddListener(ISaveStateListener listener)
	{
		if (!listeners.Contains(listener))
		{
			listeners.Add(listener);
		}
	}

	/// <summary>
	/// Reads the local and (when logged in) the cloud save, applies the chosen one to the game,
	/// keeps it as lastSave, tells the listeners and calls onLoaded. The given state is the
	/// prototype: every save is read into a new state of its type, and a new game uses it as is.
	/// </summary>
	public void LoadGame(SaveState state, Action onLoaded)
	{
		loaded = false;
		deleted = false;
		adminMessage = null;
		legacySave = null;

		SaveState localSave = ReadLocal(state);

		if (Singleton<BackendManager>.instance.loggedIn)
		{
			Singleton<BackendManager>.instance.LoadRemote((Dictionary<string, UserDataRecord> userData) => {
				ChooseAndApply(state, localSave, userData, onLoaded);
			});
		}
		else
		{
			ChooseAndApply(state, localSave, null, onLoaded);
		}
	}

	private void ChooseAndApply(SaveState state, SaveState localSave, Dictionary<string, UserDataRecord> userData, Action onLoaded)
	{
		bool cloudReached = userData != null;
		SaveState remoteSave = null;
		bool adminEdited = false;
		string adminEdits = null;
		UserDataRecord record;

		if (cloudReached)
		{
			if (userData.ContainsKey("save.inv_rec"))
			{
				remoteSave = NewState(state);
				try
				{
					remoteSave.FromJsonDict(userData);
				}
				catch (Exception e)
				{
					Debug.Log("ERROR reading the cloud save: " + e.Message);
					remoteSave = null;
				}
			}

			if (userData.TryGetValue(BackendManager.SAVE_DATA_KEY, out record) && !string.IsNullOrEmpty(record.Value))
			{
				legacySave = ReadSerialized(state, record.Value, "legacy cloud save");
			}

			if (userData.TryGetValue(ADMIN_EDITS_KEY, out record))
			{
				adminEdited = true;
				adminEdits = AdminMessageFrom(record.Value);
			}
		}

		SaveState chosen;
		string source;
		if (PlayerPrefs.GetInt("legacyOverride") == 1 && legacySave != null)
		{
			chosen = legacySave;
			source = "legacy";
			legacySave = null;
		}
		else if (PlayerPrefs.GetInt("remoteOverride") == 1 && cloudReached)
		{
			chosen = remoteSave != null ? remoteSave : localSave;
			source = remoteSave != null ? "cloud (remoteOverride)" : "local (remoteOverride, no cloud save)";
		}
		else if (PlayerPrefs.GetInt("localOverride") == 1 && cloudReached)
		{
			chosen = localSave;
			source = "local (localOverride)";
		}
		else if (remoteSave != null && adminEdited)
		{
			chosen = remoteSave;
			source = "cloud (admin edits)";
		}
		else if (remoteSave != null && (localSave == null || remoteSave.timestamp > localSave.timestamp))
		{
			chosen = remoteSave;
			source = "cloud";
		}
		else
		{
			chosen = localSave;
			source = "local";
		}

		if (cloudReached)
		{
			PlayerPrefs.DeleteKey("legacyOverride");
			PlayerPrefs.DeleteKey("remoteOverride");
			PlayerPrefs.DeleteKey("localOverride");
			PlayerPrefs.Save();
		}

		// The admin's message is shown once the edited save is in use; the next cloud save
		// removes the edits record.
		if (chosen != null && chosen == remoteSave && adminEdited)
		{
			adminMessage = adminEdits;
			Singleton<BackendManager>.instance.clearAdminEdits = true;
		}

		if (chosen != null)
		{
			Debug.Log("Loading " + source + " save from " + chosen.timestamp.ToString("u"));
			chosen.SetGameToState();
			lastSave = chosen;
		}
		else
		{
			// New game: the blank state puts the defaults in place, then becomes the first snapshot
			Debug.Log("No save found, starting a new game");
			state.SetGameToState();
			state.SetToCurrentGameState();
			lastSave = state;
		}
		loaded = true;

		for (int i = 0; i < listeners.Count; i++)
		{
			listeners[i].SaveStateUpdated(lastSave);
		}

		if (onLoaded != null)
		{
			onLoaded();
		}
	}

	/// <summary>
	/// Snapshots the game into lastSave, writes it to the local file and, when logged in, pushes
	/// it to the cloud.
	/// </summary>
	public void SaveGame()
	{
		if (!loaded || deleted)
		{
			Debug.Log("Not saving: " + (deleted ? "the savegame was deleted" : "no game loaded yet"));
			return;
		}

		// The same state is snapshotted again, so the friend queue and live events it holds stay
		// when logged out (SetToCurrentGameState takes those only when logged in).
		lastSave.SetToCurrentGameState();
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllText(SavePath(), lastSave.Serialize());
		Debug.Log("SAVED local data to " + SavePath());

		if (Singleton<BackendManager>.instance.loggedIn)
		{
			Singleton<BackendManager>.instance.SaveRemote(lastSave.ToJsonDict(), null);
		}
	}

	/// <summary>
	/// Deletes the local save. Saving stays off until the next load, so the game being reset is
	/// not written back.
	/// </summary>
	public void DeleteSavegame()
	{
		if (File.Exists(SavePath()))
		{
			File.Delete(SavePath());
		}
		deleted = true;
		Debug.Log("Deleted local savegame");
	}

	/// <summary>
	/// How far an old save got, in elections won (its "num_won_elections" record).
	/// </summary>
	public double LegacySaveProgress(SaveState save)
	{
		double progress = 0;
		if (save != null && save.recordsDictionary != null)
		{
			save.recordsDictionary.TryGetValue("num_won_elections", out progress);
		}
		return progress;
	}

	private SaveState ReadLocal(SaveState prototype)
	{
		if (!File.Exists(SavePath()))
		{
			return null;
		}
		return ReadSerialized(prototype, File.ReadAllText(SavePath()), "local save");
	}

	/// <summary>
	/// A new state of the prototype's type holding the serialized save, or null if it does not read.
	/// </summary>
	private SaveState ReadSerialized(SaveState prototype, string serializedData, string what)
	{
		SaveState save = NewState(prototype);
		try
		{
			save.Deserialize(serializedData);
			return save;
		}
		catch (Exception e)
		{
			Debug.Log("ERROR reading the " + what + ": " + e.Message);
			return null;
		}
	}

	private SaveState NewState(SaveState prototype)
	{
		return (SaveState)Activator.CreateInstance(prototype.GetType());
	}

	/// <summary>
	/// The "admin_edits" record is {"msg": text}, a JSON string or the plain text; null when it
	/// carries no message.
	/// </summary>
	private string AdminMessageFrom(string value)
	{
		object parsed;
		if (string.IsNullOrEmpty(value))
		{
			return null;
		}
		if (PlayFab.SimpleJson.TryDeserializeObject(value, out parsed))
		{
			IDictionary<string, object> dict = parsed as IDictionary<string, object>;
			if (dict != null)
			{
				object msg;
				dict.TryGetValue("msg", out msg);
				return string.IsNullOrEmpty(msg as string) ? null : (string)msg;
			}
			if (parsed is string)
			{
				return (string)parsed;
			}
		}
		return value;
	}
}
