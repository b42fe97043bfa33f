/*
 * Holds the last known highscore, its car and IDs, and a day-of-year stamp.
 */
using UnityEngine;
using System;

using Scaffolding;

public class HighscoreVO
{
	public int LastKnownHighscore = 0;
	public string LastKnownCarJson;
	public string LastKnownPlayerID;
	public string LastKnownHighscoreID;
	public int LastKnownTotalHighscores = 0;
	public bool IsHighscoreLocal = false;
	
	public CarVO LastKnownCarVO;

	public int DateTime;

	public void Reset()
	{
		LastKnownHighscore = 0;
		LastKnownCarJson = string.Empty;
		LastKnownPlayerID = string.Empty;
		LastKnownHighscoreID = string.Empty;
		IsHighscoreLocal = false;
		LastKnownCarVO = null;
		// Reset leaves LastKnownTotalHighscores as it is and stores the day of the year (1 to
		// 366), not a full date.
		DateTime = System.DateTime.Now.DayOfYear;
	}
}
