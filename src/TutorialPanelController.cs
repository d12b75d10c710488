using UnityEngine;

/// <summary>
/// The controls tutorial: the touch page when playing on the touch screen, the gamepad atlas
/// otherwise. Each is shown until it has been seen; the help button marks them unseen again.
/// </summary>
public class TutorialPanelController : PanelController
{
    public GameObject atlasPage;
    public GameObject touchPage;

    public void MarkAtlasSeen(bool seen)
    {
        Singleton<ProgressManager>.GetInstance.SetPermanentProgressValue(ProgressCode.AtlasSeen, seen ? 1 : 0);
    }

    public void MarkTouchSeen(bool seen)
    {
        Singleton<ProgressManager>.GetInstance.SetPermanentProgressValue(ProgressCode.TouchSeen, seen ? 1 : 0);
    }

    public override bool EnablePanel()
    {
        bool touch = PlayerInputManager.Instance != null && PlayerInputManager.Instance.UsingTouchScreen;
        ProgressCode seenCode = touch ? ProgressCode.TouchSeen : ProgressCode.AtlasSeen;
        if (Singleton<ProgressManager>.GetInstance.GetPermanentProgressValue(seenCode) == 1)
            return false;
        if (!base.EnablePanel())
            return false;
        NGUITools.SetActive(touchPage, touch);
        NGUITools.SetActive(atlasPage, !touch);
        if (touch)
            MarkTouchSeen(true);
        else
            MarkAtlasSeen(true);
        return true;
    }
}
