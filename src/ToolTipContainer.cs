/*
 * Tooltip widget: Localize points its UILocalize at a key and a table, and SetUseIcon shows the
 * icon and bubble with the given sprite, or hides both when passed null.
 */
using UnityEngine;

public class ToolTipContainer : VALVAVELBehaviour
{
	public UISprite UseIcon;
	public UISprite ThoughtBubble;
	[SerializeField]
	private UILocalize localizer;

	public void Localize(string toolTipKey, Localization localization)
	{
		localizer.useLocalization = localization;
		localizer.key = toolTipKey;
	}
	
	public void SetUseIcon(string useIcon)
	{
		if (null == useIcon)
		{
			this.ThoughtBubble.enabled = false;
			this.UseIcon.enabled = false;
		}
		else
		{
			this.ThoughtBubble.enabled = true;
			this.UseIcon.enabled = true;
			this.UseIcon.spriteName = useIcon;
		}
	}
}
