/// <summary>
/// Run modes tested with PlatformProxy.IsAnyMode; SinglePlayer is the default value 0.
/// </summary>
public enum Mode
{
	SinglePlayer,
	SinglePlayerMuseum,
	MuseumTablet,
	MuseumProjector
}
