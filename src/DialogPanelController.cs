using System;
using UnityEngine;

/// <summary>
/// Dialog with either OK or Yes/No. When the panel is disabled, all callbacks are cleared and then
/// the chosen one runs.
/// </summary>
public class DialogPanelController : PanelController
{
    public GameObject okButton;
    public GameObject noButton;
    public GameObject yesButton;
    public UILocalize localizeTitle;
    public UILocalize localizeMessage;

    private enum ClickType
    {
        Cancel,
        Yes,
        No
    }


    Action onYes;
    Action onNo;
    Action onCancel;
    ClickType clickType = ClickType.Cancel;

    public override bool EnablePanel()
    {
        // Reset on each open, so closing without a button counts as cancel.
        clickType = ClickType.Cancel;
        // Without onNo, only OK shows and becomes the default. Otherwise Yes and No show, with Yes
        // as the default.
        if (null == onNo)
        {
            NGUITools.SetActive(okButton, true);
            defaultActive = okButton;
            NGUITools.SetActive(yesButton, false);
            NGUITools.SetActive(noButton, false);
        }
        else
        {
            NGUITools.SetActive(okButton, false);
            NGUITools.SetActive(yesButton, true);
            NGUITools.SetActive(noButton, true);
            defaultActive = yesButton;
        }
        return base.EnablePanel();
    }

    public override void DisablePanel()
    {
        Action func = null;
        switch (clickType)
        {
            case ClickType.Cancel:
                func = onCancel;
                break;
            case ClickType.No:
                func = onNo;
                break;
            case ClickType.Yes:
                func = onYes;
                break;
        }
        // Cleared first, so each SetData call serves exactly one close.
        onCancel = null;
        onNo = null;
        onYes = null;
        base.DisablePanel();
        // Runs at most one callback, after closing, so a callback may open another dialog.
        if (null != func)
            func();
    }

    /// <summary>
    /// Set up the Dialog Box.
    /// </summary>
    /// <param name="titleKey">Localized Word Key for the Title</param>
    /// <param name="messageKey">Localized Word Key for the Message</param>
    /// <param name="onYes">Function to call when YES is clicked. If this is the only defined function, then only the OK button is shown</param>
    /// <param name="onNo">Function to call when NO is clicked</param>
    /// <param name="onCancel">Function to call when dialog is canceled (Android BACK key)</param>
    public void SetData(string titleKey, string messageKey, Action onYes, Action onNo, Action onCancel)
    {
        this.onCancel = onCancel;
        this.onNo = onNo;
        this.onYes = onYes;
        localizeTitle.key = titleKey;
        localizeTitle.Localize();
        localizeMessage.key = messageKey;
        localizeMessage.Localize();
    }

    void ClickNo()
    {
        // Set before closing, because DisablePanel reads it to choose the callback.
        clickType = ClickType.No;
        Singleton<PanelManager>.GetInstance.ClosePanel();
    }

    void ClickYes()
    {
        clickType = ClickType.Yes;
        Singleton<PanelManager>.GetInstance.ClosePanel();
    }
}
