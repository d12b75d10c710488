/*
 * Counts overlapping dark spaces and is dark while that count is above zero. Each enter or leave
 * reports the current state to OnApplyDarkness.
 */
using UnityEngine;

public class DarkSensitive : VALVAVELBehaviour
{
    public delegate void ApplyDarkness(bool isDark);
    private int darkCounter = 0;

    public bool isDark
    {
        get { return 0 < darkCounter; }
    }

    public ApplyDarkness OnApplyDarkness;

    public void EnterDarkSpace()
    {
        ++darkCounter;
        if(OnApplyDarkness != null)
            OnApplyDarkness(isDark);

    }

    public void LeaveDarkSpace()
    {
        // Leaving one of two entered spaces still reports dark.
        --darkCounter;
        if (OnApplyDarkness != null)
            OnApplyDarkness(isDark);
    }
}
