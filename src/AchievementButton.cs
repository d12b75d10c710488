/*
 * Fills an achievement tile from an Achievement: the title and description go to the labels and
 * the icon to the sprite, and any widget left unassigned is skipped.
 */
using UnityEngine;

public class AchievementButton : VALVAVELBehaviour
{
    public UILabel tileLabel;
    public UILabel requirementLabel;
    public UISprite unlockedSprite;

    public void SetAchievement(Achievement achievement)
    {
        if (null != tileLabel)
        {
            tileLabel.text = achievement.Title;
        }

        if (null != requirementLabel)
        {
            requirementLabel.text = achievement.Description;
        }

        if (null != unlockedSprite)
        {
            unlockedSprite.spriteName = achievement.IconSprite;
            // The icon name is set even for a locked achievement, but the sprite is drawn only
            // once IsUnlocked is true.
            unlockedSprite.enabled = achievement.IsUnlocked;
        }
    }
}
