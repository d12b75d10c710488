/*
 * Build platform targets; the default value (0) is AmazonGT, not None.
 */
using UnityEngine;

public enum BuildPlatformTarget
{
	AmazonGT,
	GooglePlayTHD,
	GooglePlayGT,
	iOS,
	SamsungGT,
	LinuxSteam,
	WindowsSteam,
	OSXSteam,
	WiiU,
	None,
	Developer,
	Amazon,
	GooglePlay
}
