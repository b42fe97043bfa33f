/// <summary>
/// Steps in declaration order, from Drawing as 0 to Send as 2.
/// </summary>
public enum DrawingSteps
{
	Drawing,
	Wheels,
	Send
}
