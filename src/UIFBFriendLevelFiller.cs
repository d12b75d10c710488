using System.Collections.Generic;

/// <summary>
/// The friends with a score on a level, best first.
/// </summary>
public class UIFBFriendLevelFiller : UIFBFriendFiller<LevelName>
{
    protected override List<FBFriend> SortFriends(RankingManager rankingManager, LevelName level)
    {
        return rankingManager.SortByLevel(level);
    }
}
