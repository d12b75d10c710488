/*
 * Checks the boot-scene managers against a simulated engine: stored volume and progress,
 * singletons, scene loading, puzzle scoring and medals, revision grants, the signed settings
 * cache, interstitial ads, tweets, reports, sound, music and the debug tools. Most tests write
 * state through a manager or PlayerPrefs, call RestartEngine, then add a fresh component and
 * assert it reads the state back. Work that spans frames only moves when PlayerLoop.Step or Run is
 * called, so each test advances frames before asserting on it. The helpers at the bottom build
 * objects the way a scene would wire them: the heroes, puzzle doors, a summary page, an ad manager
 * with two providers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Saved state and the managers of the boot scene.</summary>
public class ServicesTests : EngineTest
{
    /// <summary>
    /// Only globalVolume is set, with no save call, so the test requires the setter itself to
    /// persist the value.
    /// </summary>
    [Fact]
    public void StoredVolumeIsThereAfterTheEngineRestarts()
    {
        new GameObject("SoundSystem").AddComponent<SoundSystem>().globalVolume = 0.3f;

        RestartEngine();
        // The component is new after the restart, so the 0.3 read through GetInstance can only
        // come from stored state.
        new GameObject("SoundSystem").AddComponent<SoundSystem>();

        Assert.Equal(0.3f, SoundSystem.GetInstance.globalVolume);
    }

    [Fact]
    public void GemsCountedWithoutASaveAreThereAfterTheGameQuits()
    {
        NewManager<InventoryManager>().AddCount(InventoryCode.Gems, 500);

        // AddCount runs without SaveProgress. Application.Quit comes before the restart, so the
        // quit path must persist the 500 gems for the fresh manager to see them.
        Application.Quit();
        RestartEngine();

        Assert.Equal(500, NewManager<InventoryManager>().GetCount(InventoryCode.Gems));
    }

    [Fact]
    public void SecondSingletonStopsInAwakeAndTheFirstIsKept()
    {
        var first = new GameObject("SoundSystem").AddComponent<SoundSystem>();
        var second = new GameObject("SoundSystem").AddComponent<SoundSystem>();
        // Both components exist before this first frame. The frame is where the second one is
        // expected to give way to the first.
        PlayerLoop.Step();

        Assert.Same(first, SoundSystem.GetInstance);
        // Unity's overloaded == reports a destroyed object as null while the C# reference is still
        // set, so Assert.Null would fail here. The same test form appears wherever a destroyed
        // object is checked.
        Assert.True(second == null);
    }

    [Fact]
    public void StartBootsToTheMainMenuAndEscapeAsksToLeave()
    {
        // The console supplies the single key "Escape" that Program.Main reads after booting. The
        // asserts expect the main menu loaded and the dialog panel current, so that key is what
        // raises the leave dialog.
        Console.SetIn(new StringReader("Escape\n"));
        Program.Main();

        Assert.Equal("MainMenu", Application.loadedLevelName);
        Assert.Equal("1.0.16", Revisioning.GetInstance.currRevision);
        PanelManager panels = PanelManager.GetInstance;
        Assert.Same(panels.dialogPanelController, panels.currentPanelController);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void ALevelOpenedWithoutTheBootSceneLoadsItBesideAndIsTheCurrentLevel()
    {
        // Each registered builder runs when its level loads. Only Level3 is loaded explicitly; the
        // boot scene is registered so the scene loader can bring in its managers beside Level3.
        PlayerLoop.RegisterLevel(SceneLoadManager.BOOT_SCENE, () => { NewManager<SceneLoadManager>(); NewManager<PanelManager>(); });
        PlayerLoop.RegisterLevel("Level3", () => NewManager<SceneLevelRoot>());
        Application.LoadLevel("Level3");
        // A tenth of a second of frames is enough for the boot scene to load alongside. Afterwards
        // the loaded level name must still be Level3, not the boot scene.
        PlayerLoop.Run(0.1f);

        Assert.Equal("Level3", Application.loadedLevelName);
        Assert.Equal(LevelName.Level3, SceneLoadManager.GetInstance.CurrLevelName);
        Assert.Same(UnityEngine.Object.FindObjectOfType(typeof(SceneLevelRoot)), SceneLoadManager.GetInstance.CurrLevelRoot);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void LevelPackStaysLockedUntilMarked()
    {
        var loader = new GameObject("SceneLoadManager").AddComponent<SceneLoadManager>();
        // On a fresh install Level1 is open and Level2 is locked.
        Assert.True(loader.IsLevelAvailable(LevelName.Level1));
        Assert.False(loader.IsLevelAvailable(LevelName.Level2));

        // MarkLevelAvailable is followed by no save call, so the mark must persist by itself to
        // survive the restart.
        loader.MarkLevelAvailable(LevelName.Level2);
        RestartEngine();

        Assert.True(new GameObject("SceneLoadManager").AddComponent<SceneLoadManager>().IsLevelAvailable(LevelName.Level2));
    }

    [Fact]
    public void LevelLoadsBehindTheLoadingPanelAndNextLevelFinishesItIntoTheLockedPack()
    {
        StartTheGame();
        // The Level1 builder assigns casey and start, so both stay null until LoadLevel's frames
        // run the builder.
        ActorCasey casey = null;
        TriggerCheckpoint start = null;
        PlayerLoop.RegisterLevel("Level1", () =>
        {
            var root = new GameObject("SceneLevelRoot").AddComponent<SceneLevelRoot>();
            root.nextLevelName = LevelName.Level2;
            // Start is first in the checkpoints array. Both heroes' ResetPosition is expected to
            // be its (7, 1, 0), while Casey's actual position is the (3, 2, 0) passed to
            // LoadLevel.
            start = Add<TriggerCheckpoint>(root.gameObject, "Start", new Vector3(7f, 1f, 0f));
            root.checkpoints = new[] { start, Add<TriggerCheckpoint>(root.gameObject, "Cave", new Vector3(40f, 0f, 0f)) };
            casey = Heroes(root.gameObject);
        });
        SceneLoadManager loader = SceneLoadManager.GetInstance;
        PanelManager panels = PanelManager.GetInstance;
        ProgressManager progress = ProgressManager.GetInstance;
        // The menu's level root is captured before the load so the test can check afterwards that
        // loading Level1 destroyed it.
        SceneLevelRoot menuRoot = loader.CurrLevelRoot;
        // A UIPanel named LockedLevel under panelParent gives the locked-level panel a page to
        // open when the next level turns out to be locked.
        new GameObject("LockedLevel", typeof(UIPanel)).transform.parent = panels.panelParent;

        loader.LoadLevel(LevelName.Level1, false, new Vector3(3f, 2f, 0f));
        // The loading panel becomes current inside the LoadLevel call itself, before any frame has
        // run.
        Assert.Same(panels.loadingPanelController, panels.currentPanelController);
        PlayerLoop.Run(1f);

        Assert.True(menuRoot == null);
        Assert.Equal("Level1", Application.loadedLevelName);
        Assert.Equal(LevelName.Level1, loader.CurrLevelName);
        Assert.Same(start.transform.parent.GetComponent<SceneLevelRoot>(), loader.CurrLevelRoot);
        Assert.Equal(LevelName.Level1, progress.GetLevel());
        Assert.True(progress.GetLevelUnlocked(LevelName.Level1));
        Assert.Equal(new Vector3(7f, 1f, 0f), casey.ResetPosition);
        Assert.Equal(new Vector3(7f, 1f, 0f), ActorSphynx.currInstance.ResetPosition);
        Assert.Equal(new Vector3(3f, 2f, 0f), casey.transform.position);

        LevelCompletePanelController complete = panels.levelCompletePanelController;
        // The level-complete page is wired by hand, as the inspector would do it, because the
        // panel writes its score label and uses its twitter button.
        var page = new GameObject("LevelComplete", typeof(UIPanel), typeof(UIFBFriendLevelFiller));
        page.transform.parent = panels.panelParent;
        complete.currScore = Add<UILabel>(page, "Score", Vector3.zero);
        complete.twitterButton = Add<UIButton>(page, "Twitter", Vector3.zero);
        // Finishing puzzle OneA with 640000 gives Level1 a score. NextLevel must carry it into the
        // level's best score.
        progress.StartPuzzle(PuzzleIdentifier.OneA);
        progress.FinishPuzzle(new ProgressManager.PuzzleData { score = 640000 });
        // Logged captures what the action writes to the log, so the finish-level report can be
        // checked in it.
        string log = Logged(() => loader.NextLevel());

        Assert.Equal(640000, progress.GetBestLevelScore(LevelName.Level1));
        Assert.Equal(progress.GetCurrLevelTime(), progress.GetBestLevelTime(LevelName.Level1));
        Assert.Contains("\"eventId\":\"Finish Level Level1\"", log);
        Assert.Same(complete, panels.currentPanelController);
        Assert.Equal("640000", complete.currScore.text);
        // Continuing from the complete panel must not report the level a second time. Level2 is
        // still locked, so the locked-level panel opens, and after half a second Level1 is still
        // the loaded level.
        log = Logged(() => complete.SendMessage("ClickContinue"));
        Assert.DoesNotContain("Finish Level", log);
        Assert.Same(panels.lockedLevelPanelController, panels.currentPanelController);
        PlayerLoop.Run(0.5f);
        Assert.Equal("Level1", Application.loadedLevelName);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void SaveSlotKeepsProgressThroughARestartAndClears()
    {
        ProgressManager progress = NewManager<ProgressManager>();
        // Every value below is stored under slot 1, and after the restart the fresh manager is
        // expected to come back on that slot.
        progress.gameSlot = 1;
        progress.SetLevel(LevelName.Level1);
        // The two additions give 7 gems for the level. After FinishLevel, save and restart, the
        // asserts expect all 7 in the permanent value and 0 in the level value.
        progress.AddProgressValue(ProgressCode.Gems, 5);
        progress.AddProgressValue(ProgressCode.Gems, 2);
        progress.SetPermanentProgressValue(ProgressCode.AtlasSeen, 1);
        progress.StartPuzzle(PuzzleIdentifier.TwoA);
        // One puzzle result sets two records: TwoA's best puzzle score and Level1's best level
        // score are both expected to be 700000.
        progress.FinishPuzzle(new ProgressManager.PuzzleData { score = 700000, medals = 2, time = 45000 });
        progress.FinishLevel();
        progress.SetCheckpointID(2);
        progress.SetLives(4);
        progress.SaveProgress();
        // The time is read after SaveProgress, so the restored time played and the best time of
        // Level1 must both match it exactly.
        long played = progress.GetTimePlayed();

        RestartEngine();
        progress = NewManager<ProgressManager>();

        Assert.Equal(1, progress.gameSlot);
        Assert.Equal(LevelName.Level1, progress.GetLevel());
        Assert.True(progress.GetLevelUnlocked(LevelName.Level1));
        Assert.False(progress.GetLevelUnlocked(LevelName.Level2));
        Assert.Equal(7, progress.GetPermanentProgressValue(ProgressCode.Gems));
        Assert.Equal(0, progress.GetLevelProgressValue(ProgressCode.Gems));
        Assert.True(progress.HasCollected(ProgressCode.AtlasSeen));
        Assert.Equal(700000, progress.GetBestPuzzleScore(PuzzleIdentifier.TwoA));
        Assert.Equal(700000, progress.GetBestLevelScore(LevelName.Level1));
        Assert.Equal(played, progress.GetBestLevelTime(LevelName.Level1));
        Assert.Equal(played, progress.GetTimePlayed());
        Assert.Equal(2, progress.GetCheckpointID());
        Assert.Equal(4, progress.GetLives());

        // Clearing slot 1 and restarting must reset the gems, the scores and the checkpoint to 0,
        // and the lives to DEFAULT_LIVES.
        progress.ClearProgress(1);
        RestartEngine();
        progress = NewManager<ProgressManager>();
        // The slot is chosen again after the restart, so the getters below read slot 1's cleared
        // values.
        progress.gameSlot = 1;
        Assert.Equal(0, progress.GetAggregateProgressValue(ProgressCode.Gems));
        Assert.Equal(0, progress.GetBestLevelScore(LevelName.Level1));
        Assert.Equal(0, progress.GetCheckpointID());
        Assert.Equal(ProgressManager.DEFAULT_LIVES, progress.GetLives());
    }

    [Fact]
    public void ClearingAnotherOrAMissingSlotLeavesTheCurrentSlot()
    {
        ProgressManager progress = NewManager<ProgressManager>();
        progress.gameSlot = 2;
        progress.AddProgressValue(ProgressCode.Gems, 3);
        progress.SaveProgress();

        // Slot 0 is another slot and NUM_GAME_SLOTS + 1 is past the last slot. Neither call may
        // change gameSlot 2 or its 3 saved gems.
        progress.ClearProgress(0);
        progress.ClearProgress(ProgressManager.NUM_GAME_SLOTS + 1);

        Assert.Equal(2, progress.gameSlot);
        Assert.Equal(3, progress.GetAggregateProgressValue(ProgressCode.Gems));
    }

    [Fact]
    public void PuzzleRunIsTimedScoredRecordedShownAndReported()
    {
        PuzzleSummaryPanelController summary = BootIntoLevel();
        // Puzzle TwoA sets a perfect time of 600 seconds and allows 1 death.
        PuzzleObserver puzzle = Puzzle(PuzzleIdentifier.TwoA, 600f, 1);
        // The new puzzle objects get one frame before any door is crossed.
        PlayerLoop.Step();

        // Crossing the entrance starts the run. The two Sphynx injuries in between are reported as
        // "sphynx stuns":"2", and crossing the exit ends the run.
        PassDoor(puzzle.Entrance);
        ActorSphynx.currInstance.Injure();
        ActorSphynx.currInstance.Injure();
        string log = Logged(() => PassDoor(puzzle.Exit));

        ProgressManager progress = ProgressManager.GetInstance;
        int score = progress.GetBestPuzzleScore(PuzzleIdentifier.TwoA);
        Assert.InRange(score, 799000, 799999);          // 7 x 100000 and almost all of the time budget
        Assert.Equal(2, progress.GetCurrPuzzleMedals());  // one stun past the allowed deaths: silver
        Assert.Same(summary, PanelManager.GetInstance.currentPanelController);
        // The score label must show the best score as a plain decimal string.
        Assert.Equal(score.ToString(), summary.LabelScore.text);
        // With 2 medals, the second sprite shows silver and the third shows the disabled sprite
        // name "none".
        Assert.Equal("silver", summary.medals[1].spriteName);
        Assert.Equal("none", summary.medals[2].spriteName);
        Assert.Contains("\"eventId\":\"Puzzle TwoA\"", log);
        Assert.Contains("\"sphynx stuns\":\"2\"", log);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void PuzzleMedalNeedsBothTheTimeAndTheDeathLimitForGold()
    {
        BootIntoLevel();
        ProgressManager progress = ProgressManager.GetInstance;
        // Three puzzles share one level. Gold has 600 seconds and no deaths allowed. Late has a
        // 0.01-second perfect time, which the 30 ms wait between its doors exceeds threefold.
        // Bronze has 600 seconds and allows 1 death.
        PuzzleObserver gold = Puzzle(PuzzleIdentifier.OneA, 600f, 0);
        PuzzleObserver late = Puzzle(PuzzleIdentifier.OneB, 0.01f, 0);
        PuzzleObserver bronze = Puzzle(PuzzleIdentifier.TwoB, 600f, 1);
        PlayerLoop.Step();

        PassDoor(gold.Entrance);
        PassDoor(gold.Exit);
        // A run with no injuries inside the time earns 3 medals and must also unlock the "Perfect
        // OneA" achievement.
        Assert.Equal(3, progress.GetCurrPuzzleMedals());
        Assert.True(AchievementsManager.GetInstance.AchievementsTable.Achievements.Find(a => a.Title == "Perfect OneA").IsUnlocked);

        PassDoor(late.Entrance);
        System.Threading.Thread.Sleep(30);
        PassDoor(late.Exit);
        Assert.Equal(2, progress.GetCurrPuzzleMedals());
        Assert.InRange(progress.GetCurrPuzzleScore(), 0, 899999);   // past 1.5 x the perfect time the time term is negative

        PassDoor(bronze.Entrance);
        // Three injuries against 1 allowed death is 2 over, which earns 1 medal. The TwoA test's 1
        // over earned 2 medals.
        for (int i = 0; i < 3; i++) ActorSphynx.currInstance.Injure();
        PassDoor(bronze.Exit);
        Assert.Equal(1, progress.GetCurrPuzzleMedals());
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void PlayersComingFrom1015GetAdsOffAndTheLevelPack()
    {
        // The stored revision is set under the literal key "Revisioning.REVISION_KEY" and saved
        // before the restart, so the start finds a player coming from 1.0.15.
        PlayerPrefs.SetString("Revisioning.REVISION_KEY", "1.0.15");
        PlayerPrefs.Save();
        RestartEngine();
        StartTheGame();

        Assert.True(Revisioning.GetInstance.revisionChanged);
        // The start must overwrite the stored revision with the current one.
        Assert.Equal("1.0.16", PlayerPrefs.GetString("Revisioning.REVISION_KEY"));
        foreach (LevelName level in new[] { LevelName.Cutscene2, LevelName.Level2, LevelName.Level3, LevelName.Level4, LevelName.CutsceneFinal })
            Assert.True(SceneLoadManager.GetInstance.IsLevelAvailable(level));
        // Ads were disabled by the grant, so this call must not raise SKIPPED_KEY above 0.
        AdManager.GetInstance.RunInterstital();
        Assert.Equal(0, PlayerPrefs.GetInt(AdManager.SKIPPED_KEY, 0));   // disabled ads never reach the skip count
    }

    [Fact]
    public void OtherRevisionsAreRecordedWithoutTheGrant()
    {
        PlayerPrefs.SetString("Revisioning.REVISION_KEY", "1.0.13");
        PlayerPrefs.Save();
        RestartEngine();
        StartTheGame();
        Assert.True(Revisioning.GetInstance.revisionChanged);
        // An older revision other than 1.0.15 is still recorded as a change, but it must unlock no
        // levels and leave DISABLE_ADS_KEY at 0.
        Assert.False(SceneLoadManager.GetInstance.IsLevelAvailable(LevelName.Level2));
        Assert.False(PlayerPrefs.GetInt(AdManager.DISABLE_ADS_KEY, 0) != 0);

        RestartEngine();
        StartTheGame();
        // The first start wrote the current revision, so the second start sees no change.
        Assert.False(Revisioning.GetInstance.revisionChanged);
    }

    [Fact]
    public void SettingsComeFromASignedCacheElseFromTheDefaults()
    {
        // The cache file lives in persistentDataPath, and its name carries a "1.0-" prefix ahead
        // of the settings file name.
        string cache = Path.Combine(Application.persistentDataPath, "1.0-settings.json");
        const string cached = "{\"interstitialProviders\": [\"cached\"]}";
        Assert.Equal("adcolony", FirstProvider(LoadSettings()));   // first launch: no cache, and the web fails here

        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(cache, cached);
        // The signature is the lowercase hex MD5 of the cache's UTF-8 text. BitConverter gives
        // hyphen-separated upper-case pairs, and the hyphens are removed and the letters lowered.
        // Only a cache whose text matches this signature is used.
        PlayerPrefs.SetString("CloudSettings.SigKey:settings.json",
            BitConverter.ToString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(cached))).Replace("-", "").ToLower());
        PlayerPrefs.Save();
        RestartEngine();
        Assert.Equal("cached", FirstProvider(LoadSettings()));

        // Changing "cached" to "tampered" no longer matches the stored MD5, so the defaults'
        // "adcolony" must come back.
        File.WriteAllText(cache, cached.Replace("cached", "tampered"));
        RestartEngine();
        Assert.Equal("adcolony", FirstProvider(LoadSettings()));

        // The file is restored with its valid signature, but the stored revision is older. The
        // asserts expect the defaults to be used and the cache file deleted.
        File.WriteAllText(cache, cached);
        PlayerPrefs.SetString("Revisioning.REVISION_KEY", "1.0.13");
        PlayerPrefs.Save();
        RestartEngine();
        Assert.Equal("adcolony", FirstProvider(LoadSettings()));
        Assert.False(File.Exists(cache));
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void InterstitialsAreSkippedThenTriedInTheSettingsOrderAndAPauseReleasesThem()
    {
        // Two providers are given in priority order.
        AdManager ads = Ads("{\"interstitialProviders\": [\"adcolony\", \"flurry\"]}");
        // The first three calls only count skips: SKIPPED_KEY reaches 3 and nothing is presented.
        for (int i = 0; i < 3; i++) ads.RunInterstital();
        Assert.Equal(3, PlayerPrefs.GetInt(AdManager.SKIPPED_KEY));
        Assert.False(ads.presentingInterstitial);

        string log = Logged(() => ads.RunInterstital());     // AdColony has no video: Flurry shows one
        Assert.True(log.IndexOf("provider: adcolony") < log.IndexOf("provider: flurry"));
        Assert.True(ads.presentingInterstitial);
        Assert.Equal(AdStatus.Presenting, ads.lastAdStatus);
        // The provider's answer arrives as a message to the manager, and its status only changes
        // to Successful after the next frame.
        ads.SendMessage("ReceiveFlurryAdProviderResponse", AdProvider.SUCCESSFUL_RESPONSE);
        PlayerLoop.Step();
        Assert.Equal(AdStatus.Successful, ads.lastAdStatus);
        Assert.False(ads.presentingInterstitial);

        ads.RunInterstital();                                  // this time the answer never comes
        // Going to the background must clear the presenting flag even though no provider answered.
        // Coming back must not set it again.
        PlayerLoop.SendToAll("OnApplicationPause", true);
        Assert.False(ads.presentingInterstitial);
        PlayerLoop.SendToAll("OnApplicationPause", false);
        Assert.False(ads.presentingInterstitial);

        ads.DisableAds();
        // Once ads are disabled, RunInterstital logs "...disableAds". The flag is saved, so after
        // the restart a manager with only flurry must present nothing.
        Assert.Contains("...disableAds", Logged(() => ads.RunInterstital()));
        PlayerPrefs.Save();
        RestartEngine();
        ads = Ads("{\"interstitialProviders\": [\"flurry\"]}");
        ads.RunInterstital();
        Assert.False(ads.presentingInterstitial);
    }

    [Fact]
    public void PuzzleTweetWaitsForTheTwitterLoginAndUsesTheSettingsMessage()
    {
        StartTheGame();
        RankingManager ranking = RankingManager.GetInstance;
        DialogPanelController dialog = PanelManager.GetInstance.dialogPanelController;
        // The finally resets TwitterCombo's static test answer and signed-in user so later tests
        // do not start logged in.
        try
        {
            // While signed out, the report triggers the login dialog, which fails, so nothing is
            // posted.
            string log = Logged(() => ranking.ReportPuzzleTwitter(PuzzleIdentifier.TwoA, "gold", 812345));
            Assert.DoesNotContain("Twitter post", log);           // signed out: the login dialog fails

            Prime31.TwitterCombo.testLoginAnswer = "casey_fan";
            // A successful login must send the pending puzzle post, using the message from the
            // settings. It stores the user under TWITTER_KEY and shows the dialog titled Success.
            log = Logged(() => ranking.LoginTwitter());
            Assert.Contains("Twitter post: I scored 812345 on puzzle Two A and earned a gold medal!", log);
            Assert.Equal("casey_fan", PlayerPrefs.GetString(RankingManager.TWITTER_KEY));
            Assert.Same(dialog, PanelManager.GetInstance.currentPanelController);
            Assert.Equal("Success", dialog.localizeTitle.key);

            // Logging in again while already signed in shows the dialog with the Login title
            // instead.
            ranking.LoginTwitter();
            Assert.Equal("Login", dialog.localizeTitle.key);       // "Connect again?"
        }
        finally
        {
            Prime31.TwitterCombo.testLoginAnswer = null;
            Prime31.TwitterCombo.testSignedInUser = null;
        }
    }

    [Fact]
    public void CheckpointAndLevelFinishReportsGoOutWithTheirBucketsAndTheQueuedEvents()
    {
        BootIntoLevel();
        ProgressManager progress = ProgressManager.GetInstance;
        // Moving the start timestamp back by 47 × 60000 ms puts the level 47 minutes in. The
        // report's "minutes in" then buckets down to "40".
        progress.startTimestamp -= 47 * 60000;                    // 47 minutes into the level
        ActorCasey.currInstance.Lives = 4;
        TriggerCheckpoint checkpoint = Add<BoxCollider>(SceneLoadManager.GetInstance.CurrLevelRoot.gameObject, "Checkpoint", Vector3.zero).gameObject.AddComponent<TriggerCheckpoint>();
        checkpoint.checkpointID = 3;
        checkpoint.reportThis = true;
        // RestoreLives is off so Casey's 4 lives reach the report unchanged.
        checkpoint.RestoreLives = false;
        // Tutorial progress unlocks the Student achievement. Its queued event must go out together
        // with the checkpoint report.
        AchievementsManager.GetInstance.AddProgress(new AchievementCategory { Name = "Tutorial", Details = new List<AchievementDetail> { new AchievementDetail { FieldName = "ViewTutorials", Value = 1 } } });

        // The checkpoint's trigger is entered the way physics reports it, with Casey's collider.
        string log = Logged(() => checkpoint.SendMessage("OnTriggerEnter", ActorCasey.currInstance.collider));
        Assert.Contains("{\"eventId\":\"Achievement \",\"parameters\":{\"achievementId\":\"Student\",\"minutes in\":\"40\"}}", log);
        Assert.Contains("\"eventId\":\"Checkpoint Level1.3\"", log);
        Assert.Contains("\"casey lives\":\"4\"", log);
        Assert.Equal(3, progress.GetCheckpointID());

        progress.AddProgressValue(ProgressCode.Gems, 42);
        progress.AddProgressValue(ProgressCode.Deaths, 2);
        log = Logged(() => ReportingManager.GetInstance.ReportFinishLevel());
        Assert.Contains("\"eventId\":\"Finish Level Level1\"", log);
        // The 42 gems are reported in the "30" bucket, while the 2 deaths are reported exactly.
        Assert.Contains("\"gems collected\":\"30\"", log);
        Assert.Contains("\"casey deaths\":\"2\"", log);
        Assert.DoesNotContain("Checkpoint", log);                 // a flush sends each event once
    }

    [Fact]
    public void SoundsPlayByNameFromTheSoundListLoopAndMute()
    {
        // The clips are registered before the game starts so the sound list can load them by name.
        AudioClip flare = BlankClip("Files/FlareIgnite");
        AudioClip dig = BlankClip("Files/CatDig");
        StartTheGame();
        SoundSystem sound = SoundSystem.GetInstance;

        sound.Play("FlareIgnite");
        Assert.Same(flare, sound.SoundSource.lastOneShotClip);
        Assert.Equal(0.75f, sound.SoundSource.lastOneShotVolume);   // the list's volume 1 x the default 0.75

        sound.PlayLoop("CatDig");
        // The looping source is only expected to exist and play after a frame.
        PlayerLoop.Step();
        AudioSource loop = Array.Find(UnityEngine.Object.FindObjectsOfType<AudioSource>(), a => a.clip == dig);
        Assert.True(loop.isPlaying && loop.loop);
        sound.Mute(true);
        sound.Play("FlareIgnite");
        // Playing while muted adds no one-shot, so the count stays at the single earlier play.
        Assert.Equal(1, sound.SoundSource.oneShotCount);
        Assert.Equal(0f, loop.volume);
        sound.Mute(false);
        Assert.Equal(0.75f, loop.volume, 4);                         // unmuting restores the loop's volume
        sound.StopLoop("CatDig");
        // StopLoop only takes effect on the next frame, which destroys the loop's source.
        PlayerLoop.Step();
        Assert.True(loop == null);
    }

    [Fact]
    public void MusicPlaysALevelsTrackAtItsStoredVolumeAndStops()
    {
        BlankClip("Files/Music/Level1");
        // Only globalVolume is stored. The restart drops this component and its tracks, so the
        // fresh one is given the same track list again.
        var music = NewManager<MusicSystem>();
        music.Tracks = new List<MusicSystem.MusicTrack> { new MusicSystem.MusicTrack { Name = "Level1", Path = "Music/Level1", Volume = 0.8f } };
        music.globalVolume = 0.5f;
        RestartEngine();
        // The clip is registered again for the fresh engine.
        BlankClip("Files/Music/Level1");
        music = NewManager<MusicSystem>();
        music.Tracks = new List<MusicSystem.MusicTrack> { new MusicSystem.MusicTrack { Name = "Level1", Path = "Music/Level1", Volume = 0.8f } };

        // The level enum's name, Level1, matches the track's Name.
        music.Play(LevelName.Level1.ToString());
        Assert.Equal("Level1", music.currTrackName);
        Assert.True(music.audio.isPlaying && music.audio.loop);
        // The volume is the track's 0.8 times the stored 0.5, which gives 0.4.
        Assert.Equal(0.4f, music.audio.volume, 4);
        music.Stop();
        Assert.False(music.audio.isPlaying);
        music.Play("Level1");
        Assert.True(music.audio.isPlaying);
    }

    [Fact]
    public void DebugMenuOptionIsChosenWithThePadAndQuitsToTheMenu()
    {
        BootIntoLevel();
        // Enabling Gamepad_PCKeys on Sphynx lets the keyboard keys pressed below drive the menu.
        GameObject.Find("Sphynx").AddComponent<Gamepad_PCKeys>().Enabled = true;
        // Checkpoint 1 is set so the save on leaving the level can be seen under slot 0's key.
        ProgressManager.GetInstance.SetCheckpointID(1);
        GUIScreen.ShowScreen<DebugMenu>(false);
        DebugMenu menu = UnityEngine.Object.FindObjectOfType<DebugMenu>();

        MenuKey(menu, KeyCode.UpArrow);          // from Resume up to the last option
        MenuKey(menu, KeyCode.UpArrow);          // and up again: "Quit to Menu"
        MenuKey(menu, KeyCode.Space);
        // A second of frames lets the menu close and the main menu load.
        PlayerLoop.Run(1f);

        Assert.False(GUIScreen.Active);
        Assert.Equal("MainMenu", Application.loadedLevelName);
        Assert.Equal(1, PlayerPrefs.GetInt("SlotSerializer.LevelCHECKPOINT_KEY.0", -1));   // leaving the level saved it
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void DebugKeysKillTheCreaturesLineUpTheMixologyItemsAndTakeAScreenshot()
    {
        NewManager<AchievementsManager>();
        NewManager<ProgressManager>();
        // The debug object carries MarkDebug, Screencap and DebugInfo.
        var debug = new GameObject("Debug", typeof(MarkDebug), typeof(Screencap), typeof(DebugInfo));
        var skin = ScriptableObject.CreateInstance<GUISkin>();
        skin.customStyles = new[] { new GUIStyle { name = "DebugText" } };
        // A skin with a DebugText style is registered as the MainGUISkin resource before the debug
        // components draw.
        PlayerLoop.AddResource("MainGUISkin", skin);
        var mummy = new GameObject("Mummy").AddComponent<ActorMummy>();
        // The creatures are disabled so their own updates do not run. The K key must still destroy
        // both.
        mummy.enabled = false;
        var ghost = new GameObject("Ghost").AddComponent<Ghost>();
        ghost.enabled = false;
        new GameObject("Cauldron").transform.position = new Vector3(10f, 0f, 5f);
        var hairball = new GameObject("Hairball");
        // Six tenths of a second pass before the first key is tapped.
        PlayerLoop.Run(0.6f);
        debug.SendMessage("OnGUI");

        PlayerLoop.TapKey(KeyCode.K);
        Assert.True(mummy == null && ghost == null);
        // Killing the ghost counts as 1 illuminated ghost for the level.
        Assert.Equal(1, ProgressManager.GetInstance.GetLevelProgressValue(ProgressCode.IlluminatedGhosts));
        PlayerLoop.TapKey(KeyCode.Semicolon);
        // The Hairball ends 3 units past the cauldron's x of 10, 2 up, and on z 0 instead of the
        // cauldron's 5.
        Assert.Equal(new Vector3(13f, 2f, 0f), hairball.transform.position);   // third in line beside the cauldron
        Assert.Contains("CaptureScreenshot screencap.png x2", Logged(() => PlayerLoop.TapKey(KeyCode.P)));
        Assert.Empty(PlayerLoop.exceptions);
    }

    // ---- helpers ----

    /// <summary>
    /// Boots the start and loads Level1 with the heroes; the puzzle summary page's widgets are wired
    /// as the inspector would.
    /// </summary>
    private static PuzzleSummaryPanelController BootIntoLevel()
    {
        StartTheGame();
        // Level1 holds only a root and the heroes.
        PlayerLoop.RegisterLevel("Level1", () => Heroes(new GameObject("SceneLevelRoot").AddComponent<SceneLevelRoot>().gameObject));
        SceneLoadManager.GetInstance.LoadLevel(LevelName.Level1);
        PlayerLoop.Run(1f);

        PuzzleSummaryPanelController summary = PanelManager.GetInstance.puzzleSummaryPanelController;
        var page = new GameObject("PuzzleSummary", typeof(UIPanel));
        page.transform.parent = PanelManager.GetInstance.panelParent;
        // The page starts inactive; the summary panel is left to show it when it opens.
        page.SetActive(false);
        summary.puzzleTitle = page.AddComponent<UILocalize>();
        summary.LabelScore = Add<UILabel>(page, "Score", Vector3.zero);
        summary.LabelTime = Add<UILabel>(page, "Time", Vector3.zero);
        summary.LabelLivesUsed = Add<UILabel>(page, "Lives", Vector3.zero);
        summary.twitterButton = Add<UIButton>(page, "Twitter", Vector3.zero);
        summary.medals = new[] { Add<UISprite>(page, "M1", Vector3.zero), Add<UISprite>(page, "M2", Vector3.zero), Add<UISprite>(page, "M3", Vector3.zero) };
        // Sprite names line up with medal counts: index 0 is bronze, 1 silver, 2 gold.
        summary.medalSpriteNames = new[] { "bronze", "silver", "gold" };
        summary.disabledMedalSpriteName = "none";
        return summary;
    }

    /// <summary>A puzzle region of the current level: its observer with an entrance and an exit door.</summary>
    private static PuzzleObserver Puzzle(PuzzleIdentifier id, float perfectTime, int deaths)
    {
        var root = SceneLoadManager.GetInstance.CurrLevelRoot.gameObject;
        // The observer is a child of the current level root, so it belongs to the loaded level.
        PuzzleObserver puzzle = Add<PuzzleObserver>(root, "Puzzle" + id, Vector3.zero);
        puzzle.puzzleIdentifier = id;
        puzzle.PuzzleConfig = new PuzzleObserver.PuzzleScoreRange { PerfectTime = perfectTime, Deaths = deaths };
        // The doors sit at x -10 and 10 on either side of the observer.
        puzzle.Entrance = Door(root, "Entrance", -10f);
        puzzle.Exit = Door(root, "Exit", 10f);
        return puzzle;
    }

    /// <summary>
    /// Makes a trigger door with a BoxCollider under the root, with a child named Slider placed one
    /// unit further along x.
    /// </summary>
    private static AirlockDoor Door(GameObject root, string name, float x)
    {
        AirlockDoor door = Add<BoxCollider>(root, name, new Vector3(x, 0f, 0f)).gameObject.AddComponent<AirlockDoor>();
        Add<Transform>(door.gameObject, "Slider", new Vector3(x + 1f, 0f, 0f));
        return door;
    }

    /// <summary>Both heroes walk into the door's trigger, as the physics engine reports it.</summary>
    private static void PassDoor(AirlockDoor door)
    {
        // Casey enters first and Sphynx second, so each door event sees both heroes.
        door.SendMessage("OnTriggerEnter", ActorCasey.currInstance.collider);
        door.SendMessage("OnTriggerEnter", ActorSphynx.currInstance.collider);
    }

    /// <summary>
    /// A manager's CloudSettings as the start wires it, processed once; returns every parse it hands
    /// back over a second of frames.
    /// </summary>
    private static object LoadSettings()
    {
        NewManager<Revisioning>();
        var settings = NewManager<CloudSettings>();
        settings.fileName = "settings.json";
        settings.defaultSettings = (TextAsset)Resources.Load("settings.json", typeof(TextAsset));
        var parsed = new List<object>();
        // Each callback adds a parse. Assert.Single then requires exactly one over the second of
        // frames, so both a missing and a repeated callback fail the test.
        settings.ProcessSettings(data => parsed.Add(data));
        PlayerLoop.Run(1f);
        Assert.Single(parsed);
        return parsed[0];
    }

    /// <summary>
    /// The parsed JSON is expected as a Dictionary with its arrays as object[]. Any other shape
    /// throws InvalidCastException and fails the test.
    /// </summary>
    private static string FirstProvider(object settings)
    {
        return (string)((object[])((Dictionary<string, object>)settings)["interstitialProviders"])[0];
    }

    /// <summary>
    /// An AdManager as the start wires it, with the AdColony and Flurry providers, whose remote
    /// settings were cached by an earlier launch of this revision.
    /// </summary>
    private static AdManager Ads(string cachedSettings)
    {
        // Storing the current revision keeps the cache from being treated as coming from an older
        // revision and deleted.
        PlayerPrefs.SetString("Revisioning.REVISION_KEY", HALUtils.REVISION_NO);
        Directory.CreateDirectory(Application.persistentDataPath);
        // The cache is written before the manager exists, so the manager reads it when it
        // processes its settings.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "1.0-ads.json"), cachedSettings);
        NewManager<Revisioning>();
        var ads = NewManager<AdManager>();
        // The AdManager's object already carries a CloudSettings component, and it is configured
        // here before the first frame.
        var settings = ads.GetComponent<CloudSettings>();
        settings.fileName = "ads.json";
        settings.defaultSettings = (TextAsset)Resources.Load("settings.json", typeof(TextAsset));
        ads.gameObject.AddComponent<AdColonyAdProvider>().providerName = "adcolony";
        ads.gameObject.AddComponent<FlurryAdProvider>().providerName = "flurry";
        // One frame lets the manager and its providers start.
        PlayerLoop.Step();
        return ads;
    }

    /// <summary>A blank placeholder clip in Resources, where the sound and music systems load them.</summary>
    private static AudioClip BlankClip(string path)
    {
        // The clip's name is the last path segment, e.g. "Files/FlareIgnite" gives "FlareIgnite",
        // the name the sound systems play it by.
        var clip = new AudioClip { name = Path.GetFileName(path) };
        PlayerLoop.AddResource(path, clip);
        return clip;
    }

    /// <summary>A key held for a few frames and let go, with the immediate GUI drawn each frame.</summary>
    private static void MenuKey(GUIScreen screen, KeyCode key)
    {
        // The key is held through the first three steps and released before the fourth. Sending
        // OnGUI after each step lets the immediate-mode GUI see both the press and the release.
        PlayerLoop.PressKey(key);
        for (int i = 0; i < 6; i++)
        {
            if (i == 3) PlayerLoop.ReleaseKey(key);
            PlayerLoop.Step();
            if (screen != null) screen.SendMessage("OnGUI");
        }
    }

    /// <summary>
    /// Names the game object after the component type, e.g. "SoundSystem".
    /// </summary>
    private static T NewManager<T>() where T : Component
    {
        return new GameObject(typeof(T).Name).AddComponent<T>();
    }

    private static T Add<T>(GameObject parent, string name, Vector3 position) where T : Component
    {
        var go = new GameObject(name);
        // The parent is set first. transform.position is world space, so the given position holds
        // whatever the parent's transform is.
        go.transform.parent = parent.transform;
        go.transform.position = position;
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Casey and Sphynx as a level holds them, with the input manager that finds them; only their
    /// Awake runs (the actors' own play is not under test), Sphynx has what an injury needs.
    /// </summary>
    private static ActorCasey Heroes(GameObject root)
    {
        ActorCasey casey = Add<BoxCollider>(root, "Casey", Vector3.zero).gameObject.AddComponent<ActorCasey>();
        // The actors are disabled so only Awake runs and their Update does not.
        casey.enabled = false;
        var sphynx = Add<BoxCollider>(root, "Sphynx", Vector3.zero).gameObject;
        // Sphynx gets a Rigidbody, a GameCameraTarget and a DeathCloud, which is what an injury
        // needs.
        sphynx.AddComponent<Rigidbody>();
        sphynx.AddComponent<GameCameraTarget>();
        sphynx.AddComponent<ActorSphynx>().enabled = false;
        sphynx.GetComponent<ActorSphynx>().DeathCloud = new GameObject("DeathCloud");
        // The input manager is disabled as well.
        new GameObject("Input").AddComponent<PlayerInputManager>().enabled = false;
        return casey;
    }
}
