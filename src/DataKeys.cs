/// <summary>
/// Member names serve as string keys, read through ToString() when looking up view data.
/// </summary>
public enum DataKeys
{
	SinglePlayerVehicleData
}
