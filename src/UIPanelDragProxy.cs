/*
 * Turns arrow-key input into a drag of the attached UIDraggablePanel by px units.
 */
using UnityEngine;

[RequireComponent(typeof(UIDraggablePanel))]
public class UIPanelDragProxy : UIDragProxy {

	/// <summary>
	/// A shared fake touch, set as UICamera.currentTouch before Drag is called on the panel.
	/// </summary>
	private static UICamera.MouseOrTouch fakeController = new UICamera.MouseOrTouch();
	
	public override void SimulateDrag(KeyCode key, float px){
		UIDraggablePanel uidragpanel = GetComponent<UIDraggablePanel>();
		
		Vector3 vecMove=Vector3.zero;
		
		// Moves run opposite to the key: Left gives +x and Up gives -y, and any other key leaves a
		// zero move.
		switch (key){
		case KeyCode.LeftArrow:
			vecMove = new Vector3(px,0,0);
			break;
		case KeyCode.RightArrow:
			vecMove = new Vector3(-px,0,0);
			break;
		case KeyCode.UpArrow:
			vecMove = new Vector3(0,-px,0);
			break;
		case KeyCode.DownArrow:
			vecMove = new Vector3(0,px,0);
			break;
		}
		
		UICamera.currentTouch = fakeController;
		uidragpanel.Drag();
		uidragpanel.MoveAbsolute(vecMove);
	}
} // -- class
