using UnityEngine;
using System.Collections.Generic;
using JsonFx.Json;

/// <summary>
/// Builds and scrolls the credits. Start parses the JSON text as an array of objects, each with
/// "line" and "type" keys, makes one line per entry under the grid, and repositions the grid.
/// StartPlaying moves the grid to minus half the clip height, and Update keeps moving it up.
/// </summary>
public class CreditsPanel : VALVAVELBehaviour {
	public TextAsset creditSource;
	public UIGrid scrollRoot;
	public GameObject linePrefab;
	public float scrollPixelsPerSecond = 70f;
	public UIPanel window;
	
	int numLines;
	
	void Start () {
        string sourcejson = creditSource.text;
		object[] data = JsonReader.Deserialize(sourcejson) as object[];
		foreach(Dictionary<string, object> line in data)
		{
			GameObject tLine = Instantiate(linePrefab,new Vector3(0,0,0),Quaternion.identity) as GameObject;
			CredistLine comp = tLine.GetComponent<CredistLine>();
			comp.SetText(line["line"].ToString(),line["type"].ToString());
			numLines++;
			tLine.transform.parent = scrollRoot.transform;
			tLine.transform.localScale = Vector3.one;
		}
		scrollRoot.Reposition();
	}

	/// <summary>
	/// Resets position/activity of credits.
	/// </summary>
	public void StartPlaying()
	{
		Vector3 tLoc = scrollRoot.transform.localPosition;
		// For example, a clip window 600 high puts the grid at y = -300.
		tLoc.y = window.clipRange.w/(-2f);
		scrollRoot.transform.localPosition = tLoc;
	}
	
	void Update () {
		// Scrolling runs every frame while enabled, whether or not StartPlaying was called; at 70
		// per second, a 0.02 s frame moves 1.4 units.
		float scrollDistance = Time.deltaTime * scrollPixelsPerSecond;
		Vector3 tLoc = scrollRoot.transform.localPosition;
		tLoc.y += scrollDistance;
		scrollRoot.transform.localPosition = tLoc;
	}
}
