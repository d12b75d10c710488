using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#region Useful External Links
// http://docs.unity3d.com/ScriptReference/Input.GetJoystickNames.html
// http://docs.unity3d.com/Manual/ConventionalGameInput.html
// http://docs.unity3d.com/Manual/class-InputManager.html
#endregion

public sealed class PlayerInputManager : VALVAVELBehaviour
{
    public static int DesiredNumberOfPlayers = 1;

    public const int SINGLEPLAYER = 1, MULTIPLAYER = 2;

    private GameObject _casey, _sphynx;

    /// <summary>
    /// Used to store and process pairings of gamepad types and their respected index
    /// </summary>
    public class GamepadTypes
    {
        /// <summary>
        /// Order is Green Throttle, then Unity joysticks, then touch. Entry 0 goes to player one
        /// and entry 1 to player two.
        /// </summary>
        public List<KeyValuePair<Type, int>> TypeIndexPairs = new List<KeyValuePair<Type, int>>();
    }

    public event EventHandler OnCharacterSwap;

    public GamepadTypes Gamepads
    {
        get;
        private set;
    }

    public bool UsingTouchScreen { get; set; }

    public int NumberOfPlayers
    {
        get; private set;
    }

    public GameObject ActiveChar
    {
        get; private set;
    }

    public GameObject InactiveChar
    {
        get
        {
            return ActiveChar == _casey ? _sphynx : _casey;
        }
    }

	public int CountControllers()
	{
		return CountControllers_GT() + CountControllers_UnityJoystick() + CountControllers_Touch();
	}
	public static int CountControllers_GT()
	{
		if(!Globals.useGT) return 0;
		if(!(GreenThrottle.Instance.isServiceActive)) return 0;
	    int n=0;
		// Counts every connected slot, as the gamepad list adds each one.
		for(int i=0; i<4; ++i) if(GreenThrottle.Instance.connectedState[i]) ++n;
		return n;
	}
	public static int CountControllers_UnityJoystick()
	{
		return Input.GetJoystickNames().Count();
	}
    public int CountControllers_Touch()
    {
        return UsingTouchScreen ? 1 : 0;
    }

    GameObject _flyModeObject;


    public bool FlyMode
    {
        get
        {
            return _flyModeObject != null;
        }
		set
		{
			// Returning on no change keeps the tap and swipe handlers from being added twice.
			if(FlyMode == value) { return; }
			if(value)
			{
				_flyModeObject = new GameObject();			
				_flyModeObject.transform.position = ActiveChar.transform.position;
				GameCameraTarget camTarget = _flyModeObject.AddComponent<GameCameraTarget>() as GameCameraTarget;
				_flyModeObject.AddComponent<TouchGestureReader>();
				camTarget.Enabled = true;
				camTarget.CameraDistance = 30;
				Singleton<GameCamera>.GetInstance.SetBaseController(null);
				TouchGestureReader.OnDoubleTap += FlyMode_TouchGestureReader_OnTap;
				TouchGestureReader.OnSwipe += FlyMode_TouchGestureReader_OnSwipe;
				// Both heroes lose input and camera focus, so only the fly object steers the
				// camera.
				ActiveChar.GetComponent<GamepadMonitor>().Enabled = false;
				ActiveChar.GetComponent<GameCameraTarget>().Enabled = false;
				InactiveChar.GetComponent<GamepadMonitor>().Enabled = false;
				InactiveChar.GetComponent<GameCameraTarget>().Enabled = false;
			}
			else
			{
				UnityEngine.Object.Destroy(_flyModeObject);
				_flyModeObject = null;
				TouchGestureReader.OnDoubleTap -= FlyMode_TouchGestureReader_OnTap;
				TouchGestureReader.OnSwipe -= FlyMode_TouchGestureReader_OnSwipe;
				ActiveChar.GetComponent<GamepadMonitor>().Enabled = true;
				ActiveChar.GetComponent<GameCameraTarget>().Enabled = true;
				// The other hero gets input back only in two-player mode.
				InactiveChar.GetComponent<GamepadMonitor>().Enabled = NumberOfPlayers==2;
				InactiveChar.GetComponent<GameCameraTarget>().Enabled = NumberOfPlayers==2;
			}
		}
	}

	void FlyMode_TouchGestureReader_OnTap(Vector2 screenLocation)
	{
		// Taps are ignored while time is nearly stopped, below a scale of 0.1.
		if(Time.timeScale < 0.1f) { return; }
		Transform c = GameObject.Find("Casey").transform;
		Camera cam = Camera.mainCamera;;
		float screenX = screenLocation.x;
		float screenY = screenLocation.y;
        var p = Camera.main.transform.position;
        // Depth -p.z puts the point on the z = 0 plane for a camera looking along +z. A camera at
        // z = -30 gives depth 30.
        Vector3 newPos = cam.ScreenToWorldPoint(new Vector3(screenX,screenY, -p.z));
		GameObject.Find("Sphynx").transform.position = newPos;
		c.position = newPos;
		// A teleport also ends fly mode, which restores the heroes' controls.
		FlyMode = false;
		
	}

	void FlyMode_TouchGestureReader_OnSwipe(Vector2 start, Vector2 finish)
	{
		// Moves against the swipe by 1/20 of its pixels, so a 200-pixel swipe right moves the view
		// 10 units left.
		_flyModeObject.transform.Translate((start-finish)/20f);
	}
	
    #region Protected Methods

    private void Awake()
    {
        // Only one instance may exist. An extra one removes just this component at once and sets
        // nothing.
        if (FindObjectsOfType(typeof(PlayerInputManager)).Length > 1)
        {
            Debug.LogWarning("More than one PlayerInputManager exists in the scene! Please remove any extra instances of this component.");
            DestroyImmediate(this);
        }
        else
        {
            Instance = this;

            _casey = GameObject.Find("Casey");
            _sphynx = GameObject.Find("Sphynx");

            ActiveChar = _sphynx;

            // Setup the default control mode
            DesiredNumberOfPlayers = PlayerPrefs.GetInt("OptionsPanel.DESIRED_PLAYERS_KEY", 1);
        }
    }

    public static PlayerInputManager Instance { get; private set; }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
        // The gesture events are static, so fly mode's handlers must not outlive this manager.
        TouchGestureReader.OnDoubleTap -= FlyMode_TouchGestureReader_OnTap;
        TouchGestureReader.OnSwipe -= FlyMode_TouchGestureReader_OnSwipe;
    }

    private void FixedUpdate()
    {
        // See if we need to setup new Character Gamepad monitors based on plugged in controllers, etc.
        Gamepads = GetAvailableGamepads(Gamepads);

        var state = GetActiveGamepadState();

        // Character switching
        if (state.switchCharacter.pressed && NumberOfPlayers == 1)
        {
            swapActivePlayer();
        }
    }

    private GamepadTypes GetAvailableGamepads(GamepadTypes currentGamepads)
    {
        // If we have any gamepads, lets check to see if the counts haven't changed.  If so, we're good.
        if (currentGamepads != null)
        {
            int gtCount = CountControllers_GT();
            int joyCount = CountControllers_UnityJoystick();
			int touchCount = CountControllers_Touch();
			int gtCounted = 0, joyCounted = 0, touchCounted = 0;
            // Lets count how many of each type of gamepad we have first...
            foreach (var typeIndexPair in currentGamepads.TypeIndexPairs)
            {
                if (typeIndexPair.Key == typeof(Gamepad_GreenThrottle))
                    gtCounted++;
                else if (typeIndexPair.Key == typeof(Gamepad_UnityJoystick))
                   joyCounted++;
				else if (typeIndexPair.Key == typeof(Gamepad_TouchScreen))
					touchCounted++;
			}
			// Touch is compared with <= because a touch entry is also added for one controller in
			// single player while UsingTouchScreen stays false. An exact match would rebuild the
			// list every step.
			if (gtCount == gtCounted && joyCount == joyCounted && touchCount <= touchCounted)
			{
				return currentGamepads;
			}
		}
        // We have no gamepads, or something has changed, so lets recompute the gamepads available...

        var computedGamepads = new GamepadTypes();

        // Start off with Green Throttle gamepads...
        if(Globals.useGT) {
            for (var i = 0; i < 4; i++)
            {
                if (GreenThrottle.Instance.connectedState[i])
                {
                    computedGamepads.TypeIndexPairs.Add(new KeyValuePair<Type, int>(typeof(Gamepad_GreenThrottle), i));
                }
            }
        }

        // ...Then add gamepads setup as Unity Joysticks...
        for (var i = 0; i < Input.GetJoystickNames().Count(); i++)
		{
            computedGamepads.TypeIndexPairs.Add(new KeyValuePair<Type, int>(typeof(Gamepad_UnityJoystick), i));
        }

        // ...And add our touch screen if we have at most one other gamepad...
        if (computedGamepads.TypeIndexPairs.Count <= 1)
        {
            var gamepadType = typeof(Gamepad_TouchScreen);

            //touch is used when no controllers are plugged in, or for dual player when only one is
            UsingTouchScreen = computedGamepads.TypeIndexPairs.Count == 0 || (computedGamepads.TypeIndexPairs.Count == 1 && DesiredNumberOfPlayers == MULTIPLAYER);

            computedGamepads.TypeIndexPairs.Add(new KeyValuePair<Type, int>(gamepadType, 0));
        }
        else
        {
            UsingTouchScreen = false;
            Debug.Log("Using paired controllers. If you do not intend on using controllers and would rather use the default input (touch or keyboard), disconnect controllers from your device.");
        }

        // Setup our hero characters to match the desired player sizes
        // and our *newly computed* gamepads

        // Are they interested in Single Player?
        if (PlayerInputManager.DesiredNumberOfPlayers == SINGLEPLAYER && CountControllers() >= 1)
        {
            SetControlMode(SINGLEPLAYER, computedGamepads);
        }
        // Are they interested in Multiple Players? (and do we have enough controllers for that?)
        else if (PlayerInputManager.DesiredNumberOfPlayers == MULTIPLAYER && CountControllers() >= 2)
        {
            SetControlMode(MULTIPLAYER, computedGamepads);
        }
        // We don't have enough controllers to provide input for them?
        // Of if for some reason outside values were thrown in that we're throw our range
        // Start 'em off in single player
        else
        {
            SetControlMode(SINGLEPLAYER, computedGamepads);
        }

        return computedGamepads;
    }

    public void SetControlMode(int numOfPlayers, GamepadTypes gamepadTypes)
    {
        MonoBehaviour.print("SetControlMode, numOfPlayers: " + numOfPlayers + "; gamepadTypes count: " + gamepadTypes.TypeIndexPairs.Count);
        // Out-of-range counts are clamped to 1 or 2.
        if (numOfPlayers < 1) numOfPlayers = 1;
        if (numOfPlayers > 2) numOfPlayers = 2;

        var controllerCount = CountControllers();

        // Two players with fewer than two counted controllers leaves the heroes and monitors unchanged.
        if (numOfPlayers == MULTIPLAYER && controllerCount < 2)
        {
            // can't have a second player if we don't have another controller
            return;
        }

        // Dropping from two players to one hands control back to _sphynx.
        if (ActiveChar == null || (numOfPlayers == SINGLEPLAYER && NumberOfPlayers == MULTIPLAYER))
        {
            ActiveChar = _sphynx;
        }

        if (null == _sphynx)
        {
            Debug.LogError("Bloody HELL _sphynx is NULL");
        }

        if (null == _casey)
        {
            Debug.LogError("Bloody HELL _casey is NULL");
        }

        // Setup second character
        var secondPlayer = ActiveChar == _sphynx ? _casey : _sphynx;

        // Reset existing gamepad monitors
        var activeCharGamepadMonitor = (GamepadMonitor)ActiveChar.GetComponent<GamepadMonitor>();
        var secondCharGamepadMonitor = (GamepadMonitor)secondPlayer.GetComponent<GamepadMonitor>();

        if (activeCharGamepadMonitor != null)
        {
            // Destroy takes effect at the end of the frame, so the old and new monitors coexist
            // until then.
            Destroy(activeCharGamepadMonitor);
        }

        if (secondCharGamepadMonitor != null)
        {
            Destroy(secondCharGamepadMonitor);
        }

        NumberOfPlayers = numOfPlayers;
        GamepadMonitor activeCharGamepadController, secondCharGamepadController;

        if (numOfPlayers == SINGLEPLAYER)
        {
            // Assign the first available gamepad type to the single player
            activeCharGamepadController = setCharGamepad(ActiveChar, gamepadTypes.TypeIndexPairs[0].Key, gamepadTypes.TypeIndexPairs[0].Value);
            // Both heroes get the first gamepad. Only the active one is enabled, and swapping flips
            // which one.
            secondCharGamepadController = setCharGamepad(secondPlayer, gamepadTypes.TypeIndexPairs[0].Key, gamepadTypes.TypeIndexPairs[0].Value);
        }
        else
        {
            // Assign one available gamepad types to each player
            activeCharGamepadController = setCharGamepad(_sphynx, gamepadTypes.TypeIndexPairs[0].Key, gamepadTypes.TypeIndexPairs[0].Value);
            secondCharGamepadController = setCharGamepad(_casey, gamepadTypes.TypeIndexPairs[1].Key, gamepadTypes.TypeIndexPairs[1].Value);
        }

        activeCharGamepadController.Enabled = true;
        ActiveChar.GetComponent<GameCameraTarget>().Enabled = true;

        secondCharGamepadController.Enabled = numOfPlayers == MULTIPLAYER;
        secondPlayer.GetComponent<GameCameraTarget>().Enabled = numOfPlayers == MULTIPLAYER;
		
		// The HUD shows touch controls only when touch is in use.
		Singleton<PanelManager>.GetInstance.hudPanelController.SetTouchControls(UsingTouchScreen);
    }

    private GamepadMonitor setCharGamepad(GameObject player, Type gamepadType, int gamepadIndex = 0)
    {
        Debug.Log("Setting gamepadIndex " + gamepadIndex + " as " + gamepadType);

        if (gamepadType == typeof(Gamepad_GreenThrottle))
        {
            var gamepadMonitor = player.AddComponent(gamepadType) as Gamepad_GreenThrottle;
            gamepadMonitor.GamepadID = gamepadIndex;

            return gamepadMonitor;
        }
        else if (gamepadType == typeof(Gamepad_UnityJoystick))
        {
            var gamepadMonitor = player.AddComponent(gamepadType) as Gamepad_UnityJoystick;
            gamepadMonitor.GamepadID = gamepadIndex;

            HandleCustomUnityJoystickSettings(gamepadIndex);

            return gamepadMonitor;
        }
        else
        {
            // Touch and other types take no index.
            return (player.AddComponent(gamepadType) as GamepadMonitor);
        }
    }

	public static void HandleCustomUnityJoystickSettings(int gamepadIndex)
	{
		var joystickNames = Input.GetJoystickNames();
		// if joystick of index does not exist
		if (joystickNames.Length <= gamepadIndex)
		{
			Debug.LogWarning("No Unity Joystick found with index: "+gamepadIndex);
			return;
		}

		Debug.Log(joystickNames[gamepadIndex]);
		// Ouya
		if (joystickNames[gamepadIndex].IndexOf("ouya", StringComparison.OrdinalIgnoreCase) >= 0)
		{
			Debug.Log("Ouya controller found");
			setUICameraInversion(gamepadIndex, true);
		}
		else
		{
			Debug.Log("Anonymous controller found");
			setUICameraInversion(gamepadIndex, false);
		}
	}

	static void setUICameraInversion(int gamepadIndex, bool shouldInvert)
	{
		UICamera uiCam = GameObject.Find("UI Root (2D)").GetComponentInChildren<UICamera>();

		// Only the first two joysticks have inversion flags, so other indices change nothing.
		if (gamepadIndex == 0)
		{
			uiCam.invertJoystick1 = shouldInvert;
		}
		else if (gamepadIndex == 1)
		{
			uiCam.invertJoystick2 = shouldInvert;
		}
	}

    public GamepadState GetActiveGamepadState()
    {
        if (ActiveChar == null)
        {
            // Outside gameplay, a zeroed state is returned.
            UnityTool.Fail("PlayerInputManager.GetActiveGamepadState() was accessed outside of a gameplay scene.  Use GamepadMonitor.MonitorTypeForGamepadInput() instead.", null);
            return GamepadState.Zero;
        }
        return ActiveChar.GetComponent<GamepadMonitor>().CurrentState;
    }

    private void swapActivePlayer()
    {
        if (ActiveChar == null)
        {
            return;
        }

        ActiveChar = ActiveChar == _casey ? _sphynx : _casey;

        var isCaseyActive = ActiveChar == _casey;

        _casey.GetComponent<GamepadMonitor>().Enabled = isCaseyActive;
        _casey.GetComponent<GameCameraTarget>().Enabled = isCaseyActive;

        _sphynx.GetComponent<GamepadMonitor>().Enabled = !isCaseyActive;
        _sphynx.GetComponent<GameCameraTarget>().Enabled = !isCaseyActive;

        // Fired after the enable flags are switched, so listeners see the new active hero.
        if (OnCharacterSwap != null)
            OnCharacterSwap(this, null);
		
		// display player indicator for the character that was just swapped to
		Singleton<HUDPanel>.GetInstance.ShowCurrPlayerIndicator();
    }

    #endregion Protected Methods

}
