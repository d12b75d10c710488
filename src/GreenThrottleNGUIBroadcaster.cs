/*
 * Turns GreenThrottle controller button presses into NGUI key and click messages for the selected
 * UI object. B and back close the current panel, or background the app when the main menu is
 * showing. Start subscribes to the button event and OnDestroy unsubscribes. Update clears the set
 * of buttons already handled, so each button acts at most once per frame. A nested handler notes
 * when the app was sent to the background and, once events arrive again, ignores presses for a
 * short real-time window.
 */
using UnityEngine;

public class GreenThrottleNGUIBroadcaster : VALVAVELBehaviour
{
    /// <summary>
    /// Buttons already acted on this frame. A second down event for the same button in one frame is
    /// dropped, while other buttons still pass.
    /// </summary>
    private System.Collections.Generic.HashSet<int> received
        = new System.Collections.Generic.HashSet<int>();

    private GreenThrottleBackgroundIssueHandler backgroundIssueHandler = new GreenThrottleBackgroundIssueHandler();

    void Awake()
    {
        // Only this component is removed, not its GameObject, so without GreenThrottle the button
        // event is never subscribed by it.
        if (!Globals.useGT)
        {
            Destroy(this);
        }
    }

    void Start()
    {
        GreenThrottle.ButtonStateChange += ButtonStateChange;
    }

    void OnDestroy()
    {
        GreenThrottle.ButtonStateChange -= ButtonStateChange;
    }

#region GreenThrottle
    void Update()
    {
        received.Clear();
    }
#endregion GreenThrottle

    private void ButtonStateChange(int button, int controller, bool down)
    {
        // This runs before the down and duplicate filters. The first event of any kind after
        // backgrounding is what starts the quiet window.
        if (backgroundIssueHandler.ControlsShouldBeIgnored())
        {
            return;
        }

        // Only presses act; releases are dropped here, before they are recorded in the per-frame
        // set.
        if (!down)
        {
            return;
        }
        if (received.Contains(button))
        {
            return;
        }
        received.Add(button);

        // The button is already recorded, so a repeat in the same frame stays dropped even when
        // nothing was selected to receive it.
        if (null == UICamera.selectedObject)
        {
            return;
        }
        // Events are ignored whenever a lower-indexed controller is connected. For example, a
        // press from controller 2 returns if connectedState[0] is true, while controller 0 skips
        // the loop entirely.
        for (int i = 0; i < controller; ++i)
        {
            if (GreenThrottle.Instance.connectedState[i])
            {
                return;
            }
        }
        switch (button)
        {
            // Each d-pad case sends OnKey to this GameObject and broadcasts it to the selected
            // object and all its children. DontRequireReceiver keeps objects without a handler
            // from raising errors.
            case 6: /// dpad left
                gameObject.SendMessage("OnKey", KeyCode.LeftArrow,
                    SendMessageOptions.DontRequireReceiver);
                UICamera.selectedObject.BroadcastMessage("OnKey", KeyCode.LeftArrow,
                    SendMessageOptions.DontRequireReceiver);
                break;
            case 7: /// dpad right
                gameObject.SendMessage("OnKey", KeyCode.RightArrow,
                    SendMessageOptions.DontRequireReceiver);
                UICamera.selectedObject.BroadcastMessage("OnKey", KeyCode.RightArrow,
                    SendMessageOptions.DontRequireReceiver);
                break;
            case 5: /// dpad up
                gameObject.SendMessage("OnKey", KeyCode.UpArrow,
                    SendMessageOptions.DontRequireReceiver);
                UICamera.selectedObject.BroadcastMessage("OnKey", KeyCode.UpArrow,
                    SendMessageOptions.DontRequireReceiver);
                break;
            case 4: /// dpad down
                gameObject.SendMessage("OnKey", KeyCode.DownArrow,
                    SendMessageOptions.DontRequireReceiver);
                UICamera.selectedObject.BroadcastMessage("OnKey", KeyCode.DownArrow,
                    SendMessageOptions.DontRequireReceiver);
                break;
            // A sends OnKey A to this object but a plain OnClick to the selected hierarchy, so the
            // selection is activated rather than receiving a key.
            case 0: /// <A>
            {
                gameObject.SendMessage("OnKey", KeyCode.A,
                    SendMessageOptions.DontRequireReceiver);
                UICamera.selectedObject.BroadcastMessage("OnClick",
                    SendMessageOptions.DontRequireReceiver);
                break;
            }
            case 1: /// <B>
            {
                gameObject.SendMessage("OnKey", KeyCode.B,
                    SendMessageOptions.DontRequireReceiver);
                // Global behavior for "B" on green throttle is to act like pressing [Back]
                if( Singleton<PanelManager>.GetInstance.currentPanelController == Singleton<PanelManager>.GetInstance.mainMenuPanelController )
                {
                    // We're exiting the app. Notify the iOS app so it will reset the throttle
                    HALUtils.BackgroundApp();

                    // and notify us to not take input for a bit
                    backgroundIssueHandler.NotifyEnterBackground();
                }
                else
                {
                    // any other panel, close it down
                    Singleton<PanelManager>.GetInstance.ClosePanel(false);
                }

                break;
            }
            // X activates the selection like A but sends no OnKey to this GameObject.
            case 3: /// <X>
                UICamera.selectedObject.BroadcastMessage("OnClick",
                    SendMessageOptions.DontRequireReceiver);
                break;
            // The back button repeats the B logic without first sending an OnKey.
            case 22: /// <back>
            {
                if( Singleton<PanelManager>.GetInstance.currentPanelController == Singleton<PanelManager>.GetInstance.mainMenuPanelController )
                {
                    // We're exiting the app. Notify the iOS app so it will reset the throttle
                    HALUtils.BackgroundApp();
                    
                    // and notify us to not take input for a bit
                    backgroundIssueHandler.NotifyEnterBackground();
                }
                else
                {
                    // any other panel, close it down
                    Singleton<PanelManager>.GetInstance.ClosePanel(false);
                }

                break;
            }
        }
    }

    /// <summary>
    /// Tracks one pending return from background. It turns it into a short period in which
    /// ControlsShouldBeIgnored reports true.
    /// </summary>
    private class GreenThrottleBackgroundIssueHandler
    {
        /// <summary>
        /// Seconds of real time during which input stays ignored after the first event following a
        /// background request.
        /// </summary>
        const float INPUT_PREVENT_TIME = 0.1f;
        private bool backgrounded = false;
        /// <summary>
        /// A negative value means the app was never backgrounded, so the check passes straight
        /// away.
        /// </summary>
        private float timeAtReturnFromBackground = -1.0f;

        public GreenThrottleBackgroundIssueHandler()
        {

        }

        public void NotifyEnterBackground()
        {
            backgrounded = true;
        }

        public bool ControlsShouldBeIgnored()
        {
            if (backgrounded)
            {
                // First frame after foregrounding, mark the time so we 
                // delay processing any input that might be stale
                backgrounded = false;
                // Real time keeps advancing while timeScale is zero, so the window still ends
                // during a pause. For example, a mark at 50.00 s ignores input until the clock
                // passes 50.10 s.
                timeAtReturnFromBackground = Time.realtimeSinceStartup;
            }
            // Input passes when no mark exists or the window has elapsed; the method returns the
            // opposite.
            bool pass = timeAtReturnFromBackground < 0.0f || Time.realtimeSinceStartup > timeAtReturnFromBackground + INPUT_PREVENT_TIME;
            return !pass;
        }
    }
}
