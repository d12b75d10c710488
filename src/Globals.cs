/*
 * Game-wide constants: a currency label prefix, the level count, the build platform target and an
 * analytics key.
 */
using UnityEngine;

public class Globals {
    public const string CURRENCY_SYMBOL = "$^";
    public const int NUM_OF_LEVELS = 4;
	
	public static readonly BuildPlatformTarget buildPlatformTarget = BuildPlatformTarget.GooglePlayGT;
	
	
	public static readonly string flurryKey="YOUR_FLURRY_API_KEY";
	
	/// <summary>
	/// Fixed once the class is initialised, because buildPlatformTarget is static readonly.
	/// </summary>
	public static bool useGT
	{ get { return BuildPlatformTarget.None == buildPlatformTarget ||
                   BuildPlatformTarget.GooglePlayGT == buildPlatformTarget; } }
}
