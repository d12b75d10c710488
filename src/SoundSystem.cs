using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// Keep an instance of this object in your boot scene to play sounds in your game by
/// making calls to Singleton<SoundSystem>.GetInstance.Play("nameOfSoundHere").
/// Configure the names, paths, volumes, and other attributes by hitting Tools ► Configure Sounds ► 
public class SoundSystem : Singleton<SoundSystem>
{
	private class AudioClipAndVolume
	{
		public AudioClip clip;
		public float volume;
	}
	
    private class LoopingSound
    {
		public float originalVolume;
		public AudioSource source;
    }

	const string FILES_PATH = "Files/";
	const string VOLUME_KEY = "SoundSystem.volume";
	
	public AudioSource SoundSource;
	
	private SoundList _soundList;
	
	private float _volume;
	
	private bool _muted;
	
	private Dictionary<string, AudioClip> _loadedSounds;
    private Dictionary<string, LoopingSound> _loopingSounds;

	#region Initializing
	
    private void Awake()
	{
		if(SingletonFailure())
			return;
		
		_volume = VALVAVELStore.GetFloat(VOLUME_KEY, 0.75f);

		_soundList     = SoundList.Load();
		_loadedSounds  = new Dictionary<string, AudioClip>();
	    _loopingSounds = new Dictionary<string, LoopingSound>();
	}
	
	private AudioClipAndVolume getClipFromSoundName(string name)
	{
		// Does this have this sound?
		if(!_soundList.SoundEffects.Any(x => x.Name == name))
		{
        	Debug.LogWarning("Something tried to play a sound named '" + name + "', but there are no sounds with this name.");
			return null;
		}
		
		// Ok we have it. Got a resource for it?
		SoundEffect gotSound = _soundList.SoundEffects.First(x => x.Name == name );
		// An empty Resources list logs a warning and plays nothing.
		if (gotSound.Resources.Count == 0)
		{
			Debug.LogWarning("The sound named '" + name + "' is not bound to any files.");
			return null;
		}
		
		// We have it, cool. But which to choose (it has a list of 1+ resources, 
		// pick a random one)?
		SoundResource randomResource = gotSound.Resources[Random.Range(0, gotSound.Resources.Count)];

        // Yes. Load it (if not loaded)
		if (!_loadedSounds.ContainsKey(randomResource.Path))
		{
			AudioClip clip = Resources.Load(FILES_PATH + randomResource.Path, typeof(AudioClip)) as AudioClip;
			if (clip == null)
			{
                UnityTool.Fail("There is no sound at path 'Audio/Resources/Files/" + randomResource.Path + "'.", null);
				return null;
			}
			
			_loadedSounds.Add(randomResource.Path, clip);
		}

        return new AudioClipAndVolume { 
            clip = _loadedSounds[randomResource.Path], 
            volume = randomResource.Volume 
        };
	}
	
	#endregion
	
	#region Global Volume Control

	public float globalVolume { 
        get { return _volume; } 
        set
        {
            _volume = value;
            updateVolumeInLoops();
			VALVAVELStore.SetFloat(VOLUME_KEY, _volume);
			VALVAVELStore.Save();
        }
    }
	
	#endregion

	#region Mute
	
	public void Mute(bool muted)
	{
		if (_muted == muted)
		{
			return;
		}
		
		_muted = muted;
		
		updateVolumeInLoops();
	}
	
	private void updateVolumeInLoops()
	{
		foreach (LoopingSound loop in _loopingSounds.Values)
		{
			// Muting sets a loop to 0 without losing originalVolume, so unmuting restores it.
			loop.source.volume = _muted ? 0 : loop.originalVolume * globalVolume;
		}
	}
	
	#endregion
	
	#region Playback

	/// Pass in a name string 
    public void Play(string name)
    {
		// A one-shot started while muted is dropped, not queued.
		if (_muted || string.IsNullOrEmpty(name))
		{
			return;
		}
		
		AudioClipAndVolume toPlay = getClipFromSoundName(name);
		if (toPlay != null)
		{
			SoundSource.PlayOneShot(toPlay.clip, toPlay.volume * globalVolume);
		}
    }
    
    public void PlayLoop(string name)
    {
		if (string.IsNullOrEmpty(name))
		{
			return;
		}
		
		// Only one loop per sound name; repeated calls do nothing.
		if (_loopingSounds.ContainsKey(name))
		{
			return;
		}
		
		AudioClipAndVolume toPlay = getClipFromSoundName(name);
		if (toPlay == null)
		{
			return;
		}
		
		// Each loop gets its own copy of SoundSource so it can be stopped and destroyed
		// separately.
		AudioSource newSource = (GameObject.Instantiate(SoundSource.gameObject) as GameObject).GetComponent<AudioSource>();
        newSource.clip = toPlay.clip;
		newSource.loop = true;
		newSource.volume = _muted ? 0 : toPlay.volume * globalVolume;
        newSource.Play();
        
        // originalVolume is the resource's own volume; globalVolume and muting are applied on top.
        _loopingSounds.Add(name, new LoopingSound { source = newSource, originalVolume = toPlay.volume });        
    }
    
    public void StopLoop(string name)
    {
		if (string.IsNullOrEmpty(name))
		{
			return;
		}
		
		if (!_loopingSounds.ContainsKey(name))
		{
			return;
		}
		
		LoopingSound loop = _loopingSounds[name];
		loop.source.Stop();
		// The copied object is destroyed along with the source, so the entry must not be used
		// after this.
		GameObject.Destroy(loop.source.gameObject);

		_loopingSounds.Remove(name);
    }
    
	// CURATOR WARNING
    // at scene start, or a designated time, this the list of looping sounds and call this.
    public void StopAllLoops()
    {
        foreach (LoopingSound source in _loopingSounds.Values)
        {
            source.source.Stop();
            GameObject.Destroy(source.source.gameObject);
        }
        
        _loopingSounds.Clear();
    }
    
	// Only called from UI editor tools
	public void PreviewResourceFromDisk(SoundResource resource)
	{
		// Only warns; preview still plays during play mode.
		if (Application.isPlaying)
		{
			Debug.LogWarning("SoundSystem.PreviewResourceFromDisk call occurred while the game was running.");
		}
		
        if(SoundSource == null)
        {
			Debug.LogError("Must set SoundSource before previewing sounds.");
			return;
		}

        AudioClip clip = Resources.Load(FILES_PATH + resource.Path, typeof(AudioClip)) as AudioClip;
        if(clip == null)
        {
			Debug.LogError("Sound '" + resource.Path + "' could not loaded for preview.");
			return;
		}
		
		// Plays at the resource volume without the global volume, so previews ignore the player's
		// setting.
		SoundSource.PlayOneShot( clip, resource.Volume );
	}

	#endregion
	
	
}
