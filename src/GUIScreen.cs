/*
 * Keeps at most one immediate-mode screen alive. ShowScreen closes any current screen, then adds a
 * T to a new GameObject, optionally caching timeScale and setting it to float.Epsilon. CloseScreen
 * restores the cached value, calls OnClose and destroys the object.
 */
using UnityEngine;

public abstract class GUIScreen : MonoBehaviour {
	private static GUIScreen s_currentGUIholder;
	private static float? s_timeScaleCache;
	
	public static bool Active {
		get {
			return s_currentGUIholder != null;
		}
	}
	
	public static void ShowScreen<T>(bool freezeTime) where T : GUIScreen {
		if (s_currentGUIholder != null)
				CloseScreen();
		s_currentGUIholder = (GUIScreen) (new GameObject()).AddComponent<T>();
		
		if (freezeTime) {
			s_timeScaleCache = Time.timeScale;
			Time.timeScale = float.Epsilon;
		}
		else {
			s_timeScaleCache = null;
		}
	}
	
	public static void CloseScreen() {
		if (s_currentGUIholder == null)
			return;
		
		if (s_timeScaleCache != null) {
			Time.timeScale = (float) s_timeScaleCache;
			s_timeScaleCache = null;
		}
		
		s_currentGUIholder.OnClose();
		Destroy(s_currentGUIholder.gameObject);
		s_currentGUIholder = null;
	}
	
	public virtual void OnClose() {}
}
