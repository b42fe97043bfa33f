/// <summary>
/// Device kinds; values follow declaration order, with Web as 0.
/// </summary>
public enum Device
{
	Web,
	Surface,
	iOSRetina,
	iOSWideRetina
}
