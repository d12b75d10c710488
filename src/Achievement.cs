/*
 * Serializable achievement records with title, description, prefixed icon name, unlock flag and
 * requirements, plus a separate named integer detail.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class AchievementDetail {
	public string FieldName;
	public int Value;
}
[System.Serializable]
public class Achievement {
	public string Title;
	public string Description;
	private string _iconSprite;
	public string IconSprite {
		// The setter stores the raw name and the getter adds the prefix on every read, so setting
		// "gold" reads back as "icon_achievement_gold".
		get { return "icon_achievement_" + _iconSprite; }
		set { _iconSprite = value; }
	}
	public bool IsUnlocked;
	public List<AchievementCategory> Requirements;
}
