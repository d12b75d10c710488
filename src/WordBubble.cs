/*
 * A timed speech bubble drawn with IMGUI above and to the left of a GameObject's screen position.
 * Create replaces any bubble already on the object and sets its text and lifetime. Start truncates
 * the text, loads the skin style and sizes the box. Update counts down and tracks the object on
 * screen, and OnGUI draws only while the HUD panel is current.
 */
using UnityEngine;

public class WordBubble:MonoBehaviour
{
	public float	TimeLeft;
	public string	Text;
	public Rect		rectSize;
	public GUIStyle	myStyle;
	public GUISkin	myGUISkin;
	public Vector2	vBoxLoc;
	
	private Vector2		vSize;
	private const int	TEXT_BOX_WIDTH = 500;
	private const int	MAX_TEXT_LENGTH = 255;
	public float		fBuffer = 50;
	
	
	public static WordBubble Create( string sMessage, GameObject oObject, float minTime, float maxTime )
	{
		WordBubble bubble = oObject.GetComponent< WordBubble >();
		
		if( bubble != null )
		{
			// Destroy removes the old component only at the end of the frame, so for a moment the
			// new one sits alongside it.
			bubble.End();
		}
		
		bubble = oObject.AddComponent< WordBubble >();
		bubble.Text = sMessage;
		// This is integer division: a 20-character message with a minTime of 2 gives 20/8 = 2, so
		// 4 s, which is then capped at maxTime.
		bubble.TimeLeft = sMessage.Length/8 + minTime;
		
		if( bubble.TimeLeft > maxTime )
		{
			bubble.TimeLeft = maxTime;
		}
		
		return bubble;
	}
	
	// Use this for initialization
	void Start ()
	{
		myStyle = new GUIStyle();
			
		if( Text.Length > MAX_TEXT_LENGTH )
			Text = Text.Remove( MAX_TEXT_LENGTH );
		
		myGUISkin = Resources.Load( "MainGUISkin" ) as GUISkin;
		myStyle = myGUISkin.FindStyle( "WordBubble" );
		CalcFontSize();
		
		CalcBoxDimensions();
	}

	void Update () {
		TimeLeft -= Time.deltaTime;
		if( TimeLeft <= 0 )
		{
			End();
		}
		
		//get location of object
		vBoxLoc = Camera.mainCamera.WorldToScreenPoint(this.transform.position);
		// Screen points have y pointing up while GUI rects have y pointing down, so y is flipped.
		vBoxLoc.y = Screen.height - vBoxLoc.y;
		// Subtracting the box size plus fBuffer puts the box up and to the left of the object.
		vBoxLoc.x -= rectSize.width + fBuffer;
		vBoxLoc.y -= rectSize.height + fBuffer;
	}
	
	void OnGUI()
	{
		if(Singleton<PanelManager>.GetInstance.currentPanelController!=Singleton<PanelManager>.GetInstance.hudPanelController)
			return;
			
		GUI.skin = myGUISkin;
		rectSize.x = vBoxLoc.x;
		rectSize.y = vBoxLoc.y;
		GUI.Box( rectSize, Text, myStyle );
	}
	
	void CalcBoxDimensions()
	{
		GUIContent content = new GUIContent( Text );
		// The width is a quarter of the screen, and the height comes from wrapping the text at
		// that width.
		vSize.x = Screen.width / 4;
		myStyle.wordWrap = true;
		vSize.y = myStyle.CalcHeight(content, vSize.x );
		rectSize = new Rect( vBoxLoc.x, vBoxLoc.y, vSize.x, vSize.y );
        // Overwrites any fBuffer value set in the Inspector with a twentieth of the screen width.
        fBuffer = Screen.width / 20;
	}
	
	void CalcFontSize()
	{
		myStyle.fontSize = 22;
	}
	
	public void End()
	{
		Destroy( this );
	}
} // -- class
