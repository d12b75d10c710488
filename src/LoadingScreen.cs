/*
 * On every GUI pass, covers the full screen with black and draws the loading texture in a box over
 * it.
 */
using UnityEngine;

public class LoadingScreen : VALVAVELBehaviour
{
	void OnGUI()
	{
        Rect rect = new Rect(0, 0, Screen.width, Screen.height);

        GUI.DrawTexture(rect, GUICommonTextures.BlackTexture);
        GUI.Box(rect, GUICommonTextures.LoadingTexture);
	}
}
