using System.Collections.Generic;
using System.Linq;
using Peglin.ClassSystem;
using ToolBox.Serialization;
using UnityEngine;

namespace Saving
{
	/// <summary>
	/// Lazily loaded singleton holding the highest Cruciball level per class. A missing or
	/// unreadable save yields defaults of -1 and writes them back.
	/// </summary>
	public class PersistentPlayerData
	{
		private static PersistentPlayerData _instance;

		public static PersistentPlayerData Instance
		{
			get
			{
				if(_instance == null)
					_instance = InitFromSaveFile();

				return _instance;
			}
		}

		public static readonly string SAVE_KEY = "PersistentPlayerSaveData";
		public Dictionary<Class, int> CruciballLevels = new Dictionary<Class, int>();

		private PersistentPlayerData(PersistentSaveData loadData)
		{
			CruciballLevels.Clear();

			//Ensure we read all values if the classes list has been updated
			for (int i = 0; i < System.Enum.GetValues(typeof(Class)).Length; i++)
			{
                // A class added after the save was written starts at -1.
                CruciballLevels.Add((Class)i, i < loadData.CruciballLevels.Length ? loadData.CruciballLevels[i] : -1);
            }
		}

		private PersistentPlayerData()
		{
            //Ensure we read all values if the classes list has been updated
            CruciballLevels.Clear();
            foreach (Class playerClass in System.Enum.GetValues(typeof(Class)))
            {
                // Every class starts at -1.
                CruciballLevels.Add(playerClass, -1);
            }

            //Create a fresh save file so it doesn't keep being generated
            SaveCruciballLevels();
		}

		private static PersistentPlayerData InitFromSaveFile()
		{
            //Bizarrely, we need to call this before checking if PlayerPrefs has the key
            DataSerializer.FetchAllData<SaveObjectData>();

            if (!DataSerializer.HasKey(SAVE_KEY))
            {
                return new PersistentPlayerData();
            }

			PersistentSaveData loadData = (PersistentSaveData)DataSerializer.Load<SaveObjectData>(SAVE_KEY);
			// Unreadable data falls back to fresh defaults, and the constructor overwrites the
			// save with them.
			if(loadData == null)
			{
				return new PersistentPlayerData();
			}

			return new PersistentPlayerData(loadData);
		}

		/// <summary>
		/// Writes an array indexed by Class value, sized to the enum: the class with value 2 lands
		/// at index 2.
		/// </summary>
		public void SaveCruciballLevels()
		{
            int classCount = System.Enum.GetValues(typeof(Class)).Length;
			int[] cruciballLevels = new int[classCount];

            //Copy data from the dictionary into an ordered array
            for (int i = 0; i < CruciballLevels.Values.Count; i++)
			{
				cruciballLevels[i] = CruciballLevels[(Class)i];
			}

			PersistentSaveData saveData = new PersistentSaveData(cruciballLevels);

            saveData.Save();
		}
	}
}
