/*
 * Generic save-data base that stores a concrete subclass T in PlayerPrefs, a binary file or a JSON
 * text file, or hands it to Game.SaveLoader, depending on StorageType. Load replaces missing or
 * undeserializable data with a fresh default instance and saves it at once. Creation and
 * successful loads both call InitializeDefaults afterwards, so subclasses can adjust state after
 * deserialization.
 */
using System;
using System.IO;
using UnityEngine;

namespace WandWars
{
	/// <summary>
	/// The self-referencing constraint lets the static factories return the concrete subclass type,
	/// and new() lets them build fresh instances.
	/// </summary>
	[Serializable]
	public abstract class SaveFile<T> where T : SaveFile<T>, new()
	{
		/// <summary>
		/// Path and StorageType are marked NonSerialized, so Load sets them again after each
		/// deserialization.
		/// </summary>
		[NonSerialized]
		public SaveFileStorageType StorageType;

		[NonSerialized]
		public string Path;

		protected SaveFile()
		{
		}

		/// <summary>
		/// Builds an in-memory instance routed to the Custom storage type but writes nothing; Save
		/// must be called to persist it.
		/// </summary>
		public static T Create(string path)
		{
			T saveFile = new T();
			saveFile.Path = path;
			saveFile.StorageType = SaveFileStorageType.Custom;
			saveFile.InitializeDefaults();
			return saveFile;
		}

		public static T Load(string path, SaveFileStorageType storageType)
		{
			T saveFile = null;
			// PlayerPrefs is tested before File.Exists because its path is a preference key, not a
			// file path.
			if (storageType == SaveFileStorageType.PlayerPrefs)
			{
				string data = PlayerPrefs.GetString(path);
				if (string.IsNullOrEmpty(data))
				{
					saveFile = CreateAndSave(path, storageType);
				}
				else
				{
					// Any exception while deserializing discards the stored data: a new default
					// instance is saved over it under the same key or path.
					try
					{
						saveFile = DataSerializer.Deserialize<T>(data);
						saveFile.Path = path;
						saveFile.StorageType = storageType;
						saveFile.InitializeDefaults();
					}
					catch
					{
						saveFile = CreateAndSave(path, storageType);
					}
				}
			}
			else if (!File.Exists(path))
			{
				saveFile = CreateAndSave(path, storageType);
			}
			else if (storageType == SaveFileStorageType.Binary)
			{
				try
				{
					saveFile = DataSerializer.DeserializeFromBytes<T>(File.ReadAllBytes(path));
					saveFile.Path = path;
					saveFile.StorageType = storageType;
					saveFile.InitializeDefaults();
				}
				catch
				{
					saveFile = CreateAndSave(path, storageType);
				}
			}
			else if (storageType == SaveFileStorageType.JSON)
			{
				try
				{
					saveFile = DataSerializer.Deserialize<T>(File.ReadAllText(path));
					saveFile.Path = path;
					saveFile.StorageType = storageType;
					saveFile.InitializeDefaults();
				}
				catch
				{
					saveFile = CreateAndSave(path, storageType);
				}
			}
			return saveFile;
		}

		private static T CreateAndSave(string path, SaveFileStorageType storageType)
		{
			T saveFile = new T();
			saveFile.Path = path;
			saveFile.StorageType = storageType;
			saveFile.InitializeDefaults();
			saveFile.Save();
			return saveFile;
		}

		public void Save()
		{
			if (StorageType == SaveFileStorageType.PlayerPrefs)
			{
				// PlayerPrefs.Save flushes the preference right away instead of leaving it to the
				// engine.
				PlayerPrefs.SetString(Path, DataSerializer.Serialize<T>(this, false));
				PlayerPrefs.Save();
			}
			else if (StorageType == SaveFileStorageType.Binary)
			{
				File.WriteAllBytes(Path, DataSerializer.SerializeToBytes(this));
			}
			else if (StorageType == SaveFileStorageType.JSON)
			{
				File.WriteAllText(Path, DataSerializer.Serialize<T>(this, true));
			}
			else if (StorageType == SaveFileStorageType.Custom)
			{
				Game.SaveLoader.Save<T>(this);
			}
		}

		public virtual void InitializeDefaults()
		{
		}
	}
}
