/*
 * Update reads the single touch once per frame, and only two values carry over between frames:
 * touchStart, set when a touch begins, and lastTapTime, the time of the last short tap. Listeners
 * subscribe to the static events, so every subscriber hears every instance's gestures.
 */
using UnityEngine;

/// <summary>
/// Reads one-finger gestures from the touch screen: a drag reports each move as a swipe, and two
/// quick taps in place report a double tap.
/// </summary>
public class TouchGestureReader : VALVAVELBehaviour
{
    public delegate void TapHandler(Vector2 screenLocation);
    public delegate void SwipeHandler(Vector2 start, Vector2 finish);

    public static event TapHandler OnDoubleTap;
    public static event SwipeHandler OnSwipe;

    private const float DOUBLE_TAP_SECONDS = 0.3f;
    private const float TAP_MAX_PIXELS = 20f;

    private Vector2 touchStart;
    /// <summary>
    /// Negative infinity makes the first tap always too late to pair: any time minus it is
    /// +infinity, which is more than 0.3.
    /// </summary>
    private float lastTapTime = float.NegativeInfinity;

    private void Update()
    {
        // No finger, or two or more fingers, skips the frame, so a pinch neither swipes nor taps.
        if (Input.touchCount != 1)
            return;
        Touch touch = Input.GetTouch(0);
        switch (touch.phase)
        {
            case TouchPhase.Began:
                touchStart = touch.position;
                break;
            case TouchPhase.Moved:
                if (OnSwipe != null)
                    OnSwipe(touch.position - touch.deltaPosition, touch.position);
                break;
            case TouchPhase.Ended:
                // A touch that ends more than 20 pixels from where it began is not a tap and
                // leaves lastTapTime unchanged.
                if ((touch.position - touchStart).magnitude > TAP_MAX_PIXELS)
                    break;
                // Uses real time, so a paused timeScale does not matter; taps ending at 5.0 and
                // 5.25 differ by 0.25, which is at most 0.3, so they make a double tap.
                if (Time.realtimeSinceStartup - lastTapTime <= DOUBLE_TAP_SECONDS)
                {
                    // Resetting here makes a third quick tap start a new pair instead of reporting
                    // a second double tap.
                    lastTapTime = float.NegativeInfinity;
                    if (OnDoubleTap != null)
                        OnDoubleTap(touch.position);
                }
                else
                {
                    lastTapTime = Time.realtimeSinceStartup;
                }
                break;
        }
    }
}
