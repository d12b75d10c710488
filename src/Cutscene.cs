/*
 * Plays a cutscene as a chain of timed elements. CutsceneSequence starts each element and
 * schedules NextElement after that element's secondsDuration; NextElement ends the element and
 * begins the next. A static reference to the running sequence lets elements reach its camera and
 * end it. Start swaps the object named "Main Camera" for the cutscene camera, and
 * NotifyEndOfSequence swaps them back and loads the next level. The element subclasses end the
 * sequence, place or ease the camera, roll credits, or show and hide UI widgets.
 */
using UnityEngine;

public class CutsceneElement : VALVAVELBehaviour
{
	public float secondsDuration = 0.0f;
	public virtual bool SkipToHere()
	{
		return true;
	}
	public virtual void StartElement() { }
	public virtual void EndElement() { }
}

public class CutsceneSequence : VALVAVELBehaviour
{
	public static CutsceneSequence currentCustsceneSequence = null;
	public CutsceneElement[] cutsceneElements;
	public Camera cutsceneCamera;
	
	int cutsceneIndex = 0;

	GameObject _mainCameraCache;

	public void Start()
	{
		currentCustsceneSequence = this;
		Reset();
		_mainCameraCache = GameObject.Find("Main Camera");
		_mainCameraCache.SetActive(false);
		cutsceneCamera.gameObject.SetActive(true);
	}
	
	void BeginElement()
	{
		CutsceneElement element = cutsceneElements[cutsceneIndex];
		
		// start it
		element.StartElement();
		
		// get ready for the next element (only one may be pending, also when skipping through)
		CancelInvoke("NextElement");
		Invoke("NextElement", element.secondsDuration);
	}
	
	void NextElement()
	{
		// Once the last element has ended, the index equals the length, so later calls do nothing
		// and no further element is scheduled.
		if(cutsceneIndex >= cutsceneElements.Length)
			return;
		
		// end the current element
		CutsceneElement element = cutsceneElements[cutsceneIndex];
		element.EndElement();
		
		// get ready for the next one
		cutsceneIndex++;
		if(cutsceneIndex < cutsceneElements.Length)
		{
			BeginElement();
		}
	}
	
	public void Reset()
	{
		CancelInvoke("NextElement");
		cutsceneIndex = 0;
		BeginElement();
	}

	public void NotifyEndOfSequence()
	{
		// turn myself off
		currentCustsceneSequence = null;
		cutsceneCamera.gameObject.SetActive(false);
		_mainCameraCache.SetActive(true);
		Singleton<SceneLoadManager>.GetInstance.NextLevel();
	}

	public void NotifySkip()
	{
		// safely get to the next element
		CancelInvoke("NextElement");
		// Each step ends the current element and begins the next, so elements that are passed
		// through get both calls at once. The loop stops at the first element whose SkipToHere is
		// true. For example, at index 0 of [show, move, move, end], a skip ends show, passes both
		// moves, and stops on end.
		NextElement();
		
		// skip all skippable elements
		while(cutsceneIndex < cutsceneElements.Length && !cutsceneElements[cutsceneIndex].SkipToHere())
		{
			NextElement();
		}
		
		// if we skipped to the end, just finish the sequence (unless an EndCutscene already did)
		if(cutsceneIndex == cutsceneElements.Length && currentCustsceneSequence == this)
			NotifyEndOfSequence();
	}
}

public class EndCutscene : CutsceneElement
{
    public override void EndElement()
    {
        CutsceneSequence.currentCustsceneSequence.NotifyEndOfSequence();
        base.EndElement();
    }
}

public class FreezeCamera : CutsceneElement
{
    public Transform atTransform;

    public override void StartElement()
    {
		base.StartElement();
        CutsceneSequence.currentCustsceneSequence.cutsceneCamera.transform.position = atTransform.position;
        CutsceneSequence.currentCustsceneSequence.cutsceneCamera.transform.rotation = atTransform.rotation;
	}
}

public class MoveCamera : CutsceneElement
{
	public Transform startTransform;
	public Transform endTransform;
	
	bool isCurrent = false;
	float time = 0.0f;
	
	public override bool SkipToHere()
	{
		return false;
	}

	public override void StartElement()
	{
		base.StartElement();

		isCurrent = true;
		time = 0.0f;
		// Update is called once right away so the camera is placed on the path in the same frame
		// the element starts.
		Update();
	}
	
	public override void EndElement()
	{
		base.EndElement();
		// Deactivating the object stops Update, which would otherwise keep moving the camera
		// because isCurrent is never cleared.
		gameObject.SetActive(false); // i only have 1 duration...
	}

	void Update()
	{
		if(isCurrent)
		{
			time += Time.deltaTime;
			// The eased value clamps outside 0 to 1. For normalTime 0.5, lerp is 1 - 0.25 = 0.75,
			// so the camera moves fast at first and slows toward endTransform.
			float normalTime = time/secondsDuration;

			// this is an easy out
			float lerp = normalTime < 0.0f ? 0.0f : normalTime > 1.0f ? 1.0f : 1-(normalTime-1)*(normalTime-1);
			CutsceneSequence.currentCustsceneSequence.cutsceneCamera.transform.position
				= Vector3.Lerp(startTransform.position, endTransform.position, lerp);
			CutsceneSequence.currentCustsceneSequence.cutsceneCamera.transform.rotation
				= Quaternion.Lerp(startTransform.rotation, endTransform.rotation, lerp);

		}
	}
}

public class RollCredits : CutsceneElement
{
	public override void StartElement()
	{
		Singleton<PanelManager>.GetInstance.RollCredits();
	}
}

public class ShowOrHideThings : CutsceneElement
{
	public UILabel showLabel;
	public UISprite showSprite;
	public UIWidget[] showEverythingHere;

	public bool setToVisibleImmediately;
	public bool setToVisibleAfterDuration;

	/// <summary>
	/// All listed widgets start hidden. StartElement and EndElement then set them from the two
	/// flags.
	/// </summary>
	void Start() {
		EnableStuff(false);
	}
	public override void StartElement()
	{
		EnableStuff(setToVisibleImmediately);
		base.StartElement();
	}
	
	public override void EndElement()
	{
		EnableStuff(setToVisibleAfterDuration);
		base.EndElement();
	}
	
	void EnableStuff(bool on)
	{
		if(null != showLabel)
		{
			NGUITools.SetActive(showLabel.gameObject, on);
		}
		if(null != showSprite)
		{
			NGUITools.SetActive(showSprite.gameObject, on);
		}
		if(null != showEverythingHere)
		{
			foreach(UIWidget widget in showEverythingHere)
			{
				if(null == widget)
					continue;
				NGUITools.SetActive(widget.gameObject, on);
			}
		}
	}
}
