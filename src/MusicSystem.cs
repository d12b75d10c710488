using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


/// Keep an instance of this object in your boot scene to play music i nyour game
/// Configure the names, paths, volumes, and other attributes by hitting Tools ► Configure Music ►
[RequireComponent(typeof(PersistentObject), typeof(AudioSource))]
public class MusicSystem : Singleton<MusicSystem>
{
	const string FILES_PATH = "Files/";
	const string VOLUME_KEY = "MusicSystem.volume";
	
	// The MonoBehavior class handles some of the input/output of the music configuration
	#region MonoBehavior Assets
	
	public List<MusicTrack> Tracks;
	
	[Serializable]
	public class MusicTrack
	{
		public string Name;
		public string Path;
		public float Volume;
	}
	
	#endregion
		
	#region Globals
	
	private float _volume;
	public float globalVolume {
		get { return _volume; }
		set
		{
			_volume = value;
			// When no track is playing, only the stored value changes; the next Play uses it.
			if (null != audio && currMusicTrack != null)
			{
				audio.volume = currMusicTrack.Volume * _volume;
			}
			
			VALVAVELStore.SetFloat(VOLUME_KEY, _volume);
			// Saves on every set, so a slider dragged each frame writes to storage each frame.
			VALVAVELStore.Save();
		}
	}
	
	private void Awake()
	{
		if(SingletonFailure())
			return;
		
		// Defaults to 0.75 on first run.
		_volume = VALVAVELStore.GetFloat(VOLUME_KEY, 0.75f);
	}
	
	#endregion
	
	
	// Playback implementation
	#region Playback
	
	private MusicTrack currMusicTrack;
	public string currTrackName { get; private set; }
	private string _curPlayingResource = string.Empty;


	/// Play something from this music system with this method. 
	public void Play(string trackName)
	{
		// Looks the track up by Name; with duplicate names the first one wins.
		currMusicTrack = Tracks.FirstOrDefault(x => x.Name == trackName);
		if(currMusicTrack == null)
		{
			Debug.LogWarning("Something tried to play a music track named '" + trackName + "', but there is no music with this name.");
			return;
		}
		
		// if we only tried to play a new track with the same sound file, 
		// don't reload it or restart it. bail now.
		if (_curPlayingResource == currMusicTrack.Path)
		{
		    return;
		}
		
		// Recorded before the load succeeds, so after a failed load a retry with the same path
		// returns early and plays nothing.
		_curPlayingResource = currMusicTrack.Path;
		
		AudioClip clip = Resources.Load(FILES_PATH + currMusicTrack.Path, typeof(AudioClip)) as AudioClip;
		if (clip == null)
		{
			UnityTool.Fail("There is no music at path 'Resources/Audio/Files/" + currMusicTrack.Path + "'.", null);
			return;
		}
		
		currTrackName = trackName;
		audio.Stop();
		audio.clip = clip;
		audio.loop = true;
		// Final volume is track volume times global; e.g. 0.8 × 0.75 = 0.6.
		audio.volume = currMusicTrack.Volume * _volume;
		audio.Play();
	}
	
	public void Stop()
	{
		audio.Stop();
		_curPlayingResource = string.Empty;
	}
	
	#endregion
}
