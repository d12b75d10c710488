/*
 * Holds one friend's id, display name and picture, plus best level scores, best puzzle scores and
 * puzzle medal counts in arrays sized to the enum counts.
 */
using UnityEngine;
using System;

[Serializable]
public class FBFriend
{
    public string id;
    public string name;
    public Texture2D texture;
    public int[] levelBestScores = new int[Enum.GetValues(typeof(LevelName)).Length];
    public int[] puzzleBestScores = new int[Enum.GetValues(typeof(PuzzleIdentifier)).Length];
    public int[] puzzleMedalCounts = new int[Enum.GetValues(typeof(PuzzleIdentifier)).Length];

    public FBFriend(string friendId, string friendName)
    {
        id = friendId;
        name =friendName;
    }
}
