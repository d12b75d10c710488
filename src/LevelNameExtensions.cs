/*
 * Extension methods on LevelName: one spaces out the CamelCase enum name for display, and the
 * other maps each of the four levels to a graph ID string.
 */
using System.Text.RegularExpressions;

public static class LevelNameExtensions {
    public static string ToPlaintext(this LevelName levelName) {
        // For example, Level1 becomes "Level 1" because a space is inserted between a lowercase
        // letter and a digit.
        string LevelNameString = levelName.ToString();

        //Adds spaces before the LowerCase => UpperCase and Number => Char transitions in a CamelCased string
        string plainText = Regex.Replace(LevelNameString, "((?<=[a-z])(?=[0-9]))|((?<=[a-z])(?=[A-Z]))|((?<=[A-Z])(?=[A-Z][a-z]))", " ");
        return plainText;
    }
	
	public static string GetFBGraphID(this LevelName levelName) {
		string graphId = null;
		
		switch(levelName)
		{
		case LevelName.Level1:
			graphId = "LEVEL1_FB_GRAPH_ID";
			break;
		case LevelName.Level2:
			graphId = "LEVEL2_FB_GRAPH_ID";
			break;
		case LevelName.Level3:
			graphId = "LEVEL3_FB_GRAPH_ID";
			break;
		case LevelName.Level4:
			graphId = "LEVEL4_FB_GRAPH_ID";
			break;
		}
		
		// Any LevelName not covered by the four cases yields null.
		return graphId;
	}
}
