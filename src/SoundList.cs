using System;
using System.Collections.Generic;
using System.IO;
using JsonFx.Json;
using UnityEngine;

/// This class represents all of the combinations of files matching sound names and volumes 
/// this game will utilize. Make calls to SoundSystem like Singleton<SoundSystem>.
/// GetInstance.Play("SoundName") to play things here.
[Serializable]
public class SoundList
{
	const string SOUNDLIST_PATH    = "/Audio/Resources/";
	const string SOUNDLIST_NAME    = "soundlist.json";
	const string SOUNDLIST_EXT     = ".txt";

	public List<SoundEffect> SoundEffects;
	
	// For releases
	public static SoundList Load()
	{
		// Can't use System.IO to read project folder files (folders are packaged/renamed).
		TextAsset text = Resources.Load(SOUNDLIST_NAME) as TextAsset;
		
		// Throws if the asset is missing, because text is null.
		JsonDataReader reader = new JsonDataReader(new JsonReaderSettings());
		StringReader sr = new StringReader(text.text);		
		
		return reader.Deserialize(sr, typeof(SoundList)) as SoundList;
	}
	
	// For development
	public void SerializeFromEditor()
	{
        // Writes into the project's Assets folder, so it only works in the editor, not in a built
        // player.
        string file = Application.dataPath + SOUNDLIST_PATH + SOUNDLIST_NAME + SOUNDLIST_EXT;
        
		JsonWriterSettings wSettings = new JsonWriterSettings();
		wSettings.PrettyPrint = true;
		wSettings.Tab = "  ";
		
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		JsonDataWriter writer = new JsonDataWriter(wSettings);
		
		writer.Serialize(new StringWriter(sb), this);
		
		// false overwrites any existing file instead of appending to it.
		using (StreamWriter outfile = new StreamWriter(file, false))
		{
		    outfile.Write(sb.ToString());
		}
		
		Debug.Log("Sound list saved to " + file);
	}
}
