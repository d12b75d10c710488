/// <summary>
/// Three ad outcomes: succeeded, failed, or still presenting.
/// </summary>
public enum AdStatus
{
	Successful,
	Unsuccessful,
	Presenting
}
