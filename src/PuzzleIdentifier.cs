/// <summary>
/// Puzzle IDs with None as 0, the default; OneA, ThreeD and ThreeE come last.
/// </summary>
public enum PuzzleIdentifier
{
	None,
	OneB,
	TwoA,
	TwoB,
	TwoC,
	ThreeA,
	ThreeB,
	ThreeC,
	FourA,
	FourB,
	FourC,
	ThreeD,
	ThreeE,
	OneA
}
