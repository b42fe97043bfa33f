/// <summary>
/// Wheel interaction states; None is 0, the default value.
/// </summary>
public enum WheelStates
{
	None,
	Drag,
	Scale,
	ScaleSingleFinger
}
