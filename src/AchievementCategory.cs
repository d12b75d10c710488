using System;
using System.Collections.Generic;

/// <summary>
/// A named group of progress fields: what the game reports to AchievementsManager.AddProgress, and
/// what an achievement requires.
/// </summary>
[Serializable]
public class AchievementCategory
{
    public string Name;
    public List<AchievementDetail> Details;
}
