///@file PanelController.cs
using UnityEngine;
using System.Collections;

/// @class PanelController
/// @brief Controls the display and callbacks of a menu page.
public class PanelController : VALVAVELBehaviour
{
    /// <summary>
    /// Base for menu pages; opening and closing are applied at the end of the frame by a coroutine.
    /// </summary>
    public string panelName;
    public UIPanel panel;
    public GameObject defaultActive;
    public bool isBackButtonCapable = true;
    public bool isBannerCapable = false;
    public bool isOverlay = false;
    public bool isPausing = false;
    public bool earlyCycle = false;
    public string musicTrack;

    private bool panelOpen = false;

    public bool isPanelOpen
    {
        get { return panelOpen; }
    }

    void Awake()
    {
        if (panel == null)
        {
            panelOpen = false;
        }
        else
        {
            // Starts open only when the panel object is already active in the hierarchy.
            panelOpen = panel.gameObject.activeInHierarchy;
        }
    }

	void Start()
	{
		if (string.IsNullOrEmpty(panelName))
		{
			// An empty name falls back to the panel object's name, which CheckPanel uses for
			// lookup.
			panelName = panel.name;
		}
	}

    ///@brief Enable the panel and set it up with needed values.
    virtual public bool EnablePanel()
    {
        // Fails when the panel cannot be found or loaded, leaving it closed.
        panelOpen = CheckPanel();
        if (!panelOpen)
        {
            return false;
        }
        // Activation waits until the end of the frame and then calls UpdateGUI and selects
        // defaultActive.
        StartCoroutine(fixForRandomCrash());

        NGUITools.SetLayer(panel.gameObject, LayerMask.NameToLayer("GUI"));
        return true;
    }

    public virtual void Cycle()
    {
        if(CheckPanel() )
        {
            // Activates and deactivates at once, leaving the panel inactive.
            NGUITools.SetActive(panel.gameObject, true);
            NGUITools.SetActive(panel.gameObject, false);
        }
    }

    /// <summary>
    /// Finds the panel by name under panelParent, or instantiates it from Resources at UI/ plus the
    /// name.
    /// </summary>
    protected bool CheckPanel()
    {
        if (null == panel)
        {
            // Look for it in the scene graph at the panelParent
            foreach (Transform kid in Singleton<PanelManager>.GetInstance.panelParent.transform)
            {
                // A child with a matching name but no UIPanel is skipped and falls through to
                // loading.
                if (kid.name == panelName)
                {
					panel = kid.GetComponent<UIPanel>();
					if (null != panel)
					{
                        return true;
					}
                }
            }

            // Hard cached panel resources
            string path = "UI/" + panelName ;

            Debug.LogWarning( "Missing Panel, pulling panel JIT:" + path );
            panel = Resources.Load( path, typeof( UIPanel ) ) as UIPanel;
            if (null == panel)
            {
                Debug.LogError("Mising resource for panel: "+ panelName);
                return false;
            }
            panel = Instantiate(panel) as UIPanel;
            // The instance is renamed to panelName so later lookups find it by name.
            panel.name = panelName;
            panel.transform.parent = Singleton<PanelManager>.GetInstance.panelParent;
		}
        return true; // Returning the panel taht was already in the level or we created it from a prefab in Resources
    }

    ///@brief Disable the panel (NGUI "deactivate")
    virtual public void DisablePanel()
    {
        // Closing an already closed panel does nothing.
        if (!isPanelOpen)
        {
            return;
        }

        this.panelOpen = false;
        StartCoroutine(fixForRandomCrash());
    }

    /// @brief maybe due to Unity bugs, maybe an edge condition with NGUI, never sure what the issue truly was
    protected virtual IEnumerator fixForRandomCrash()
    {
        yield return new WaitForEndOfFrame();

        if(panel == null)
        {
            yield break;
        }

        // Applies whichever state panelOpen holds at the end of the frame, so the last open or
        // close call that frame wins.
        NGUITools.SetActive(panel.gameObject, panelOpen);

        if (panelOpen)
        {
            panel.gameObject.SendMessage("UpdateGUI", SendMessageOptions.DontRequireReceiver);
            if (null != defaultActive)
            {
                UICamera.selectedObject = defaultActive;
            }
        }
    }
}
