using System.Collections.Generic;

/// <summary>
/// The friends with a score on a puzzle, best first.
/// </summary>
public class UIFBFriendPuzzleFiller : UIFBFriendFiller<PuzzleIdentifier>
{
    protected override List<FBFriend> SortFriends(RankingManager rankingManager, PuzzleIdentifier puzzle)
    {
        return rankingManager.SortByPuzzle(puzzle);
    }
}
