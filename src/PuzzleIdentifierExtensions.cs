/*
 * Helpers turning a puzzle identifier into a spaced display name or a fixed graph-ID key string.
 */
using System;
using System.Text.RegularExpressions;

public static class PuzzleIdentifierExtensions
{
	public static string ToPlaintext(this PuzzleIdentifier puzzleID)
	{
		string input = puzzleID.ToString();
		// Inserts a space at each lowercase-to-digit, lowercase-to-uppercase, and
		// uppercase-before-capitalised-word boundary, so ThreeA becomes Three A.
		return Regex.Replace(input, "((?<=[a-z])(?=[0-9]))|((?<=[a-z])(?=[A-Z]))|((?<=[A-Z])(?=[A-Z][a-z]))", " ");
	}

	public static string GetFBGraphID(this PuzzleIdentifier puzzleIdentifier)
	{
		switch (puzzleIdentifier)
		{
		case PuzzleIdentifier.OneA:
			return "FB_GRAPH_ID_ONE_A";
		case PuzzleIdentifier.OneB:
			return "FB_GRAPH_ID_ONE_B";
		case PuzzleIdentifier.TwoA:
			return "FB_GRAPH_ID_TWO_A";
		case PuzzleIdentifier.TwoB:
			return "FB_GRAPH_ID_TWO_B";
		case PuzzleIdentifier.TwoC:
			return "FB_GRAPH_ID_TWO_C";
		case PuzzleIdentifier.ThreeA:
			return "FB_GRAPH_ID_THREE_A";
		case PuzzleIdentifier.ThreeB:
			return "FB_GRAPH_ID_THREE_B";
		case PuzzleIdentifier.ThreeC:
			return "FB_GRAPH_ID_THREE_C";
		case PuzzleIdentifier.ThreeD:
			return "FB_GRAPH_ID_THREE_D";
		case PuzzleIdentifier.ThreeE:
			return "FB_GRAPH_ID_THREE_E";
		case PuzzleIdentifier.FourA:
			return "FB_GRAPH_ID_FOUR_A";
		case PuzzleIdentifier.FourB:
			return "FB_GRAPH_ID_FOUR_B";
		case PuzzleIdentifier.FourC:
			return "FB_GRAPH_ID_FOUR_C";
		}
		// Any identifier without a case here yields null, which callers must handle.
		return null;
	}
}
