/*
 * Links the game to Facebook and Twitter for friend score tables and status posts. Start asks
 * CloudSettings for remote settings, kept in cloudData for tweet templates, and then PrepSocial
 * hooks the login events. Once a Facebook session opens, the player's id is stored and
 * PullFBFriendData lists the users with app scores. Only after that list arrives do
 * PullFBLevelData and PullFBPuzzleData fill facebookFriends with each user's entries, asking to
 * delete entries that lose the comparison. SortByLevel and SortByPuzzle rank that table, and
 * tweets go through TwitterAuthCheck so they can wait for a login.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Prime31;
using JsonFx.Json;

/// <summary>
/// Start looks up CloudSettings on this same object, so this attribute makes Unity add one whenever
/// RankingManager is attached.
/// </summary>
[RequireComponent(typeof(CloudSettings))]

public class RankingManager : Singleton<RankingManager>
{
    /// <summary>
    /// Set from the reply to the "me" request once a session opens, and compared with friend keys
    /// to pick out the player's own entries.
    /// </summary>
    public string facebookId { get; private set; }
    public const string FACEBOOK_KEY = "RankingManager.FACEBOOK_KEY";
    public string twitterId { get; private set; }
    public const string TWITTER_KEY = "RankingManager.TWITTER_KEY";
    const string twitterrKey = "YOUR_TWITTER_CONSUMER_KEY";
    const string twitterSecret = "YOUR_TWITTER_CONSUMER_SECRET";
    const string facebookKey = "YOUR_FACEBOOK_APP_ID";
    const string facebookSecret = "YOUR_FACEBOOK_APP_SECRET";

    bool hasSettings = false;
    /// <summary>
    /// Remote settings from SetValues; null until that callback runs, or when the parsed data is
    /// not a string-keyed dictionary.
    /// </summary>
    Dictionary<string,object> cloudData;
    /// <summary>
    /// Score table keyed by Facebook user id; PullFBFriendData adds or replaces entries but never
    /// removes one, so users missing from a later listing stay in the table.
    /// </summary>
    Dictionary<string, FBFriend> facebookFriends = new Dictionary<string, FBFriend>();

    /// <summary>
    /// The one-shot login handler that TwitterAuthCheck leaves waiting, or null when none is
    /// pending.
    /// </summary>
    Action<string> doOnceWhenAuthorized;

    void Awake()
    {
        if (SingletonFailure()) return;
    }

    /// <summary>
    /// Adds a fake entry under "debug" with fixed scores and one medal per puzzle; its avatar
    /// texture is set whenever the coroutine's download ends.
    /// </summary>
    void CreateDebugData()
    {
        FBFriend friend = new FBFriend( "debug", "Debugging" );
        for( int i = 0; i < friend.levelBestScores.Length; i++ )
        {
            friend.levelBestScores[ i ] = 90210;
        }

        for( int i = 0; i < friend.puzzleBestScores.Length; i++ )
        {
            friend.puzzleBestScores[ i ] = 9876;
            friend.puzzleMedalCounts[ i ] = 1;
        }

        facebookFriends[ "debug" ] = friend;

        StartCoroutine( Facebook.instance.fetchImageAtUrl( "http://images.example/debug-avatar.png",
            tex => { friend.texture = tex; } ) );
    }

    /// <summary>
    /// Remembers the Twitter user on every successful login and persists it under TWITTER_KEY, then
    /// initialises the Twitter plugin. A Facebook session keeps the user under FACEBOOK_KEY and
    /// pulls the friends' scores.
    /// </summary>
    void PrepSocial()
    {
        // Facebook setup.
        FacebookManager.sessionOpenedEvent += () =>
        {
            // Asks only for the id field; a reply that is not a dictionary ends the handler
            // without storing an id or pulling friends.
            Facebook.instance.graphRequest( "me?fields=id", ( string error, object result ) =>
            {
                Dictionary<string, object> me = result as Dictionary<string, object>;
                if( me == null ) return;
                facebookId = me[ "id" ].ToString();
                VALVAVELStore.SetString( FACEBOOK_KEY, facebookId );
                VALVAVELStore.Save();
                PullFBFriendData();
            } );
        };
        FacebookCombo.init();

        // Twitter setup.
        TwitterManager.loginSucceededEvent += ( twitterID ) =>
        {
            // Save the appropriate twitter user.
            twitterId = twitterID;
            VALVAVELStore.SetString( TWITTER_KEY, twitterID );
            VALVAVELStore.Save();
        };
        TwitterCombo.init( twitterrKey, twitterSecret );
    }

    /// <summary>
    /// Sends one request per known user for their level completion entries. Each entry's best_score
    /// is compared with that user's current best for the mapped level: a score that is not lower is
    /// kept, and a lower one is marked for deletion. Entries count in response order, so after a
    /// kept 500, an entry of 450 is deleted, while another 500 is kept and, for the player, its id
    /// is recorded again.
    /// </summary>
    void PullFBLevelData()
    {
        foreach( string friendKey in facebookFriends.Keys )
        {
            // The fbrefresh parameter gets a new Guid on each call, so no two request URLs are the
            // same.
            Facebook.instance.graphRequest( friendKey + "/caseyandsphynx:complete?fields=data&fbrefresh=" + Guid.NewGuid(), 
                HTTPVerb.GET, ( string error, object result ) => 
            {
                Dictionary<string, object> root = result as Dictionary<string, object>;
                if( root == null )return;

                List<object> allAchievements = root[ "data" ] as List<object>;
                if( allAchievements == null ) return;

                foreach( Dictionary<string, object> achievement in allAchievements )
                {
                    Dictionary<string, object> dataEntry = achievement[ "data" ] as Dictionary<string, object>;

                    // Unboxing with (Int64) needs the parsed number to be exactly a boxed Int64;
                    // any other boxed type throws InvalidCastException.
                    Int64 scoreValue = (Int64)dataEntry[ "best_score" ];

                    Dictionary<string, object> levelData = (Dictionary<string,object>)dataEntry[ "level" ];
                    string levelId = (string)levelData[ "id" ];

                    // An id matching no level yields LevelName.MainMenu, so such entries are
                    // compared against that slot.
                    LevelName levelName = LevelFromFBGraphID( levelId );

                    if( facebookFriends[ friendKey ].levelBestScores[ (int)levelName ] <= (int)scoreValue )
                    {
                        facebookFriends[ friendKey ].levelBestScores[ (int)levelName ] = (int)scoreValue;
                        if( friendKey == facebookId )
                        {
                            // Records the player's own entry id for this level; no Save call
                            // follows here.
                            VALVAVELStore.SetString( LeaderboardIDKey( levelName ), achievement[ "id" ].ToString() );
                        }
                        Singleton<PanelManager>.GetInstance.levelCompletePanelController.CycleFriends();
                    }
                    else
                    {
                        // delete unnecessary data:
                        Dictionary<string, object> deleteParams = new Dictionary<string, object>()
                        {
                            { "method", "DELETE" }
                        };
                        // A POST carrying method=DELETE asks the Graph API to remove the entry;
                        // the reply is not examined.
                        Facebook.instance.graphRequest( achievement[ "id" ].ToString(), HTTPVerb.POST, deleteParams, ( string deleteError, object deleteResult ) =>
                        {} );
                    }
                }
            } );
        }
    }

    /// <summary>
    /// Mirrors PullFBLevelData for puzzle solve entries with one more rule. An entry is kept only
    /// when its score is not below the current best and its medal_count is above zero, with
    /// medal_count taken as 0 when the field is missing. A score of 800 without medal_count is
    /// deleted even if it beats the best.
    /// </summary>
    void PullFBPuzzleData()
    {
        foreach( string friendKey in facebookFriends.Keys )
        {
            Facebook.instance.graphRequest( friendKey + "/caseyandsphynx:solve?fields=data&fbrefresh=" + Guid.NewGuid(), 
                HTTPVerb.GET, ( string error, object result ) => 
            {
                Dictionary<string, object> root = result as Dictionary<string, object>;
                if( root == null )return;

                List<object> allAchievements = root[ "data" ] as List<object>;
                if( allAchievements == null ) return;

                foreach( Dictionary<string, object> achievement in allAchievements )
                {
                    Dictionary<string, object> dataEntry = achievement[ "data" ] as Dictionary<string, object>;

                    Int64 medalValue = 0;
                    if( dataEntry.ContainsKey( "medal_count" ) )
                    {
                        medalValue = (Int64)dataEntry[ "medal_count" ];
                    }
                    Int64 scoreValue = (Int64)dataEntry[ "best_score" ];

                    Dictionary<string, object> puzzleData = (Dictionary<string,object>)dataEntry[ "puzzle" ];
                    string puzzleId = (string)puzzleData[ "id" ];

                    PuzzleIdentifier puzzleIdentifier = PuzzleFromFBGraphID( puzzleId );

                    if( facebookFriends[ friendKey ].puzzleBestScores[ (int)puzzleIdentifier ] <= (int)scoreValue && medalValue > 0 )
                    {
                        facebookFriends[ friendKey ].puzzleBestScores[ (int)puzzleIdentifier ] = (int)scoreValue;
                        facebookFriends[ friendKey ].puzzleMedalCounts[ (int)puzzleIdentifier ] = (int)medalValue;
                        if( friendKey == facebookId )
                        {
                            // Keeps the player's entry id under the key CapturePuzzleScoreFacebook
                            // checks, so its next post updates this entry instead of creating one.
                            VALVAVELStore.SetString( LeaderboardIDKey( puzzleIdentifier ), achievement[ "id" ].ToString() );
                        }
                        Singleton<PanelManager>.GetInstance.puzzleSummaryPanelController.CycleFriends();
                    }
                    else
                    {
                        // delete unnecessary data:
                        Dictionary<string, object> deleteParams = new Dictionary<string, object>()
                        {
                            { "method", "DELETE" }
                        };
                        Facebook.instance.graphRequest( achievement[ "id" ].ToString(), HTTPVerb.POST, deleteParams, ( string deleteError, object deleteResult ) =>
                        {} );
                    }
                }
            } );
        }
    }

    /// <summary>
    /// Reads the app's scores listing and replaces each listed user's entry with a fresh FBFriend,
    /// discarding scores gathered earlier. Each avatar loads in its own coroutine and lands in the
    /// table whenever it arrives, separately from the score pulls.
    /// </summary>
    void PullFBFriendData()
    {
        Facebook.instance.graphRequest( facebookKey + "/scores?fields=user&fbrefresh=" + Guid.NewGuid(), ( string err, object res ) =>
        {
            Dictionary<string, object> root = res as Dictionary<string, object>;
            if( root == null ) return;
            List<object> allScores = root[ "data" ] as List<object>;
            if( allScores == null ) return;
            foreach( Dictionary<string, object> score in allScores )
            {
                Dictionary<string, object> user = score[ "user" ] as Dictionary<string, object>;
                string friendKey = user[ "id" ].ToString();
                facebookFriends[ friendKey ] = new FBFriend( friendKey, user[ "name" ].ToString() );

                // fetch avatar image. we must use https because player credentials are being passed:
                StartCoroutine( Facebook.instance.fetchImageAtUrl( "https://graph.facebook.com/" + friendKey + "/picture?width=64&height=64&access_token=" + Facebook.instance.accessToken, tex => 
                                                                  {
                    facebookFriends[ friendKey ].texture = tex;
                } ) );
            }
            // Started inside the callback after the loop, so both pulls iterate the full, freshly
            // built key set.
            PullFBLevelData();
            PullFBPuzzleData();
        } );
    }

    /// <summary>
    /// Builds the store key from the enum member's name, so LevelName.Level2 gives
    /// "RankingManager.LeaderboardID.Level2"; level and puzzle keys stay apart only while no
    /// members of the two enums share a name.
    /// </summary>
    string LeaderboardIDKey<T>( T leaderboard ) where T : struct, IConvertible
    {
        return "RankingManager.LeaderboardID." + leaderboard.ToString();
    }

    /// <summary>
    /// Linear scan of every LevelName member; the first GetFBGraphID match wins, and no match
    /// returns MainMenu.
    /// </summary>
    LevelName LevelFromFBGraphID( string fbGraphID )
    {
        foreach( LevelName level in Enum.GetValues( typeof( LevelName ) ) )
        {
            if( fbGraphID == level.GetFBGraphID() ) 
            {
                return level;
            }
        }
        return LevelName.MainMenu;
    }

    PuzzleIdentifier PuzzleFromFBGraphID( string fbGraphID )
    {
        foreach( PuzzleIdentifier puzzle in Enum.GetValues( typeof( PuzzleIdentifier ) ) )
        {
            if( fbGraphID == puzzle.GetFBGraphID() )
            {
                return puzzle;
            }
        }
        return PuzzleIdentifier.None;
    }

    /// <summary>
    /// Sorts a copy of the table's values, leaving facebookFriends untouched. Comparing y against x
    /// gives descending order, so best scores 300, 900 and 500 come back as 900, 500, 300.
    /// List.Sort is not stable, so ties may come back in any order.
    /// </summary>
    public List<FBFriend> SortByPuzzle( PuzzleIdentifier puzzleId )
    {
        List<FBFriend> list = new List<FBFriend>( facebookFriends.Values );
        list.Sort( ( FBFriend x, FBFriend y ) =>
                  {
            return y.puzzleBestScores[ (int)puzzleId ].CompareTo( x.puzzleBestScores[ (int)puzzleId ] );
        } );
        return list;
    }

    public List<FBFriend> SortByLevel( LevelName levelName )
    {
        List<FBFriend> list = new List<FBFriend>( facebookFriends.Values );
        list.Sort( ( FBFriend x, FBFriend y ) =>
                  {
            return y.levelBestScores[ (int)levelName ].CompareTo( x.levelBestScores[ (int)levelName ] );
        } );
        return list;
    }

    void Start()
    {
        GetComponent<CloudSettings>().ProcessSettings( SetValues );
        PrepSocial();
    }

    void SetValues( object parsedData )
    { 
        hasSettings = true;
        cloudData = parsedData as Dictionary<string,object>;
    }

    /// <summary>
    /// With a session already open, the player confirms first: the confirm callback runs
    /// LoginFacebookAction and the other does nothing. Otherwise login starts at once.
    /// </summary>
    public void LoginFacebook()
    {
        if( FacebookCombo.isSessionValid() )
        {
            Singleton<PanelManager>.GetInstance.OpenDialog( "Login", "You appear to already be logged in to Facebook. Connect again?", 
                                             LoginFacebookAction,delegate {},null );
        }
        else
        {
            LoginFacebookAction();
        }
    }

    void LoginFacebookAction()
    {
        FacebookCombo.loginWithReadPermissions( new string[] { "user_games_activity", "friends_games_activity" } );
    }

    public void LoginTwitter()
    {
        if( TwitterCombo.isLoggedIn() )
        {
            Singleton<PanelManager>.GetInstance.OpenDialog( "Login", "You appear to already be logged in to Twitter. Connect again?", 
                                             LoginTwitterAction,delegate {},null );
        }
        else
        {
            LoginTwitterAction();
        }
    }

    void LoginTwitterAction()
    {
        TwitterCombo.showLoginDialog();
    }

    public void ReportLeaderboardAmount( string leaderboardName, int value )
    {
    }

    /// <summary>
    /// Runs the action now if logged in to Twitter. Otherwise it unsubscribes itself on the next
    /// successful login and then runs once.
    /// </summary>
    void TwitterAuthCheck( Action whenAuthorised )
    {
        if( TwitterCombo.isLoggedIn() )
        {
            whenAuthorised();
            return;
        }

        // ensure that if we get twitter login within a method's lifetime, execute that only before all else:
        if( doOnceWhenAuthorized != null )
        {
            // Only one pending action is kept: a second call before login unsubscribes the first
            // handler, whose action then never runs.
            TwitterManager.loginSucceededEvent -= doOnceWhenAuthorized;
        }
        // The handler unsubscribes and clears itself before running the action, so it fires on one
        // login only; PrepSocial's handler still gets that login and stores the Twitter id.
        doOnceWhenAuthorized = ( string obj ) =>
        {
            TwitterManager.loginSucceededEvent -= doOnceWhenAuthorized;
            doOnceWhenAuthorized = null;
            whenAuthorised();
        };
        TwitterManager.loginSucceededEvent += doOnceWhenAuthorized;
        TwitterCombo.showLoginDialog();
    }

    /// <summary>
    /// Posts the puzzle's solve as PullFBPuzzleData reads it back: the first post creates the
    /// player's entry and keeps its id, later posts update that entry.
    /// </summary>
    public void CapturePuzzleScoreFacebook( PuzzleIdentifier puzzleId, int medalCount, int bestScore )
    {
        if( !FacebookCombo.isSessionValid() ) return;

        Dictionary<string, object> solve = new Dictionary<string, object>()
        {
            { "puzzle", puzzleId.GetFBGraphID() },
            { "best_score", bestScore },
            { "medal_count", medalCount }
        };
        string entryId = VALVAVELStore.GetString( LeaderboardIDKey( puzzleId ), "" );
        if( entryId != "" )
        {
            // A stored id means the solve fields are posted to that entry to update it.
            Facebook.instance.graphRequest( entryId, HTTPVerb.POST, solve, ( string error, object result ) => {} );
            return;
        }
        // Creates the entry and saves the id from the reply, so the next call takes the update
        // path; a non-dictionary reply stores nothing.
        Facebook.instance.graphRequest( "me/caseyandsphynx:solve", HTTPVerb.POST, solve, ( string error, object result ) =>
        {
            Dictionary<string, object> entry = result as Dictionary<string, object>;
            if( entry == null ) return;
            VALVAVELStore.SetString( LeaderboardIDKey( puzzleId ), entry[ "id" ].ToString() );
            VALVAVELStore.Save();
        } );
    }

    /// <summary>
    /// Runs through TwitterAuthCheck, so the tweet may wait for a login. In the tw_puzzle_message
    /// template, $score, $puzzle and $rank are replaced, so "Got $score" with value 1200 becomes
    /// "Got 1200"; cloudData must already hold that key.
    /// </summary>
    public void ReportPuzzleTwitter( PuzzleIdentifier puzzleId, string rank, int value )
    {
        TwitterAuthCheck( () => {
            string statusUpdate = cloudData[ "tw_puzzle_message" ].ToString();
            statusUpdate = statusUpdate.Replace( "$score", value.ToString() ).Replace( "$puzzle", puzzleId.ToPlaintext() ).Replace( "$rank", rank );
            TwitterCombo.postStatusUpdate( statusUpdate );

            Singleton<PanelManager>.GetInstance.OpenDialog( "Success", "You have successfully posted to Twitter", () =>{}, null, null );
        } );
    }

    public void CaptureLevelScoreFacebook( LevelName levelName, int bestScore )
    {
    }

    /// <summary>
    /// Like ReportPuzzleTwitter, but uses tw_level_message, with only $score and $level replaced.
    /// </summary>
    public void ReportLevelTwitter( LevelName levelName, int value )
    {
        TwitterAuthCheck( () => {
            string statusUpdate = cloudData[ "tw_level_message" ].ToString();
            statusUpdate = statusUpdate.Replace( "$score", value.ToString() ).Replace( "$level", levelName.ToPlaintext() );
            TwitterCombo.postStatusUpdate( statusUpdate );

            Singleton<PanelManager>.GetInstance.OpenDialog( "Success", "You have successfully posted to Twitter", () =>{}, null, null );
        } );
    }

    public bool IsLeaderboardReady()
    {
        if( Globals.buildPlatformTarget == BuildPlatformTarget.GooglePlay )
        {
            return false;
        }
        return false;
    }

    public void ShowLeaderboards()
    {
    }
}
