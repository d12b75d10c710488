using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Death Quip Panel class.
/// </summary>
[RequireComponent(typeof(UIPanel))]
public class DeathQuipPanel : Singleton<DeathQuipPanel> 
{
    public float secondsTillAutoClose = 2;
    public UILocalize quipLocalizer;
    public UISprite quipSprite;
    
    /// <summary>
    /// Indexed by the QuipActor saying the quip.
    /// </summary>
    public string[] spriteNames;
    public DeathQuip[] deathQuips;

    /// <summary>
    /// The "next" button should only appear during certain quips; when we're having a banter
    /// fight.
    /// </summary>
    public UIButton nextBanterButton;

    bool banterMode = false;
    List<Quip> banter;
    string interject;

    #region Timing properties
    bool autoClosing = false;
    float timeToClose;
    #endregion

    void Awake() 
    {
        if (SingletonFailure()) return;
    }

    public void RequestAutocloseQuip()
    {
        autoClosing = true;
        // Uses real time, so the close still fires while Time.timeScale is 0.
        timeToClose = Time.realtimeSinceStartup + secondsTillAutoClose;
    }


    void Update() 
    {
        if (autoClosing && Time.realtimeSinceStartup >= timeToClose)
            EndQuip();
    }

    /// <summary>
    /// Copies the list, so removing quips as they play leaves the caller's list intact. Pausing
    /// lasts until EndBanter.
    /// </summary>
    public void StartBanter(List<Quip> useBanter)
    {
        banterMode = true;
        Singleton<PanelManager>.GetInstance.quipPanelController.isPausing = true;
        banter = new List<Quip>(useBanter);

        ContinueBanter();
    }

    public void ContinueBanter()
    {
        if (banter == null)
            return;

        if (banter.Count == 0)
        {
            EndBanter();
            return;
        }

        // Quips play front to back, one per call. The call after the last one closes the panel and
        // ends the pause.
        Quip quip = banter[0];
        banter.Remove(quip);

        UseQuip(quip);
    }

    void EndBanter() 
    {
        EndQuip();
        Singleton<PanelManager>.GetInstance.quipPanelController.isPausing = false;
    }

    void EndQuip()
    {
        autoClosing = false;
        banterMode = false;
        Singleton<PanelManager>.GetInstance.ClosePanel(true);
    }


    /// <summary>
    ///  Pick a quip based on this DeathType
    /// </summary>
    public void PickDeathQuip(QuipActor quipActor, DeathType registeredDeathType, bool inGame)
    {
        // A pending interject overrides the weighted pick. It is cleared only once a quip with
        // that key is found; otherwise it stays pending.
        if (interject != null)
        {
            // Interjected by a quip we selected previously
            foreach (DeathQuip quip in deathQuips)
            {
                if (quip.textKey == interject)
                {
                    interject = null;
                    UseQuip(quip);
                    return;
                }
            }
        }


        // Find the total weighting for this set of death types
        int maxWeighting = 0;
        foreach (DeathQuip d in deathQuips)
        {
            int weight = d.WeightingOnDeath(quipActor, registeredDeathType, inGame);
            maxWeighting += weight;
        }

        // Pick a random weighted quip
        int randomWeighting = UnityEngine.Random.Range(0, maxWeighting);

        // The second pass rebuilds the same running sums. For weights 50, 0, 50 the total is 100,
        // and a roll of 60 picks the third quip. Zero-weight quips are never picked, and with a
        // total of 0 no quip passes, so nothing is shown.
        maxWeighting = 0;
        foreach (DeathQuip d in deathQuips)
        {
            maxWeighting += d.WeightingOnDeath(quipActor, registeredDeathType, inGame);
            if (maxWeighting > randomWeighting)
            {
                // Queues the follow-up line so the next death pick shows it first.
                if (d.textKey == "in_sphynx_at_casey1")
                    interject = "in_sphynx_at_casey2";

                UseQuip(d);
                break;
            }
        }
        return;
    }


    public void UseQuip(Quip quip)
    {
        if (nextBanterButton != null)
        {
            // The next button shows only in banter mode, and it takes selection so gamepad input
            // can advance the banter.
            NGUITools.SetActive(nextBanterButton.gameObject, banterMode);
            if (banterMode)
                UICamera.selectedObject = nextBanterButton.gameObject;
        }

        quipLocalizer.key = quip.textKey;
        quipLocalizer.Localize();
        // spriteNames is indexed by the QuipActor value, so it needs an entry for every actor that
        // says a quip.
        quipSprite.spriteName = spriteNames[(int)quip.saidBy];
        quipSprite.MakePixelPerfect();
    }
}

/// <summary>
/// Base quip class, that both death + level start quips inherit from.
/// </summary>
[Serializable]
public class Quip 
{
    public string textKey;
    public QuipActor saidBy;
}
