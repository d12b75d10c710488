/*
 * Compile-time constants for the build platform and the analytics key.
 */
using UnityEngine;

public class RuntimeBuildTarget
{
    public const BuildPlatformTarget buildPlatformTarget = BuildPlatformTarget.GooglePlayGT;

    public const string flurryKey = "YOUR_FLURRY_API_KEY";
}
