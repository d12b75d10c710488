using UnityEngine;

/// <summary>
/// Lazily creates and caches shared textures: a 2x2 black texture built in code, and two loaded by
/// name from Resources. A cached texture that Unity has destroyed compares equal to null, so the
/// next access rebuilds or reloads it.
/// </summary>
public static class GUICommonTextures {
	private static Texture2D s_blackTexture;
	private static Texture2D s_loadingTexture;
	private static Texture2D s_creditsTexture;
	
	public static Texture2D BlackTexture {
		get {
			if(s_blackTexture == null) {
				s_blackTexture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
				s_blackTexture.SetPixel(0, 0, Color.black);
				s_blackTexture.SetPixel(0, 1, Color.black);
				s_blackTexture.SetPixel(1, 0, Color.black);
				s_blackTexture.SetPixel(1, 1, Color.black);
				s_blackTexture.Apply();
			}
			
			return s_blackTexture;
		}
	}
	
	public static Texture2D LoadingTexture {
		get {
			if(s_loadingTexture == null) {
				s_loadingTexture = (Texture2D)Resources.Load("LoadingScreen");
			}
			
			return s_loadingTexture;
		}
	}
	
	public static Texture2D CreditsTexture {
		get {
			if(s_creditsTexture == null) {
				s_creditsTexture = (Texture2D)Resources.Load("Credits");
			}
			
			return s_creditsTexture;
		}
	}
}
