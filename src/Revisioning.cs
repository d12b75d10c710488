/*
 * Tracks the app revision last played and reacts when it changes. Awake compares
 * HALUtils.GetRevisionNo with the stored revision, which reads NO_VERSION on a first launch. On a
 * mismatch it stores the new revision and, for players coming from either of the two revisions
 * named below, disables ads and marks the later levels and cutscenes available.
 */
using UnityEngine;

public class Revisioning : Singleton<Revisioning>
{
    public string currRevision { get; private set; }
    public bool revisionChanged { get; private set; }
    public const string NO_VERSION = "NO_VERSION";

    const string REVISION_KEY = "Revisioning.REVISION_KEY";

    void Awake()
    {
        if( SingletonFailure() ) return;

        currRevision = HALUtils.GetRevisionNo();
        string lastPlayedVersion = VALVAVELStore.GetString( REVISION_KEY, NO_VERSION );
        revisionChanged = currRevision != lastPlayedVersion;

        if( revisionChanged )
        {
            // Saving before the grants means the grant block runs only on the launch that first
            // sees the change.
            VALVAVELStore.SetString( REVISION_KEY, currRevision );
            VALVAVELStore.Save();

            // kill ads and unlock levels for users already on version 1.0.14 or 1.0.15
            if( "1.0.15" == lastPlayedVersion ||
                "1.0.14" == lastPlayedVersion )
            {
                Singleton<AdManager>.GetInstance.DisableAds();
                Singleton<SceneLoadManager>.GetInstance.MarkLevelAvailable( LevelName.Cutscene2 );
                Singleton<SceneLoadManager>.GetInstance.MarkLevelAvailable( LevelName.Level2 );
                Singleton<SceneLoadManager>.GetInstance.MarkLevelAvailable( LevelName.Cutscene3 );
                Singleton<SceneLoadManager>.GetInstance.MarkLevelAvailable( LevelName.Level3 );
                Singleton<SceneLoadManager>.GetInstance.MarkLevelAvailable( LevelName.Cutscene4 );
                Singleton<SceneLoadManager>.GetInstance.MarkLevelAvailable( LevelName.Level4 );
                Singleton<SceneLoadManager>.GetInstance.MarkLevelAvailable( LevelName.CutsceneFinal );
            }
        }
    }
}
