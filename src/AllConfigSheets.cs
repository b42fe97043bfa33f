/*
 * Groups the config object with the level and color lists in one container.
 */
using System.Collections.Generic;

public class AllConfigSheets
{
	public ConfigVO Config;
	public List< LevelVO > Levels;
	public List< ColorsVO > Colors;
}
