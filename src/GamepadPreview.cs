/*
 * Serializable data giving a named sound effect its list of path-and-volume resources.
 */
using System.Collections.Generic;

[System.Serializable]
public class SoundResource
{
	public string Path;
	public float Volume;
}

[System.Serializable]
public class SoundEffect
{	
	public string Name;
	public List<SoundResource> Resources;
}
