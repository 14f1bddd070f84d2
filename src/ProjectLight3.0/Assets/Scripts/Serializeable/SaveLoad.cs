using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace Calsavia.ProjectLight.Serializable
{
	/// <summary>
	/// This class handles saving and loading for both games and the level.
	/// </summary>
	public class SaveLoad
	{
		private static string M_CURRENTGAMEFILENAME = "SaveData";
		private static string M_CURRENTGAMEFILEEXTENSION = ".LightGame";
		private static string M_CURRENTSETTINGSFILENAME = "ProjectLight.LightConfig";

		public static void SAVEGAME(GameSaveData data, int slot)
		{
			// For example, slot 2 becomes "SaveData2.LightGame".
			SAVEGAME(data, slot, M_CURRENTGAMEFILENAME + slot.ToString() + M_CURRENTGAMEFILEEXTENSION);
		}

		// Save the game save file with the data in it
		private static void SAVEGAME(GameSaveData data, int slot, string filePath)
		{
			// FileMode.Create truncates an existing save, so each save replaces the whole slot
			// file.
			Stream stream = File.Open(filePath, FileMode.Create);
			BinaryFormatter bin = new BinaryFormatter();
			// The binder only takes part in deserialization. Setting it here does not change what
			// gets written.
			bin.Binder = new VersionDeserializationBinder();
			
			bin.Serialize(stream, data);
			stream.Close();

			Debug.Log("Saved data at slot: " + slot);
		}

		public static GameSaveData LOADGAME(int slot)
		{
			return LOADGAME(M_CURRENTGAMEFILENAME + slot.ToString() + M_CURRENTGAMEFILEEXTENSION, slot);
		}

		// Load the game save data
		private static GameSaveData LOADGAME(string filePath, int slot)
		{
			GameSaveData data = new GameSaveData();

			if(File.Exists(filePath))
			{
				using Stream stream = File.Open(filePath, FileMode.Open);
				BinaryFormatter bin = new BinaryFormatter();
				bin.Binder = new VersionDeserializationBinder();
				
				data = (GameSaveData) bin.Deserialize(stream);
				stream.Close();

				Debug.Log("Loaded data from slot: " + slot);

				return data;
			}
			else
			{
				Debug.LogWarning("The game save file at path: " + filePath + " does not exist, creating a new one");
				
				// The public overload rebuilds the path from the slot, so this writes where the
				// file was looked for only when called through LOADGAME(int).
				SAVEGAME(data, slot);
			}

			return data;
		}

		public static bool SAVEEXISTS(int slot)
		{
			// This must build the path the same way as SAVEGAME and LOADGAME, or saved slots will
			// not be found.
			return File.Exists(M_CURRENTGAMEFILENAME + slot.ToString() + M_CURRENTGAMEFILEEXTENSION);
		}

		public static void SAVESETTINGS(SettingsSaveData data)
		{
			SAVESETTINGS(data, M_CURRENTSETTINGSFILENAME);
		}

		// Save the settings of the game
		private static void SAVESETTINGS(SettingsSaveData data, string filePath)
		{
			Stream stream = File.Open(filePath, FileMode.Create);
			BinaryFormatter bin = new BinaryFormatter();
			bin.Binder = new VersionDeserializationBinder();

			bin.Serialize(stream, data);
			stream.Close();

			Debug.Log("Saved settings");
		}

		public static SettingsSaveData LOADSETTINGS()
		{
			// These are the defaults used when no file exists: volumes 1.0, fullscreen on, and -1
			// meaning "not set" for save file, resolution and quality.
			SettingsSaveData data = new SettingsSaveData();

			if(File.Exists(M_CURRENTSETTINGSFILENAME))
			{
				using Stream stream = File.Open(M_CURRENTSETTINGSFILENAME, FileMode.Open);
				BinaryFormatter bin = new BinaryFormatter();
				bin.Binder = new VersionDeserializationBinder();

				data = (SettingsSaveData) bin.Deserialize(stream);
				stream.Close();

				Debug.Log("Loaded settings");

				return data;
			}
			else
			{
				Debug.LogWarning("No settings file found on load command, creating a new one: " + M_CURRENTSETTINGSFILENAME);
				SAVESETTINGS(data);
			}

			return data;
		}

		//Check to see if a file currently exists at the path
		public static bool SAVEEXISTS(string filename)
		{
			return File.Exists(filename);
		}
	}

	/// <summary>
	/// This class sets the binder with SaveLoad to be able to save and load files in different assemblies
	/// </summary>
	public sealed class VersionDeserializationBinder : SerializationBinder
	{
		/// <summary>
		/// Every type in the stream is resolved against the executing assembly, whatever assembly
		/// name was recorded. Only GameSaveData and SettingsSaveData are accepted; anything else,
		/// including empty names, throws.
		/// </summary>
		public override Type BindToType (string assemblyName, string typeName)
		{
			if (!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName))
			{
				Type typeToDeserialize = null;
				
				// Replacing the recorded assembly name lets files written by a build with a
				// different assembly identity still load.
				assemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
				
				// The following line of code returns the type.
				typeToDeserialize = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
				
				if (typeToDeserialize == typeof(GameSaveData) || typeToDeserialize == typeof(SettingsSaveData))
				{
					return typeToDeserialize;
				}
			}
			
			throw new SerializationException("Unexpected type in save data: " + typeName);
		}
	}

	/// <summary>
	/// This class handles saving and loading of important game values such as the current points, current active checkpoints, and souls obtained across the whole game
	/// </summary>
	[Serializable()]
	public class GameSaveData : ISerializable
	{
		public 	int m_CurrentCheckpoint = 0;	// the current checkpoint the player is at
		public int m_HighestCheckpoint = 0;		// this is the highest checkpoint the player is able to select at, but can replay any levels under it
		public int m_SoulsObtained = 0; 		// the souls obtained by the entire player

		public GameSaveData()
		{
		
		}

		/// <summary>
		/// A missing key throws SerializationException, which is logged. Fields read before it keep
		/// their loaded values and the rest keep their defaults. For example, with "soulsobtained"
		/// missing, both checkpoints load and souls stays 0.
		/// </summary>
		public GameSaveData(SerializationInfo info, StreamingContext ctxt)
		{
			try
			{
				m_CurrentCheckpoint = (int) info.GetValue("currentcheckpoint", typeof(int));
				m_HighestCheckpoint = (int) info.GetValue("highestcheckpoint", typeof(int));
				m_SoulsObtained = (int) info.GetValue("soulsobtained", typeof(int));
			}
			catch(SerializationException)
			{
				Debug.LogError("Save file corrupt");
			}
		}

		/// <summary>
		/// The keys must match the deserialization constructor exactly.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			info.AddValue("currentcheckpoint", m_CurrentCheckpoint);
			info.AddValue("highestcheckpoint", m_HighestCheckpoint);
			info.AddValue("soulsobtained", m_SoulsObtained);
		}

		public void Output()
		{
			Debug.Log(m_CurrentCheckpoint.ToString());
		}
	}

	/// <summary>
	/// This class handles the various in game options the player can choose to affect the current game
	/// </summary>
	[Serializable()]
	public class SettingsSaveData : ISerializable
	{
		/// <summary>
		/// -1 means no save file is attached; HasSaveFile checks for &gt;= 0.
		/// </summary>
		public int m_CurrentSaveFile = -1;	// The current save file the player is on
		public float m_MusicVolume = 1.0f;	// The music volume bus
		public float m_SoundVolume = 1.0f;	// The sound volume bus
		public float m_MasterVolume = 1.0f;	// The master volume value
		public int m_Resolution = -1;		// The current resolution being used
		public int m_Quality = -1;			// The current quality setting being used
		public bool m_Fullscreen = true;	// The current screen mode

		public SettingsSaveData()
		{

		}

		/// <summary>
		/// This constructor has no catch, so a missing key makes LOADSETTINGS throw.
		/// </summary>
		public SettingsSaveData(SerializationInfo info, StreamingContext ctxt)
		{
			m_CurrentSaveFile = (int) info.GetValue("currentsavefile", typeof(int));
			m_MusicVolume = (float) info.GetValue("musicvolume", typeof(float));
			m_SoundVolume = (float) info.GetValue("soundvolume", typeof(float));
			m_MasterVolume = (float) info.GetValue("mastervolume", typeof(float));
			m_Resolution = (int) info.GetValue("resolution", typeof(int));
			m_Quality = (int) info.GetValue("quality", typeof(int));
			m_Fullscreen = (bool) info.GetValue("fullscreen", typeof(bool));
		}

		public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			info.AddValue("currentsavefile", m_CurrentSaveFile);
			info.AddValue("musicvolume", m_MusicVolume);
			info.AddValue("soundvolume", m_SoundVolume);
			info.AddValue("mastervolume", m_MasterVolume);
			info.AddValue("resolution", m_Resolution);
			info.AddValue("quality", m_Quality);
			info.AddValue("fullscreen", m_Fullscreen);
		}

		public void Output()
		{
			Debug.Log (m_CurrentSaveFile.ToString() + " " + m_MusicVolume.ToString() + " " + m_SoundVolume.ToString() + " " + m_MasterVolume.ToString() + " "
				+ m_Resolution.ToString() + " " + m_Quality.ToString() + " " + m_Fullscreen.ToString());
		}

		// Check if the settings currently have a save file attached
		public bool HasSaveFile()
		{
			return m_CurrentSaveFile >= 0;
		}

		// Check if the current settings has a resolution forced
		public bool HasSetResolution()
		{
			return m_Resolution >= 0;
		}
		
		// Check if the current settings has a forced quality
		public bool HasSetQuality()
		{
			return m_Quality >= 0;
		}
	}
}
