using UnityEngine;

/// @class MainMenuPanel
/// @brief Script for main menu panel.
///
/// 
[RequireComponent(typeof(UIPanel))]
public class MainMenuPanel : VALVAVELBehaviour
{
	/// <summary>
	/// Main menu panel; UpdateGUI is called by message when the panel opens.
	/// </summary>
	public UIButton leaderboardButton;

#region MainMenu implementation

	/// @brief Updates the GUI.
    private void UpdateGUI()
    {
        // Joystick settings for both slots are applied for character selection.
        PlayerInputManager.HandleCustomUnityJoystickSettings(0);    // needed for character selection
        PlayerInputManager.HandleCustomUnityJoystickSettings(1);    // needed for character selection

        // The leaderboard button is always disabled here.
        leaderboardButton.isEnabled = false;
    }
	
#endregion

}
