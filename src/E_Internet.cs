/// <summary>
/// Ordered: anything below Cellular is offline.
/// </summary>
public enum E_Internet
{
	None,
	Cellular,
	Wifi
}
