/*
 * Keeps a single save coordinator that lives across scene loads. It checks the stored save version
 * against the game's version, and when no version is stored or the game's version is newer, it
 * deletes run data and writes the current version. Static events let other code ask for a save,
 * load or delete. The manager handles delete requests itself by removing the entries that are
 * marked for deletion on loss.
 */
using System;
using ToolBox.Serialization;
using UnityEngine;

public class SaveManager : MonoBehaviour
{
	public delegate void SaveRequested();
	public delegate void LoadRequested();
	public delegate void DeleteRequested();
	
	public static SaveRequested OnSaveRequested;
	public static LoadRequested OnLoadRequested;
	public static DeleteRequested OnDeleteRequested;
	
	private static SaveManager _instance;
	/// <summary>
	/// Creates a hidden object on first access and keeps it across scene loads; AddComponent runs
	/// Awake, which also subscribes the delete handler.
	/// </summary>
	public static SaveManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GameObject(nameof(SaveManager)).AddComponent<SaveManager>();
				DontDestroyOnLoad(_instance.gameObject);
				_instance.CheckSaveVersion();
			}

			return _instance;
		}
	}
	
	public static readonly int VersionMajor = 0;
	public static readonly int VersionMinor = 3;

	public static readonly string SaveVersionKey = "SAVE_VERSION";
	
	/// <summary>
	/// A flag holder shared by the whole process, created lazily on first access; the flag starts
	/// false.
	/// </summary>
	public class SaveFileCorruptionDetector
	{
		private static SaveFileCorruptionDetector _instance;
		public static SaveFileCorruptionDetector Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new SaveFileCorruptionDetector();
				}

				return _instance;
			}
		}
		
		public bool SaveFileHasBeenCorrupted = false;
	}

	/// <summary>
	/// Stored under SAVE_VERSION with deleteOnLose false, so DeleteRunData keeps it while it clears
	/// run data.
	/// </summary>
	private class SaveVersion : SaveObjectData
	{
		public override string Name => SaveManager.SaveVersionKey;
		
		[SerializeField] private int _majorVersion;
		public int MajorVersion => _majorVersion;
		
		[SerializeField] private int _minorVersion;
		public int MinorVersion => _minorVersion;

		public SaveVersion(int majorVersion, int minorVersion) : base(deleteOnLose: false)
		{
			_majorVersion = majorVersion;
			_minorVersion = minorVersion;
		}
	}

	public void Awake()
	{
		// An instance that already exists is kept, so a second component does not replace it.
		if (_instance == null)
			_instance = this;
		CheckSaveVersion();
		// The event is static, so OnDestroy removes this handler again.
		OnDeleteRequested += DeleteRunData;
	}

	public bool HasSaveData()
	{
		// A run counts as saved when the MapController key exists.
		return DataSerializer.HasKey("MapController"); 
	}

	private void CheckSaveVersion()
	{
		Version currentGameVersion = new Version(VersionMajor, VersionMinor);
		SaveVersion foundSaveFileVersion = (SaveVersion)DataSerializer.Load<SaveObjectData>(SaveVersionKey);

		if (foundSaveFileVersion == null)
		{
			Debug.Log("Found no save version data, so creating new one...");
			DeleteRunData();
			SaveCurrentVersion();
			return;
		}

		Version storedSaveVersion = new Version(foundSaveFileVersion.MajorVersion, foundSaveFileVersion.MinorVersion);

		// For example, game 0.3 against stored 0.2 compares greater, so run data in the older
		// format is deleted and 0.3 is written; equal versions leave everything as it is.
		int versionComparisonResult = currentGameVersion.CompareTo(storedSaveVersion);
		switch (versionComparisonResult)
		{
			case -1:
				Debug.LogError("We've found save data with an earlier save version. We're deleting just in case, but the game will break");
				return;
			case 0:
				return;
			case 1:
				Debug.Log("Found save data of an earlier version. Deleting run data and updating save version");
				DeleteRunData();
				SaveCurrentVersion();
				return;
			default:
				return;
		}
	}

	private static void SaveCurrentVersion()
	{
		SaveVersion saveVersion = new SaveVersion(VersionMajor, VersionMinor);
		saveVersion.Save();
	}

	public void SaveFile()
	{
		DataSerializer.SaveFile();
	}

	private void DeleteRunData()
	{
		// Only entries that opted in through DeleteOnLose are removed, and null entries are
		// skipped.
		var files = DataSerializer.FetchAllData<SaveObjectData>();

		foreach (SaveObjectData saveObjectData in files)
		{
			if(saveObjectData == null)
				continue;

			if (!saveObjectData.DeleteOnLose)
				continue;
			
			saveObjectData.Delete();
		}
	}

	public static void RequestSave()
	{
		// The null-conditional invoke makes a request do nothing when no handler is subscribed.
		OnSaveRequested?.Invoke();
	}

	public static void RequestLoad()
	{
		OnLoadRequested?.Invoke();
	}

	public static void RequestDelete()
	{
		OnDeleteRequested?.Invoke();
	}

	public void OnDestroy()
	{
		OnDeleteRequested -= DeleteRunData;
	}
}
