/*
 * Per-car component holding the state of one spawned car: distance and movement timers, offscreen
 * tracking, owner and highscore identifiers, and the json it was built from.
 */
using UnityEngine;

public class CarVO : MonoBehaviour
{
	public float distance;
	public float previousFramePosition;
	public Color[] color;
	public string playerID;
	public int ID;
	public float deltaMovement;
	public float timeSpentStill;
	public bool onscreen;
	public int offscreenIndex;
	public int totalOffScreen;
	public Shape carShapeData;
	public string json;
	public bool IsMobile;
	public int IconID;
	public bool GotHighscore;
	public float TimeStampOfLastPositionChecked;
	public float LastPositionChecked;
	/// <summary>
	/// HighScoreModel fills this from the server's create reply. UpdateScore sends nothing while it
	/// is null or empty.
	/// </summary>
	public string HighScoreID;
	public bool HasDied;
}
