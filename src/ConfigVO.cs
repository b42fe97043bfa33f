/// <summary>
/// Flat settings record: five player colour pairs plus mobile colours and icon, terrain and tooltip
/// colours, numeric tuning values, and sound effect names. Every member is a public field and there
/// is no logic, so all values come from whatever fills the object.
/// </summary>
public class ConfigVO
{
	
	///PlayerColours
	public string player1Main;
	public string player1Secondary;
	
	public string player2Main;
	public string player2Secondary;
	
	public string player3Main;
	public string player3Secondary;
	
	public string player4Main;
	public string player4Secondary;
	
	public string player5Main;
	public string player5Secondary;
	
	public string mobileMain;
	public string mobileSecondary;
	public string mobileIcon;
	
	
	///Colors used in game
	
	public string terrainLightColour;
	public string terrainMediumColor;
	public string terrainDarkColour;
	public string defaultToolTipTextColour;
	public string toolTipErrorColour;


	
	///Values
	public int defaultMotorSpeed;
	public int defaultCPUMotorIncrease;
	public int defaultMaxTorque;
	public float  sizeOfRecordedMovement;
	public int wheelSegments;
	public float defaultWheelRadius;
	public float defualtRoverScale;
	public float defaultDistanceAheadOfLeadCarWhenSpawned;
	public float defaultCameraOffest;
	public int defaultWheelCap;
	public float defaultTerrainCameraZoom;
	public float defaultMinimumSizeOfCarHoriz;
	public float defaultMinimumSizeOfCarVert;
	public float defaultMassScale;
	public float defaultMassScaleForWheels;
	public int defaultCooldownTime;
	public float upperWheelScaleLimit;
	public float lowerWheelScaleLimit;
	public float distanceFromWheelButtonToDelete;
	public float percentDistanceFromCenterForScale;
	
	/// <summary>
	/// Both idle thresholds are ints, unlike the float timing values that follow.
	/// </summary>
	public int timeTillAttractorMode;
	public int timeTillAttractorModeWarning;
	/// <summary>
	/// These three are named to match CarVO's deltaMovement, timeSpentStill and distance fields.
	/// </summary>
	public float amountOfDeltaMovementForCarDeath;
	public float timeSpentStillTillDeath;
	public float timeUntilShowStepTooltipAppears;
	public float defaultGravity;
	
	public float timeBeforeAutoMovingBackToDrawingScreen;
	public float timeToWaitBeforeCarDistanceIsChecked;
	public float distanceToHaveTravelledBeforeDeath;
	
	/// <summary>
	/// The single-player boost and hover values come in pairs of a duration and a button-disabled
	/// duration.
	/// </summary>
	public float singlePlayerBoostButtonDisabledDuration;
	public float singlePlayerDurationOfBoost;
	public int singlePlayerAmountOfBoost;
	
	public float singlePlayerDurationOfHover;
	public float singlePlayerHoverButtonDisabledDuration;
	
	public float rockScatterRadius;
	public float hoverForwardSpeed;
	
	public float rockScatterForce;
	
	
	
	/// <summary>
	/// Sound effect entries are plain strings with no checks on their form.
	/// </summary>
	public string backButtonSFX;
	public string clearButtonSFX;
	
	public string buttonSFX;
	public string errorSFX;
	
	public string idleScreenSFX;
	
	
	public string launchSFX;
	public string launchLoopSFX;
	
	
	public string bodyFormedSFX;
	
	public string roverCreatedSFX;
	public string roverLandSFX;
	
	public string tooltipSFX;
	public string tooltipLoopSFX;
	
	public string wheelCorrectionSFX;
	public string wheelDispenserSFX;
	public string wheelDropSFX;
	public string wheelPickupSFX;
	public string wheelReturnSFX;
	public string wheelAttachedSFX;

	public string tabletBGSFX;
	public string terrainBGSFX;

	public string idleScreenAlarmSFX;
	public string idleScreenCountdownSFX;
}
