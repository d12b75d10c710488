/*
 * Collects gameplay analytics events and sends them to Flurry in batches. Each report method
 * gathers values from the progress, input and scene managers, turns times and gem counts into
 * coarse buckets, and queues an event through NoteEvent. FlushEvents then serializes the whole
 * queue into one JSON array for FlurryReporting.LogEvents and starts a fresh queue. The SDK is
 * prepared in Awake before anything else and stopped in OnDestroy after a last flush.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReportingManager : Singleton<ReportingManager>
{
    /// <summary>
    /// Pending events, each a dictionary holding eventId and the parameters passed to NoteEvent.
    /// </summary>
    List<Dictionary<string, object>> eventReports = new List<Dictionary<string, object>>();

    void Awake()
    {
        if( SingletonFailure() ) return;

        // prepare flurry analytics. this must be called before any other method is called:
        FlurryReporting.PrepSDK( Globals.flurryKey );
    }

    /// <summary>
    /// Flushing before StopSDK sends events that were only queued, such as achievements, while the
    /// SDK is still running.
    /// </summary>
    void OnDestroy()
    {
        FlushEvents();
        // Shut the SDK
        FlurryReporting.StopSDK();
    }

    /// <summary>
    /// Without a PlayerInputManager instance nothing is queued. The event name joins the level and
    /// checkpoint id, giving for example "Checkpoint Level2.3", and the event is flushed at once.
    /// </summary>
    public void ReportCheckpoint( int checkpointID )
    {
        PlayerInputManager input = PlayerInputManager.Instance;
        if( null == input )
        {
            Debug.LogError( "Playerinputmanager is null" );
            return;
        }

        string name = Singleton<SceneLoadManager>.GetInstance.CurrLevelName + "." + checkpointID;
        string timeBucket = TimeBucket( Singleton<ProgressManager>.GetInstance.MsPlayedOnLevel() );
        string players = input.NumberOfPlayers.ToString();
        string gtControllers = PlayerInputManager.CountControllers_GT().ToString();
        string caseyLives = ActorCasey.currInstance.Lives.ToString();

        string eventName = "Checkpoint " + name;
        var dict = new Dictionary<string,string>() {
            { "minutes in", timeBucket },
            { "players", players },
            { "gt controllers", gtControllers },
            { "casey lives", caseyLives }
        };

        NoteEvent( eventName, dict );
        FlushEvents();
    }

    public void ReportFinishPuzzle( PuzzleIdentifier puzzleIdentifier, int caseyDeaths, int sphynxStuns )
    {
        PlayerInputManager input = PlayerInputManager.Instance;
        if( null == input )
        {
            Debug.LogError( "Playerinputmanager is null" );
            return;
        }
        string timeBucket = TimeBucket( Singleton<ProgressManager>.GetInstance.MsPlayedOnLevel() );
        // Two buckets are sent: time on the whole level and time on the current puzzle.
        string puzzleTimeBucket = TimeBucket( Singleton<ProgressManager>.GetInstance.GetCurrPuzzleTime() );
        string players = input.NumberOfPlayers.ToString();
        string gtControllers = PlayerInputManager.CountControllers_GT().ToString();

        string eventName = "Puzzle " + puzzleIdentifier;
        var dict = new Dictionary<string, string>() {
            { "minutes in", timeBucket },
            { "completion", puzzleTimeBucket },
            { "players", players },
            { "gt controllers", gtControllers },
            { "casey deaths", caseyDeaths.ToString() },
            { "sphynx stuns", sphynxStuns.ToString() }
        };

        NoteEvent( eventName, dict );
        FlushEvents();
    }

    public void ReportFinishLevel()
    {
        ProgressManager progress = Singleton<ProgressManager>.GetInstance;
        PlayerInputManager input = PlayerInputManager.Instance;
        if( null == input )
        {
            Debug.LogError( "Playerinputmanager is null" );
            return;
        }
        LevelName level = Singleton<SceneLoadManager>.GetInstance.CurrLevelName;
        string timeBucket = TimeBucket( Singleton<ProgressManager>.GetInstance.MsPlayedOnLevel() );
        string players = input.NumberOfPlayers.ToString();
        string gtControllers = PlayerInputManager.CountControllers_GT().ToString();
        // Gems are bucketed, while the other level counters are sent as exact numbers.
        string gems = CapitalBucket( progress.GetLevelProgressValue( ProgressCode.Gems ) );

        string levelName = "Finish Level " + level;
        var dict = new Dictionary<string,string>() {
            { "minutes in", timeBucket },
            { "players", players },
            { "gt controllers", gtControllers },
            { "gems collected", gems },
            { "casey deaths", progress.GetLevelProgressValue( ProgressCode.Deaths ).ToString() },
            { "undone mummies", progress.GetLevelProgressValue( ProgressCode.UndoneMummies ).ToString() },
            { "illuminated ghosts", progress.GetLevelProgressValue( ProgressCode.IlluminatedGhosts ).ToString() },
            { "quashed scarabs", progress.GetLevelProgressValue( ProgressCode.QuashedScarabs ).ToString() }
        };

        NoteEvent( levelName, dict );
        FlushEvents();
    }

    /// <summary>
    /// Queues without flushing, so the achievement leaves with the next flush, either from another
    /// report or from OnDestroy.
    /// </summary>
    public void ReportAchievement( Achievement achievement )
    {
        string timeBucket = TimeBucket( Singleton<ProgressManager>.GetInstance.MsPlayedOnLevel() );

        string eventName = "Achievement ";
        var dict = new Dictionary<string,string>() {
            { "achievementId", achievement.Title },
            { "minutes in", timeBucket }
        };

        NoteEvent( eventName, dict );
    }

    /// <summary>
    /// Only queues; nothing is sent until FlushEvents. The parameters dictionary is stored as
    /// given, null included.
    /// </summary>
    public void NoteEvent( string eventID, Dictionary<string, string> parameters = null )
    {
        Dictionary<string, object> newRep = new Dictionary<string, object>();
        newRep[ "eventId" ] = eventID;
        newRep[ "parameters" ] = parameters;

        eventReports.Add( newRep );
    }

    public void FlushEvents()
    {
        string eventReportsSerialized = JsonFx.Json.JsonWriter.Serialize( eventReports );
        FlurryReporting.LogEvents( eventReportsSerialized );

        // Replacing the list empties the queue; a flush with nothing queued still hands LogEvents
        // the serialized empty list.
        eventReports = new List<Dictionary<string, object>>();
    }

    /// <summary>
    /// Returns the largest breakpoint not above the value by scanning from the top: 1200 gives
    /// "1000", 250000 gives "100000", and anything under 5, negatives included, gives "0".
    /// </summary>
    public string CapitalBucket( int capital )
    {
        int[] capitalBreakpoints = new int[]{ 100000, 50000, 30000, 15000, 10000, 5000, 3000, 1500, 1000, 500, 300, 150, 100, 50, 30, 15, 10, 5 };
        foreach( int i in capitalBreakpoints )
        {
            if( capital >= i ) return i.ToString();
        }
        return "0";
    }

    /// <summary>
    /// Integer division truncates to whole minutes before the same top-down scan: 754000 ms is 12
    /// minutes and gives "10", 299999 ms is 4 minutes and gives "0", and anything from 90 minutes
    /// up gives "90".
    /// </summary>
    public string TimeBucket( long ms )
    {
        int minutes = (int)(ms / 60000);
        int[] timeBreakpoints = new int[]{ 90, 80, 70, 60, 50, 40, 30, 20, 10, 5 };
        foreach( int i in timeBreakpoints )
        {
            if( minutes >= i ) return i.ToString();
        }
        return "0";
    }
}
