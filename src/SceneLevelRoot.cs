/*
 * Per-scene root that sets up and tears down a level. Awake loads the loader scene additively when
 * no SceneLoadManager exists. Start applies the ambient light, numbers the checkpoints, caches
 * every Room, starts the ambient loop and opens the scene's UI panel a frame later. StartProgress
 * and StopProgress move players to the saved checkpoint and save progress for Normal scenes,
 * SetSceneDarkness fades the ambient light through repeated Invoke calls, and the death methods
 * switch the panel manager to the quip panel.
 */
using UnityEngine;
using System.Collections;

public class SceneLevelRoot : VALVAVELBehaviour
{
    [SoundName]public string AmbientSoundLoop;

    public SceneType sceneType;
    public Color ambientLight = Color.white;
    public float lightTweenDuration = 0.4f;
    public float lightTweenRate = 0.05f;

    /// <summary>
    /// Each entry's position in this array becomes its checkpointID in Start, so reordering the
    /// array changes which checkpoint a saved ID points to.
    /// </summary>
    public TriggerCheckpoint[] checkpoints = new TriggerCheckpoint[0];
    public LevelName nextLevelName;

    private Color targetColor;
    private float tweenDurationLeft;

    public Room[] AllRooms
    {
        get; private set;
    }

    /// <summary>
    /// Forwards to the level root that SceneLoadManager holds, not necessarily this object.
    /// </summary>
    public static SceneLevelRoot Instance
    {
        get
        {
            return Singleton<SceneLoadManager>.GetInstance.CurrLevelRoot;
        }
    }

    void Awake()
    {
        if( null == Singleton<SceneLoadManager>.GetInstance )
        {
            Application.LoadLevelAdditive( "LoadScene" );
        }

        TriggerTheDark.CacheDarknessZones();
    }

    public GameObject InstantiateUnderRoomAtPoint( GameObject original, Vector3 pt, Quaternion rotation )
    {
        Room room = GetRoomAtPoint( pt );
        // Points outside every room are parented to this root.
        Transform parent = room != null ? room.transform : transform;
        return UnityTool.InstantiateUnderParent( original, pt, rotation, parent ); 
    }

    /// <summary>
    /// Returns null before Start fills AllRooms and after Unload clears it. Otherwise it returns
    /// the first room, in FindObjectsOfType order, whose Contains accepts the point, with z dropped
    /// by the Vector2 cast.
    /// </summary>
    public Room GetRoomAtPoint( Vector3 pt )
    {
        if( AllRooms == null )
        {
            return null;
        }
        foreach( Room r in AllRooms )
        {
            if( r.Contains( (Vector2)pt )  )
            {
                return r;
            }
        }
        return null;
    }

    void Start()
    {
        RenderSettings.ambientLight = ambientLight;
        Resources.UnloadUnusedAssets();

        StartCoroutine( PrepUI() );

        for( int i = 0; i < checkpoints.Length; i++ )
        {
            // Null slots are skipped but still use up their index.
            if( null == checkpoints[ i ] )
                continue;
            checkpoints[ i ].checkpointID = i;
        }

        AllRooms = GameObject.FindObjectsOfType( typeof( Room ) ) as Room[];

        if( !string.IsNullOrEmpty( AmbientSoundLoop ) )
        {
            Singleton<SoundSystem>.GetInstance.PlayLoop( AmbientSoundLoop );
        }
    }

    public void Unload()
    {
        // DontRequireReceiver lets the message go out even when no child handles
        // SceneLevelRootUnload.
        BroadcastMessage( "SceneLevelRootUnload", SendMessageOptions.DontRequireReceiver );
        AllRooms = null;
        Singleton<SoundSystem>.GetInstance.StopAllLoops();
        Singleton<GameCamera>.GetInstance.ClearCustomControllers();
    }

    IEnumerator PrepUI()
    {
        // give the panels one frame to perform Awake instantiation for safety
        yield return null;
        Singleton<PanelManager>.GetInstance.OpenSceneRootPanel( sceneType );
    }
    
    void OnApplicationPause( bool isPaused )
    {
        ProgressManager progress = Singleton<ProgressManager>.GetInstance;
        if( null == progress || progress.InvalidGameSlot() )
        {
            return;
        }
    }

    public void StartProgress()
    {
        if( sceneType == SceneType.Normal )
        {
            ProgressManager progress = Singleton<ProgressManager>.GetInstance;
            if( null == progress || progress.InvalidGameSlot() )
            {
                return;
            }
            int checkpointID = progress.GetCheckpointID();
            // IDs at or past the array's end skip the respawn setup without a warning.
            if( checkpointID < checkpoints.Length )
            {
                TriggerCheckpoint cp = checkpoints[ progress.GetCheckpointID() ];
                if( (cp != null) && (cp.externalRespawnPoint != null) )
                {
                    ActorCasey.currInstance.ResetPosition = cp.externalRespawnPoint.position;
                    ActorSphynx.currInstance.ResetPosition = cp.externalRespawnPoint.position;
                    // The Sphynx respawns from her injury reset point.
                    ActorSphynx.currInstance.InjuryResetPosition = cp.externalRespawnPoint.position;
                }
                else
                {
                    Debug.LogWarning( "Tried to respawn from null checkpoint ID " + progress.GetCheckpointID() );
                }
            }
        }
    }

    public void StopProgress()
    {
        if( sceneType == SceneType.Normal )
        {
            ProgressManager progress = Singleton<ProgressManager>.GetInstance;
            if( null == progress || progress.InvalidGameSlot() )
            {
                return;
            }
            progress.SaveProgress( true );
        }

        Singleton<ProgressManager>.GetInstance.ResetLevel();
    }

    public void SetSceneDarkness( bool isDark )
    {
        // Resets the remaining time, so every call restarts a full fade toward the new target.
        tweenDurationLeft = lightTweenDuration;
        targetColor = isDark ? Color.black : ambientLight;
        Invoke( "TweenAmbience", lightTweenRate );
    }

    void TweenAmbience()
    {
        // Each call moves the light by 1/n of the remaining gap, where n is the number of whole
        // steps left, so the fade is linear. With the defaults 0.4 and 0.05, n starts at about 8,
        // and a black-to-white gap moves about 0.125 per call. Once n drops below 1, the target is
        // set exactly and the chain stops.
        int numRemainingTweens = Mathf.FloorToInt( (tweenDurationLeft / lightTweenRate) );
        if( 1 > numRemainingTweens )
        {
            RenderSettings.ambientLight = targetColor;
            return;
        }

        Color dStep = (targetColor - RenderSettings.ambientLight) / (float)numRemainingTweens;
        RenderSettings.ambientLight += dStep;
        tweenDurationLeft -= lightTweenRate;

        Invoke( "TweenAmbience", lightTweenRate );
    }

    public void FinalDeath( QuipActor thoseResponsible, DeathType deathType )
    {
        Singleton<PanelManager>.GetInstance.currentPanelController = Singleton<PanelManager>.GetInstance.deathPanelController;
        Singleton<ProgressManager>.GetInstance.ResetLevel();

        // Final deaths hide the quip sprite and pass false to PickDeathQuip, while MinorDeath
        // shows it and passes true.
        Singleton<DeathQuipPanel>.GetInstance.quipSprite.alpha = 0f;
        Singleton<DeathQuipPanel>.GetInstance.PickDeathQuip( thoseResponsible, deathType, false );
        Singleton<DeathQuipPanel>.GetInstance.RequestAutocloseQuip();

        Singleton<PanelManager>.GetInstance.currentPanelController = Singleton<PanelManager>.GetInstance.quipPanelController;
    }

    public void MinorDeath( DeathType deathType )
    {
        Singleton<DeathQuipPanel>.GetInstance.quipSprite.alpha = 1f;
        // Every component on this object and its children that has a Reset method receives the
        // message, with no error when none has one.
        BroadcastMessage( "Reset", SendMessageOptions.DontRequireReceiver );

        Singleton<DeathQuipPanel>.GetInstance.PickDeathQuip( QuipActor.Casey, deathType, true );
        Singleton<DeathQuipPanel>.GetInstance.RequestAutocloseQuip();

        Singleton<PanelManager>.GetInstance.currentPanelController = Singleton<PanelManager>.GetInstance.quipPanelController;
    }
}
