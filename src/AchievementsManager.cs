/*
 * Loads the achievement table from a JSON resource, restores each achievement's unlock flag from
 * VALVAVELStore, and turns reported progress into unlocks. AddProgress adds each reported field's
 * value to a stored counter keyed by category and field name, then checks every still-locked
 * achievement against those counters. An achievement unlocks when each of its required counters
 * has reached its value. Unlocking stores the flag, shows the popup and reports it;
 * ClearAllAchievementProgress zeroes the counters and flags the table refers to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// Keeps the achievements table (Resources "achievements.json") with each achievement's unlock
/// state, adds up the progress the game reports and unlocks the achievements whose requirements
/// are all met. Progress and unlocks persist through VALVAVELStore.
/// </summary>
public class AchievementsManager : Singleton<AchievementsManager>
{
    const string TABLE_NAME = "achievements.json";

    [Serializable]
    public class Table
    {
        public List<Achievement> Achievements = new List<Achievement>();
    }

    public Table AchievementsTable { get; private set; }

    void Awake()
    {
        if (SingletonFailure())
            return;

        TextAsset text = Resources.Load(TABLE_NAME) as TextAsset;
        if (null == text)
        {
            UnityTool.Fail("Achievements table " + TABLE_NAME + " is missing", this);
            // An empty table keeps AddProgress and the other loops working when the resource is
            // missing.
            AchievementsTable = new Table();
            return;
        }
        JsonDataReader reader = new JsonDataReader(new JsonReaderSettings());
        AchievementsTable = reader.Deserialize(new StringReader(text.text), typeof(Table)) as Table;
        foreach (Achievement achievement in AchievementsTable.Achievements)
        {
            achievement.IsUnlocked = VALVAVELStore.GetBool(UnlockedKey(achievement), false);
        }
    }

    public void AddProgress(AchievementCategory category)
    {
        foreach (AchievementDetail detail in category.Details)
        {
            string key = ProgressKey(category.Name, detail.FieldName);
            // Counters accumulate across calls: reporting 2 and then 3 for the same category and
            // field stores 5.
            VALVAVELStore.SetInt(key, VALVAVELStore.GetInt(key, 0) + detail.Value);
        }

        foreach (Achievement achievement in AchievementsTable.Achievements)
        {
            // Checking only after all fields are added lets one report meet several requirements
            // at once. An achievement that is already unlocked is skipped, so each one unlocks
            // once.
            if (!achievement.IsUnlocked && RequirementsMet(achievement))
            {
                Unlock(achievement);
            }
        }
        VALVAVELStore.Save();
    }

    public void ClearAllAchievementProgress()
    {
        foreach (Achievement achievement in AchievementsTable.Achievements)
        {
            achievement.IsUnlocked = false;
            VALVAVELStore.SetBool(UnlockedKey(achievement), false);
            foreach (AchievementCategory category in achievement.Requirements)
            {
                foreach (AchievementDetail detail in category.Details)
                {
                    // Only counters named in some requirement are zeroed; progress stored under
                    // other keys stays.
                    VALVAVELStore.SetInt(ProgressKey(category.Name, detail.FieldName), 0);
                }
            }
        }
        VALVAVELStore.Save();
    }

    private bool RequirementsMet(Achievement achievement)
    {
        foreach (AchievementCategory category in achievement.Requirements)
        {
            foreach (AchievementDetail detail in category.Details)
            {
                // With a requirement of 10 and a stored 9 this fails; a missing counter is
                // compared as 0. An achievement with no requirement details counts as met.
                if (VALVAVELStore.GetInt(ProgressKey(category.Name, detail.FieldName), 0) < detail.Value)
                {
                    return false;
                }
            }
        }
        return true;
    }

    private void Unlock(Achievement achievement)
    {
        achievement.IsUnlocked = true;
        VALVAVELStore.SetBool(UnlockedKey(achievement), true);
        Debug.Log("Achievement unlocked: " + achievement.Title);

        AchievementUnlockedPanel panel = Singleton<AchievementUnlockedPanel>.GetInstance;
        if (null != panel)
        {
            panel.DisplayAchievementEarned(achievement);
        }
        ReportingManager reporting = Singleton<ReportingManager>.GetInstance;
        if (null != reporting)
        {
            reporting.ReportAchievement(achievement);
        }
    }

    private static string ProgressKey(string categoryName, string fieldName)
    {
        return "AchievementsManager.Progress." + categoryName + "." + fieldName;
    }

    private static string UnlockedKey(Achievement achievement)
    {
        // Keyed by title, so two achievements with the same title share one unlock flag.
        return "AchievementsManager.Unlocked." + achievement.Title;
    }
}
