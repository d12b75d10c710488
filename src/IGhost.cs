/// <summary>
/// Internal ghost contract: binding to a HexDoll, and being illuminated.
/// </summary>
internal interface IGhost
{
	void BindToHexDoll(HexDoll doll);
	void Illuminate();
}
