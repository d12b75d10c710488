using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

using JsonFx.Json;

using UnityEngine;

/// <summary>
/// Loads a JSON settings document from the local cache or the bundled defaults, then fetches a
/// fresh copy from the web.
/// </summary>
public class CloudSettings : VALVAVELBehaviour {
	public delegate void ProcessParsedObject(object parsedData);
	
	// the location the settings documents are served from
	private const string bucket = "https://settings.example/game";
	
	//a unique name for each type of Json document we will want
	//capitalization is significant
	public string fileName;
	
	//the default settings
	//used for playing the first time without internet or
	//if we are closed to releasing and are tampered with
	public TextAsset defaultSettings;
	
	//used to send filled objects back to the caller
	//the caller knows more specifics of what he wants done
	private ProcessParsedObject onProcess;
	
	/// <summary>
	/// Resuming the app runs the load again so the web copy is fetched again.
	/// </summary>
	void OnApplicationPause(bool paused) {
		if (!paused) DoProcessingPass();
	}
	
	public void ProcessSettings(ProcessParsedObject onProcessParsedObject) {
		this.onProcess = onProcessParsedObject;
		this.DoProcessingPass();
	}
	
	void DoProcessingPass() {
		// The cache file is named by release only, so d.080 and d.081 share one file; a revision
		// change deletes it first.
		if (Singleton<Revisioning>.GetInstance.revisionChanged) {
			this.ClearCache();
		}
		// The cached or default settings are handed on at once, and the web copy follows later, so
		// onProcess can run twice per pass.
		this.LoadCache();
		this.StartCoroutine(this.LoadWeb());
	}
	
	void ClearCache() {
		File.Delete(this.BuildFile());
	}
	
	void LoadCache() {
		string file = this.BuildFile();
		if (!File.Exists(file)) {
			ProcessString(this.defaultSettings.text);
			return;
		}
		
		//load file and process
		
		StreamReader sr = File.OpenText(file);
		string jsonText = sr.ReadToEnd();
		sr.Close();
		
		//now compare the signature
		string sigGiven = PlayerPrefs.GetString(this.SigKey());
		
		// With no stored signature, the cached file is used without a check.
		if (string.IsNullOrEmpty(sigGiven)) {
			ProcessString(jsonText);
			return;
		}
		
		string sigCalc = this.Signature(jsonText);
		if (sigGiven == sigCalc) {
			ProcessString(jsonText);
			return;
		}
		
		// A signature mismatch falls back to the bundled defaults.
		ProcessString(this.defaultSettings.text);
	}
	
	void SaveCache(string jsonText) {
		string file = this.BuildFile();
		
		PlayerPrefs.SetString(this.SigKey(),this.Signature(jsonText));
		
		StreamWriter writer = File.CreateText(file);
		writer.Write(jsonText);
		writer.Close();
	}
	
	IEnumerator LoadWeb() {
		string url = this.BuildURL();
		WWW www = new WWW(url);
		yield return www; 
		
		// On a web error, nothing is saved and the settings already processed stay in effect.
		if (www.error != null) {
			yield break;
		} 
		
		this.ProcessString(www.text);
		this.SaveCache(www.text);
	}
	
	string BuildURL() {
		string build = "" + Globals.buildPlatformTarget;             //android, iphone4, etc
		string pattern = Singleton<Revisioning>.GetInstance.currRevision; //ex. d.080
		// currRevision must contain a '.'; otherwise Substring gets -1 and throws.
		int iAt = pattern.LastIndexOf('.');                                 //ex. .080
		string release = pattern.Substring(0,iAt);                          //ex. d
		
		//this is the logic that determines the path
		string path = CloudSettings.bucket + '/' +  build + '/' + release + '/' + this.fileName;
		// Example: bucket/GooglePlayGT/d/fileName.
		return path;
	}
	
	string BuildFile() {
		string pattern = Singleton<Revisioning>.GetInstance.currRevision; //ex. d.080
		int iAt = pattern.LastIndexOf ('.');                             //ex. .080
		string release = pattern.Substring(0,iAt);                       //ex. d
		
		// Example: persistentDataPath/d-fileName.
		string path = Application.persistentDataPath + '/' + release + '-'
						+ this.fileName;
		
		return path;
	}
	
	void ProcessString(string jsonText) {
		object parsedString = JsonReader.Deserialize(jsonText);
		if (this.onProcess != null) {
			this.onProcess.Invoke(parsedString);
		}
	}
	
	string Signature(string jsonText) {
		// Lowercase hex MD5 of the UTF-8 text, 32 characters.
		HashAlgorithm ha = new MD5CryptoServiceProvider();
		byte[] bytes = new UTF8Encoding().GetBytes(jsonText);
		bytes = ha.ComputeHash(bytes);
		StringBuilder sb = new StringBuilder();
		foreach (byte b in bytes) {
			sb.Append(b.ToString("x2").ToLower());
		}
		string result = sb.ToString();
		return result;
	}
	
	string SigKey() {
		// One PlayerPrefs key per fileName, so each document keeps its own signature.
		return "CloudSettings.SigKey:" + this.fileName;
	}


	public void InterpretParsed(object parsedData) {
		
	}
} // -- class
