/*
 * Keeps one tooltip over its owning character for as long as MarkAsActive keeps being called. The
 * first call asks the HUD to create a container, and later calls only change its icon. Every call
 * restarts a 0.2 second timer, and when it expires the container is destroyed. While a container
 * exists, Update keeps it positioned above the owner.
 */
using UnityEngine;

class ToolTipMount : VALVAVELBehaviour
{
    private const float SECONDS_BEFORE_DISAPPEAR = 0.2f; 
	
	public string toolTipKey = string.Empty;
    private ToolTipContainer toolTipContainer;

	private ActorPlayerChar _owner;

    private void Start()
    {
        this.enabled = false;
    }

	public void MarkAsActive(string useIcon, ActorPlayerChar actor, float secondsBeforeDisappear = SECONDS_BEFORE_DISAPPEAR)
	{
        this.enabled = true;
		_owner = actor;

		if (null == toolTipContainer)
		{
			if (Singleton<HUDPanel>.GetInstance != null)
			{
				toolTipContainer = Singleton<HUDPanel>.GetInstance.CreateToolTip(this.toolTipKey, useIcon);
			}
		}
		else
		{
			// Through SetUseIcon, so the bubble shows or hides with the icon.
			toolTipContainer.SetUseIcon(useIcon);
		}

		CancelInvoke("EndToolTip");
		Invoke("EndToolTip", secondsBeforeDisappear);
	}

	void EndToolTip()
	{
		if (toolTipContainer != null && toolTipContainer.gameObject != null)
		{
			// The field keeps the destroyed reference, but Unity's null check then reports it as
			// null, so the next MarkAsActive creates a fresh container.
			Destroy(toolTipContainer.gameObject);
		}
	}

    private void Update()
    {
        if (null != toolTipContainer)
        {
			var cam = Singleton<GameCamera>.GetInstance.GetComponent<Camera>();
			// Projects a point 0.6 units above the owner's head into the viewport, then back into
			// the UI camera's world space, keeping the depth of the container's parent.
			var vpt = cam.WorldToViewportPoint(_owner.Head.position + Vector3.up * .6f);
			var vec = UICamera.mainCamera.ViewportToWorldPoint(vpt);

			vec.z = toolTipContainer.transform.parent.position.z;

			toolTipContainer.transform.position = vec;
        }
    }

    private void OnDestroy()
    {
        if (null != toolTipContainer && null != toolTipContainer.gameObject)
        {
            EndToolTip();
        }
    }
}
