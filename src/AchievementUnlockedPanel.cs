/*
 * Shows the unlocked-achievement popup. After the singleton check, Awake reports a missing label
 * or sprite reference. DisplayAchievementEarned plays a sound, logs the achievement's title and
 * shows it with its icon, sets the character found by object name to celebrate, and switches the
 * panel manager to the achievement panel controller.
 */
using UnityEngine;

public class AchievementUnlockedPanel : Singleton<AchievementUnlockedPanel> {
    public UILabel Title;
    public UISprite Icon;

    void Awake() {
        if (SingletonFailure()) return;
        if (Title == null || Icon == null) {
            UnityTool.Fail("One or more GameObject references are missing on AchievementUnlockedPanel", this);
        }
    }

    public void DisplayAchievementEarned(Achievement achievement) {
        Singleton<SoundSystem>.GetInstance.Play("ShardExplode");
        Debug.Log(achievement.Title + " unlocked!");
        Title.text = achievement.Title;
        Icon.spriteName = achievement.IconSprite;
        // Celebrate!
        GameObject.Find("Casey").IfComponent<ActorCasey>(x => x.IsCelebrating = true);
        Singleton<PanelManager>.GetInstance.currentPanelController = Singleton<PanelManager>.GetInstance.achievementUnlockedPanelController;
    }
}
