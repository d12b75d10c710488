using System;
using UnityEngine;

/// Keeps the camera pointed at the section bounds specified in this component
/// and the player's position. Implicitly turns off the scripts that follow the player
public class FixedCamConfig : VALVAVELBehaviour, ICameraController
{
	[System.Serializable]
	public class CameraSection
	{
		public Camera camera;
		public Bounds2D triggerBounds;
	}
	
	public Camera FullViewCamera;
	public CameraSection[] CameraSections;
	
	#region CameraController Implementation
	
	bool ICameraController.FixedUpdateWithCamera(Camera c)
	{
		// 10f is the smoothing factor passed to SmoothMoveTo.
		c.SmoothMoveTo(getActiveCamera(), 10f);
		// Always true, so as a controller this never finishes on its own.
		return true;
	}
	
	#endregion CameraController Implementation
	
	private void Start()
	{
		// Section cameras only mark positions; the main camera is moved to them.
		FullViewCamera.enabled = false;
		
		foreach (CameraSection sect in CameraSections)
		{
			sect.camera.enabled = false;
		}

		Singleton<GameCamera>.GetInstance.SetBaseController(this);
	}
	
	private Camera getActiveCamera()
	{
		GameCameraTarget caseyTarget  = ActorCasey.currInstance.GetComponent<GameCameraTarget>();
		GameCameraTarget sphynxTarget = ActorSphynx.currInstance.GetComponent<GameCameraTarget>();

		// True when a is enabled and inside, and b is disabled or inside as well; a disabled
		// character does not keep a section from being chosen.
		Func<CameraSection,GameCameraTarget,GameCameraTarget,bool> containsBothInSection = (sect, a, b) => 
		{
			// ONE of these characters (a) is enabled
			if (!a.Enabled || !sect.triggerBounds.Contains(a.transform.position))
			{
				return false;
			}
			
			return !b.Enabled || sect.triggerBounds.Contains(b.transform.position);
		};
		
		// Sections are tested in array order, so the first match wins where sections overlap.
		foreach (CameraSection section in CameraSections)
		{
			/// Check for a section that contains both characters, don't rely on priority
			/// since that is assigned locally, not compared from sister gametargets in this script
			if (containsBothInSection.Invoke(section, caseyTarget, sphynxTarget)
			||  containsBothInSection.Invoke(section, sphynxTarget, caseyTarget))
			{
				return section.camera;
			}
		}
		
		return FullViewCamera;
	}
}
