/// <summary>
/// Plain data holder pairing a difficulty with a float range and integer combo, as public fields
/// with no logic.
/// </summary>
public class LevelVO
{
	public Difficulty difficulty;
	public float bestRange;
	public int maxCombo;
}
