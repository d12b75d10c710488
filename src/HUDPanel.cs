///@file HUDPanel.cs

using UnityEngine;

/// <summary>
/// Scene singleton for the in-game HUD: lives, gems, touch controls and tooltips.
/// </summary>
public class HUDPanel : Singleton<HUDPanel>
{

    #region Inspector Fields

    /// The Sprite of Casey's Face.
    public UISprite spriteLives;

    /// The Label contains the number of lives to the right of the face sprite.
    public UILabel labelLives;

    /// Existing Token (not buffered) collected this run.
    public UILabel LabelLevelGems;

    /// Summup buffered tokens
    public UILabel LabelBankGems;

    public HUDTouchControlsPanel touchControls;

    public UIFilledSprite flashlightSprite;

    public ToolTipContainer toolTipPrefab;
    public UIAnchor toolTipMount;
    public Localization toolTipLocalization;

    #endregion

    #region Unity lifecyle

    void Awake()
    {
        // A duplicate HUD stops here and does no further setup.
        if (SingletonFailure())
        {
            return;
        }
    }

	#endregion
	
	#region Public methods

	/// @brief Resets the HUD state for the current character.
	/// Used after a re-spawn, when the HUD has not been destroyed.
	///		
	public void ResetState()
	{
		// Face icon first, so a dead lives count can still override it with the dead face
		// afterwards.
		ShowCurrPlayerIndicator();
		UpdateLivesCount();
	}

    /// @brief Updates the lives count.
    ///
    /// Updates the text label with Casey's lives count.
    public void UpdateLivesCount()
    {
        ActorCasey casey = ActorCasey.currInstance;

        // No current Casey instance leaves the label unchanged.
        if (null == casey)
        {
            return;
        }

        int numLives = casey.Lives;

        // Lives at or below zero show the dead face and clamp the count to 0, so -1 displays as "x
        // 0".
        if (numLives <= 0)
        {
			spriteLives.spriteName = "CaseyFaceDead";
            numLives = 0;
        }
        else if (spriteLives.spriteName == "CaseyFaceDead")
        {
            // Back to life (a bronze ankh): the live face of the active hero again.
            spriteLives.spriteName = "CaseyFace";
            ShowCurrPlayerIndicator();
        }

        labelLives.text = "x " + numLives;

    }

    /// @brief Display an indicator of which player is active.
    ///
    /// This is a simple icon switch if there is either a Casey or a Sphynx
    public void ShowCurrPlayerIndicator()
    {
        if (PlayerInputManager.Instance == null)
        {
            return;
        }

        // With two players the face icon is left as it is; otherwise it follows the active
        // character, showing the Sphynx face when it has no ActorCasey.
        if (PlayerInputManager.Instance.NumberOfPlayers != 2 && PlayerInputManager.Instance.ActiveChar != null)
        {
            // set lives display to face that is active character
            ActorCasey casey = PlayerInputManager.Instance.ActiveChar.GetComponent<ActorCasey>();
            spriteLives.spriteName = casey == null ? "SphynxFace" : "CaseyFace";
        }
    }


    public ToolTipContainer CreateToolTip(string toolTipKey, string useIcon)
    {
        // The tooltip is parented under the mount and its scale reset to one, since reparenting
        // alone can leave a changed scale.
        ToolTipContainer toolTip = Instantiate(toolTipPrefab) as ToolTipContainer;
        toolTip.transform.parent = toolTipMount.transform;
        toolTip.transform.localScale = Vector3.one;
        toolTip.Localize(toolTipKey, toolTipLocalization);
        toolTip.SetUseIcon(useIcon);
        return toolTip;
    }

    #endregion

    #region Flashlight

    /// The gauge fills with the power left: white while the light is on, grey while it is off and
    /// red while it is spent and recharging.
    public void SetFlashlight(bool lightIsOn, bool lightIsSpent, float powerPercentage)
    {
        flashlightSprite.fillAmount = powerPercentage;
        flashlightSprite.color = lightIsSpent ? Color.red : lightIsOn ? Color.white : Color.grey;
    }

    #endregion Flashlight

    /// The flashlight gauge shows once the equipped flashlight is available.
    public void SetPlayerUsing(UsableItem item, QuipActor actor)
    {
        Flashlight flashlight = item as Flashlight;
        if (null != flashlight)
        {
            NGUITools.SetActive(flashlightSprite.gameObject, flashlight.isAvailable);
        }
    }
}
