/*
 * Swaps the depths of two sprites on hover, so the down sprite draws above the up sprite while
 * hovered and below it otherwise. A warning is logged whenever either sprite is unassigned.
 */
using UnityEngine;

public class VALVAVELButton : UIButton
{
    /// <summary>
    /// The sprite given the lower depth is drawn beneath the one at DISPLAYED_DEPTH.
    /// </summary>
    public const int NOTDISPLAYED_DEPTH = 1;
    public const int DISPLAYED_DEPTH = 2;

    public UISprite DownButton;
    public UISprite UpButton;

	private void Start()
	{
        if (DownButton != null && UpButton != null)
        {
            DownButton.depth = NOTDISPLAYED_DEPTH;
            UpButton.depth = DISPLAYED_DEPTH;
        }
        else
        {
            LogWarning();
        }
	}

	/// <summary>
	/// Overrides UIButton's hover handling and only changes sprite depths.
	/// </summary>
	public override void OnHover(bool isOver)
	{
        if (DownButton != null && UpButton != null)
        {
            if (isOver)
            {
                DownButton.depth = DISPLAYED_DEPTH;
                UpButton.depth = NOTDISPLAYED_DEPTH;
            }
            else
            {
                DownButton.depth = NOTDISPLAYED_DEPTH;
                UpButton.depth = DISPLAYED_DEPTH;
            }
        }
        else
        {
            LogWarning();
        }
	}

    void LogWarning()
    {
        Debug.LogWarning("This VALVAVELButton doesn't have a DownButton and UpButton set, consider setting them or using a UIButton instead.", this);
    }
}
