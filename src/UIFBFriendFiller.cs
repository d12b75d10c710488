using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fills a grid with one FriendButton row per Facebook friend who has a score on a leaderboard
/// (a level or a puzzle), best first.
/// </summary>
public abstract class UIFBFriendFiller<T> : VALVAVELBehaviour where T : struct, IConvertible
{
    public GameObject friendButtonPrefab;
    public UIGrid friendGrid;

    private List<GameObject> rows = new List<GameObject>();

    public void ClearFriends()
    {
        foreach (GameObject row in rows)
        {
            Destroy(row);
        }
        rows.Clear();
        if (null != friendGrid)
        {
            friendGrid.repositionNow = true;
        }
    }

    protected abstract List<FBFriend> SortFriends(RankingManager rankingManager, T board);

    public void ShowFriendsFor(T board)
    {
        RankingManager rankingManager = Singleton<RankingManager>.GetInstance;
        if (null == rankingManager)
        {
            return;
        }
        List<FBFriend> friends = SortFriends(rankingManager, board);
        if (0 == friends.Count)
        {
            return;
        }
        if (null == friendButtonPrefab || null == friendGrid)
        {
            UnityTool.Fail(GetType().Name + " needs a friend button prefab and a grid", this);
            return;
        }
        foreach (FBFriend friend in friends)
        {
            GameObject row = (GameObject)Instantiate(friendButtonPrefab);
            row.transform.parent = friendGrid.transform;
            row.transform.localScale = Vector3.one;
            row.transform.localPosition = Vector3.zero;
            rows.Add(row);
            // Sorted by descending score, so the first friend without a score ends the list.
            if (!row.GetComponent<FriendButton>().SetFriend(friend, board, rows.Count))
            {
                break;
            }
        }
        friendGrid.repositionNow = true;
    }
}
