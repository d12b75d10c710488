using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>Menus, panels, shop and achievements, driven through PanelManager and NGUI events.</summary>
public class UiTests : EngineTest
{
    // ---- what a boot scene and its pages hold ----

    /// <summary>The UI root: a UI camera with the back-key listener, and the PanelManager whose pages sit under it.</summary>
    static PanelManager UiRoot()
    {
        var root = new GameObject("UI Root (2D)");
        new GameObject("Camera", typeof(Camera), typeof(UICamera), typeof(AndroidKeyListener)).transform.parent = root.transform;
        var panels = root.AddComponent<PanelManager>();
        panels.panelParent = root.transform;
        return panels;
    }

    /// <summary>A controller for panelName and its page: an inactive object with a UIPanel under panelParent.</summary>
    static T Page<T>(PanelManager panels, string panelName, out GameObject page) where T : PanelController
    {
        T controller = Add<T>(panels.gameObject, panelName + "Controller");
        controller.panelName = panelName;
        page = new GameObject(panelName, typeof(UIPanel));
        page.transform.parent = panels.panelParent;
        page.SetActive(false);
        return controller;
    }

    static T Add<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>A button whose click sends functionName to target, as a UIButtonMessage does.</summary>
    static GameObject Button(GameObject parent, string name, Component target, string functionName)
    {
        var message = Add<UIButtonMessage>(parent, name);
        message.target = target.gameObject;
        message.functionName = functionName;
        message.gameObject.AddComponent<BoxCollider>();
        message.gameObject.AddComponent<UIButton>();
        return message.gameObject;
    }

    static T Manager<T>() where T : Component { return Add<T>(null, typeof(T).Name); }

    static MusicSystem Music(params string[] tracks)
    {
        var music = Manager<MusicSystem>();
        music.Tracks = new List<MusicSystem.MusicTrack>();
        foreach (string t in tracks)
        {
            music.Tracks.Add(new MusicSystem.MusicTrack { Name = t, Path = t.ToLower(), Volume = 1f });
            PlayerLoop.AddResource("Files/" + t.ToLower(), new AudioClip { name = t });
        }
        return music;
    }

    static void Frames(int n = 2) { for (int i = 0; i < n; i++) PlayerLoop.Step(); }

    static bool Shown(GameObject page) { return page.activeInHierarchy; }

    // ---- 1. panel navigation ----

    [Fact]
    public void PagesReplaceOverlaysSitOnTopPauseStopsTimeAndBackReturns()
    {
        PanelManager panels = UiRoot();
        MusicSystem music = Music("Menu");
        GameObject mainPage, optionsPage, pausePage;
        var main = Page<PanelController>(panels, "MainMenu", out mainPage);
        main.musicTrack = "Menu";
        panels.mainMenuPanelController = main;
        var options = Page<PanelController>(panels, "Options", out optionsPage);
        var pause = Page<ActorLockedPanelController>(panels, "Pause", out pausePage);
        pause.isOverlay = pause.isPausing = true;
        Add<UIOpenPanel>(mainPage, "OptionsButton").panelController = options;
        Add<BoxCollider>(optionsPage, "Back").gameObject.AddComponent<BackButton>();
        Frames();

        panels.currentPanelController = main;
        Frames();
        Assert.True(Shown(mainPage));
        Assert.Equal("Menu", music.currTrackName);
        Assert.True(music.audio.isPlaying);

        UICamera.Click(mainPage.transform.Find("OptionsButton").gameObject);
        Frames();
        Assert.False(Shown(mainPage));
        Assert.True(Shown(optionsPage));

        panels.currentPanelController = pause;
        Frames();
        Assert.True(Shown(optionsPage) && Shown(pausePage));
        Assert.Equal(0f, Time.timeScale);

        PlayerLoop.TapKey(KeyCode.Escape);
        Frames();
        Assert.False(Shown(pausePage));
        Assert.True(Shown(optionsPage));
        Assert.Equal(1f, Time.timeScale);

        UICamera.Click(optionsPage.transform.Find("Back").gameObject);
        Frames();
        Assert.Same(main, panels.currentPanelController);
        Assert.True(Shown(mainPage));
        Assert.False(Shown(optionsPage));
        Assert.Empty(PlayerLoop.exceptions);
    }

    static DialogPanelController Dialog(PanelManager panels, out GameObject page)
    {
        var dialog = panels.dialogPanelController = Page<DialogPanelController>(panels, "Dialog", out page);
        dialog.isOverlay = true;
        dialog.localizeTitle = Add<UILabel>(page, "Title").gameObject.AddComponent<UILocalize>();
        dialog.localizeMessage = Add<UILabel>(page, "Message").gameObject.AddComponent<UILocalize>();
        dialog.okButton = Button(page, "OK", dialog, "ClickYes");
        dialog.yesButton = Button(page, "Yes", dialog, "ClickYes");
        dialog.noButton = Button(page, "No", dialog, "ClickNo");
        return dialog;
    }

    [Fact]
    public void DialogShowsYesNoOrOkAndRunsOnlyTheChosenCallback()
    {
        PanelManager panels = UiRoot();
        GameObject page;
        DialogPanelController dialog = Dialog(panels, out page);
        Frames();
        var said = new List<string>();

        panels.OpenDialog("Restart Level", "Are you sure?", () => said.Add("yes"), () => said.Add("no"), () => said.Add("cancel"));
        Frames();
        Assert.True(Shown(page));
        Assert.Equal("Are you sure?", page.transform.Find("Message").GetComponent<UILabel>().text);
        Assert.True(Shown(dialog.yesButton) && Shown(dialog.noButton));
        Assert.False(Shown(dialog.okButton));
        Assert.Same(dialog.yesButton, UICamera.selectedObject);
        UICamera.Click(dialog.noButton);
        Frames();
        Assert.False(Shown(page));
        Assert.Equal(new[] { "no" }, said);

        panels.OpenDialog("Note", "Saved", () => said.Add("ok"), null, () => said.Add("cancel"));
        Frames();
        Assert.True(Shown(dialog.okButton));
        Assert.False(Shown(dialog.yesButton) || Shown(dialog.noButton));
        PlayerLoop.TapKey(KeyCode.Escape);
        Frames();
        Assert.False(Shown(page));
        Assert.Equal(new[] { "no", "cancel" }, said);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void CallbackThatOpensAnotherDialogKeepsItOpenWithItsOwnCallbacks()
    {
        PanelManager panels = UiRoot();
        GameObject page;
        DialogPanelController dialog = Dialog(panels, out page);
        Frames();
        bool secondYes = false;

        panels.OpenDialog("Purchase Failure", "Purchase More?", () => panels.OpenDialog("Shop", "Buy gems?", () => secondYes = true, () => { }), () => { });
        Frames();
        UICamera.Click(dialog.yesButton);
        Frames();
        Assert.True(Shown(page));
        Assert.Same(dialog, panels.currentPanelController);
        Assert.Equal("Buy gems?", page.transform.Find("Message").GetComponent<UILabel>().text);

        UICamera.Click(dialog.yesButton);
        Frames();
        Assert.True(secondYes);
        Assert.False(Shown(page));
    }
}
