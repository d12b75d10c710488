using UnityEngine;

/// @class OptionsPanel
/// @brief Script for options menu panel.
///
/// 
public class OptionsPanel : VALVAVELBehaviour
{
    public const string DESIRED_PLAYERS_KEY = "OptionsPanel.DESIRED_PLAYERS_KEY";

	[SoundName]
    public string SliderSound;
    public UISlider soundSlider;
    public UISlider musicSlider;
    public UICheckbox tutorialCheckbox;
    public UICheckbox multiplayerCheckbox;
    public UIButton creditsButton;

    /// <summary>
    /// False until UpdateGUI has filled the controls, so callbacks fired by setting slider and
    /// checkbox values do not write settings back or play sounds.
    /// </summary>
    private bool sane = false;
	
#region Options implementation

	/// @brief Updates the GUI.
	///
	/// Pulls data from ProgressController to update all GUI elements.
    private void UpdateGUI()
    {
		// Update shared audio settings
        soundSlider.sliderValue = Singleton<SoundSystem>.GetInstance.globalVolume;
        musicSlider.sliderValue = Singleton<MusicSystem>.GetInstance.globalVolume;

        // Update tutorial settings
        ProgressManager progress = Singleton<ProgressManager>.GetInstance;
        // Tutorials count as on only when neither tutorial has been seen.
        bool atlasSeen = progress.GetPermanentProgressValue(ProgressCode.AtlasSeen) == 1;
        bool touchSeen = progress.GetPermanentProgressValue(ProgressCode.TouchSeen) == 1;
        bool allSeen = atlasSeen || touchSeen;
        tutorialCheckbox.isChecked = !allSeen;

        // Update co-op settings
        int desiredPlayers = PlayerPrefs.GetInt(DESIRED_PLAYERS_KEY, 1);
        multiplayerCheckbox.isChecked = (desiredPlayers == 2);

        sane = true;
        
        // credits implemented in level maps, but must be displayed from title screen only
        creditsButton.gameObject.SetActive(Time.timeScale > 0.1f); 
    }
	
	/// @brief Handles the OnSoundChange
	///
	/// @param volume New volume value
	void OnSoundChange(float volume)
    {
        if (sane)
        {
            Singleton<SoundSystem>.GetInstance.globalVolume = volume;
            Singleton<SoundSystem>.GetInstance.Play(SliderSound);
        }
    }

    /// @brief Handles the OnMusicChange
    ///
    /// @param volume New volume value
    void OnMusicChange(float volume)
    {
        if (sane)
        {
            Singleton<MusicSystem>.GetInstance.globalVolume = volume;
            Singleton<SoundSystem>.GetInstance.Play(SliderSound);
        }
    }

    void EnableTutorials(bool enable)
    {
        if(sane)
        {
            ProgressManager progress = Singleton<ProgressManager>.GetInstance;

            // Both tutorial flags are set together so the checkbox reading in UpdateGUI stays
            // consistent.
            progress.SetPermanentProgressValue(ProgressCode.AtlasSeen, enable ? 0 : 1);
            progress.SetPermanentProgressValue(ProgressCode.TouchSeen, enable ? 0 : 1);

            progress.SaveProgress();
        }
    }
    
    void EnableMultiplayer(bool enable)
    {
        if(sane)
        {
            // Stored in PlayerPrefs so the player count survives restarts.
            PlayerInputManager.DesiredNumberOfPlayers = enable ? 2 : 1;
            PlayerPrefs.SetInt(DESIRED_PLAYERS_KEY, PlayerInputManager.DesiredNumberOfPlayers);
        }
    }
	
#endregion	

}
