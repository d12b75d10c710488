/*
 * On click, shows the leaderboards through RankingManager if it reports ready; otherwise it only
 * logs a message.
 */
using UnityEngine;

public class UIOpenLeaderboard : VALVAVELBehaviour {
    void OnClick() {
        if (Singleton<RankingManager>.GetInstance.IsLeaderboardReady()) {
            Singleton<RankingManager>.GetInstance.ShowLeaderboards();
        }
        else {
            Debug.Log("Could not open leaderboards, AGSClient.IsServiceReady == false");
        }
    }
} // -- class
