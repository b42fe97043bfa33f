/*
 * Runs a three-step car-building screen (draw a chassis, add wheels, send) on top of a
 * DrawingModel that reports step changes through events. Each show calls InternalSetup from
 * OnShowStart to find the model, buttons and engine, and to restore a car saved by an earlier
 * single-player launch; OnShowComplete then starts the model. Each step event resets the UI and
 * then enables only that step's controls. Send caches anchor offsets and background bar heights,
 * tweens the UI away, plays the launch sequence and hands the car holder to the model, whose
 * send-to-screen event launches the vehicle and picks the next view. OnHideComplete calls Cleanup,
 * which removes the event handlers.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Scaffolding;

public class DrawingView : AbstractView
{
    AbstractButton _clearButton;
    AbstractButton _backButton;
    DragOutButton _addWheelButton;
    AbstractButton _sendButton;
    ToolTipDisplay _toolTip;

    /// <summary>
    /// Resting position of the send button, captured in OnShowStart after its anchor has placed it;
    /// the button is tweened to 300 units below this to hide it and back here to show it.
    /// </summary>
    Vector3 _sendButtonStartPos;

    DrawPoints _drawingTool;

    DrawingModel _model;

    GameObject _lastCar;
    GameObject _engine;
    tk2dSprite _engineSprite;
    /// <summary>
    /// Parent of every drawn chassis and wheel object; it is swapped for the model's LastCar when
    /// one exists and is handed to the model when the car is sent.
    /// </summary>
    GameObject _carHolder;

    ConfigVO _config;

    /// <summary>
    /// Filled from the children of "drawingArea"; launch fades these to clear and
    /// ResetUIToCameraAnchorCache sets them back to white.
    /// </summary>
    tk2dSlicedSprite[] _drawingArea;

    /// <summary>
    /// Bar heights saved by CacheUIBeforeLaunch, because the launch tweens them to zero;
    /// ResetUIToCameraAnchorCache writes them back.
    /// </summary>
    float _cachedBottomHeightCenter;
    float _cachedBottomHeightEdges;
    float _cachedTopHeightCenter;
    float _cachedTopHeightEdges;

    TutorialFingerDisplay _tutorialFingerDisplay;
    LaunchSequenceAnimation _launchSequenceAnimation;

    InputManager _inputManager;

    /// <summary>
    /// Starts at Vector3.zero, so a first ShowFingerForWheel call with a zero position does not
    /// animate; repeated calls with the same position keep the finger shown without restarting its
    /// animation.
    /// </summary>
    Vector3 _lastFingerShownPosition;

    public override void Setup(ViewManager manager)
    {
        base.Setup(manager);
    }

    /// <summary>
    /// Runs on every OnShowStart, before the rest of that method, which depends on the references
    /// set here; the step subscription it adds is removed again in Cleanup.
    /// </summary>
    void InternalSetup()
    {    
        SoundProxy.FadeOutSFX("data", 0.0f);
        SoundProxy.FadeOutSFX("loading_sfx", 0.0f);

        _model = FindObjectOfType<DrawingModel>();
        _model.EventNextStepStarted += HandleEventNextStepStarted;
		_model.Setup();

        _addWheelButton = transform.FindChild("UI/AddWheelButton").GetComponent<DragOutButton>();

        _backButton = GetButtonForName("BackButton");
        _sendButton = GetButtonForName("SendDataButton");

        _sendButton.AddButtonPressedHandlerNoButton(HandleSendDataButtonPressed);

        _clearButton = GetButtonForName("ClearAllButton");
        _clearButton.AddButtonPressedHandlerNoButton(HandleClearAllButtonPressed);
        _drawingTool = FindObjectOfType(typeof(DrawPoints)) as DrawPoints;
        _toolTip = transform.FindChild<ToolTipDisplay>("UI/ToolTip");
        _toolTip.Setup();

        _carHolder = transform.FindChild("CarHolderObject").gameObject;
        
        // A car saved by LaunchCar in single-player replaces the default holder: the default is
        // destroyed and the saved one is reparented at the origin and reactivated. The overlap
        // check needs _addWheelButton to actually be a CreateWheelButton.
        if (_model.LastCar != null)
        {
            Destroy(_carHolder);
            _carHolder = _model.LastCar;
            _carHolder.transform.parent = transform;
            _carHolder.transform.position = Vector3.zero;
            _carHolder.SetActive(true);
            (_addWheelButton as CreateWheelButton).CheckOverlapOnWheels();
        }

        // The config read here is replaced by HandleOnConfigDataLoaded each time the CMS reports
        // newly loaded data.
        _config = CMSProxy.Instance.GetConfigVO();
        CMSProxy.Instance.OnConfigDataLoaded += HandleOnConfigDataLoaded;

        _engine = transform.FindChild("Engine").gameObject;
        _engineSprite = _engine.GetComponent<tk2dSprite>();

        _engineSprite.color = _model.PlayerColor;
        
        BoxCollider2D engineCollider = _engine.GetComponent<BoxCollider2D>();
        var boundsSize = _engineSprite.renderer.bounds.size;
        // Each axis of the collider is four fifths of the sprite bounds; for example, bounds of 10
        // by 5 give a collider of 8 by 4.
        engineCollider.size = new Vector2(boundsSize.x - boundsSize.x / 5, boundsSize.y - boundsSize.y / 5);

        _drawingTool.Engine = _engine.transform;

        Transform drawingAreaContainer = transform.FindChild("drawingArea");
        // A new Bounds starts as a zero-size box at the origin, so the origin is always inside the
        // result; children spanning x from -5 to 5 and y from 1 to 3 give a size of (10, 3).
        Bounds drawingBounds = new Bounds();
        int i = 0;
        _drawingArea = new tk2dSlicedSprite[drawingAreaContainer.childCount];

        foreach (Transform area in drawingAreaContainer)
        {
            drawingBounds.Encapsulate(area.renderer.bounds);
            _drawingArea[i] = area.GetComponent<tk2dSlicedSprite>();
            i ++;
        }

        // Only the size goes to the model, not the centre.
        _model.DrawingBounds = drawingBounds.size;
            
		_tutorialFingerDisplay = transform.FindChild("Engine/TutorialFingerDisplay").GetComponent<TutorialFingerDisplay>();
        _launchSequenceAnimation = transform.GetComponent<LaunchSequenceAnimation>();
        _inputManager = GameObject.FindObjectOfType<InputManager>();
	}
	
	/// <summary>
	/// Undoes the subscriptions from InternalSetup, ResetUIForSteps and EnableSendStep; after this
	/// _model is null until the next InternalSetup.
	/// </summary>
	void Cleanup()
    {
        _model.EventWheelLimitHit -= HandleEventWheelLimitHit;
        _model.EventWheelsAvailable -= HandleEventWheelsAvailable;
        _model.EventSendCarToScreen -= HandleMoveVehicleToScreen;
		_model.EventNextStepStarted -= HandleEventNextStepStarted;
        CMSProxy.Instance.OnConfigDataLoaded -= HandleOnConfigDataLoaded;

        _model = null;
 
        _addWheelButton.Cleanup();
        _addWheelButton = null;

 		_toolTip.Cleanup();
        _toolTip = null;

        _sendButton.Cleanup();
        _sendButton = null;

        _clearButton.Cleanup();
        _clearButton = null;
        
        _drawingTool = null;
        _config = null;
	}

    public override void ToggleEnabledInputs(bool enabled)
    {
        base.ToggleEnabledInputs(enabled);

        // _addWheelButton is null after Cleanup, so the toggle is skipped once the view has been
        // hidden.
        if (_addWheelButton != null)
        {
            _addWheelButton.enabled = enabled;
        }
    }

    /// <summary>
    /// The five points trace a closed rectangle centred on the origin, with the first corner
    /// repeated to close it; a horizontal size of 3 and a vertical size of 2 give corners at (±3,
    /// ±2), a 6 by 4 box.
    /// </summary>
    void DrawContainerShape()
    {
        List<Vector2> points = new List<Vector2>();

        float shapeWidth = _config.defaultMinimumSizeOfCarHoriz;
        float shapeHeight = _config.defaultMinimumSizeOfCarVert;

        points.Add(new Vector2(-shapeWidth, shapeHeight));
        points.Add(new Vector2(shapeWidth, shapeHeight));
        points.Add(new Vector2(shapeWidth, -shapeHeight));
        points.Add(new Vector2(-shapeWidth, -shapeHeight));
        points.Add(new Vector2(-shapeWidth, shapeHeight));
        
        MeshBuilder.Instance.BuildMesh2D(points, CompletedShape, new Color(0.2f, 0.2f, 0.2f, 1.0f), false, false);    
    }

    /// <summary>
    /// Callback from MeshBuilder for the rectangle: the built object goes on the "Lines" layer at z
    /// 1 under this view, and the engine is hidden when a saved car is shown.
    /// </summary>
    void CompletedShape(Shape shape)
    {
        shape.BuiltGameObject.layer = LayerMask.NameToLayer("Lines");
        shape.BuiltGameObject.name = "ENGINE";
        shape.BuiltGameObject.AddComponent<BoxCollider2D>();
        shape.BuiltGameObject.transform.position = new Vector3(0, 0, 1);
        shape.BuiltGameObject.transform.parent = transform;

        if (_model.LastCar != null)
        {
            _engine.SetActive(false);
        }
    }
    
    void HandleOnConfigDataLoaded(CMSProxy sender)
    {
        _config = CMSProxy.Instance.GetConfigVO();
    }

    public override void OnShowStart(SObject data)
    {
        RequestOverlayClose<ConnectingView>();

        InternalSetup();

        SoundProxy.PlayMusic(CMSProxy.Instance.GetConfigVO().tabletBGSFX, 0.5f, 0.0f, false);

        // The anchor is forced to place the button once and then disabled, so it stops overriding
        // the transform; the button then starts 300 units below its captured position until
        // EnableSendStep slides it in. HandleSendDataButtonPressed enables the anchor again.
        tk2dCameraAnchor sendButtonAnchor = _sendButton.GetComponent<tk2dCameraAnchor>();
        sendButtonAnchor.ForceUpdateTransform();
        sendButtonAnchor.enabled = false;

        _sendButtonStartPos = _sendButton.transform.position;
        _sendButton.transform.position = _sendButtonStartPos - Vector3.up * 300f;

        ResetUIForSteps();

        base.OnShowStart(data);

        // A restored car replaces the engine placeholder, so the engine stays hidden.
        if (_model.LastCar != null)
        {
            _engine.SetActive(false);
        }
    }
    
    public override void OnShowComplete()
    {
        // The model is started only after the show transition has finished; the player colour is
        // applied to the engine again after it starts.
        _model.StartModel();

        _engineSprite.color = _model.PlayerColor;
        _tutorialFingerDisplay.Setup();
        
        base.OnShowComplete();
        
        RequestOverlayClose<FadeOutOverlay>();
    }

	/// <summary>
	/// Every step change first resets the UI to a neutral state; a step value not listed in the
	/// switch leaves it in that state.
	/// </summary>
	void HandleEventNextStepStarted(DrawingSteps step)
	{
 		ResetUIForSteps();
       
        switch (step)
        {
        	case DrawingSteps.Drawing:
                EnableDrawingStep();
				break;

            case DrawingSteps.Wheels:
                EnableWheelStep();
                break;

            case DrawingSteps.Send:
                EnableSendStep();
                break;
        }
	}

    /// <summary>
    /// Handlers are removed before they are added, so repeated calls keep exactly one subscription
    /// each. Send-to-screen is only removed here and is added back only by EnableSendStep.
    /// </summary>
    public void ResetUIForSteps()
    {
        SoundProxy.StopSFX(CMSProxy.Instance.GetConfigVO().launchLoopSFX);
        ResetCarHolder();
        
        _drawingTool.DisableTools();
        _drawingTool.Reset();

        _addWheelButton.gameObject.SetActive(false);

        // Pending send-button tweens are killed so a slide-in still running does not fight this
        // slide-out.
        HOTween.Kill(_sendButton.transform);
        HOTween.To(_sendButton.transform, 0.15f, new TweenParms().Prop("position", _sendButtonStartPos - Vector3.up * 300f).Ease(EaseType.EaseInQuad));

        _clearButton.gameObject.SetActive(false);

        _model.EventWheelLimitHit -= HandleEventWheelLimitHit;
        _model.EventWheelsAvailable -= HandleEventWheelsAvailable;
        _model.EventSendCarToScreen -= HandleMoveVehicleToScreen;

        _model.EventWheelLimitHit += HandleEventWheelLimitHit;
        _model.EventWheelsAvailable += HandleEventWheelsAvailable;
    }

    void EnableDrawingStep()
    {
		_tutorialFingerDisplay.Reset();
        _drawingTool.EnableTools();
        _drawingTool.Reset();

        _clearButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows the wheel dispenser and hides the drawing-step finger; the dispenser cast has the same
    /// CreateWheelButton requirement as in InternalSetup.
    /// </summary>
    void EnableWheelStep()
    {
		if (_tutorialFingerDisplay != null)
		{
        	_tutorialFingerDisplay.SetEnabled(false, DrawingSteps.Drawing);
		}

        SoundProxy.PlaySFX(CMSProxy.Instance.GetConfigVO().wheelDispenserSFX, 1.0f, 0.0f, false);
        _addWheelButton.gameObject.SetActive(true);

        (_addWheelButton as CreateWheelButton).SetupWheels();

        _clearButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Inputs are turned back on because HandleSendDataButtonPressed turns them off;
    /// ResetUIToCameraAnchorCache also calls this after reverting the launch UI changes.
    /// </summary>
    void EnableSendStep()
    {
        _addWheelButton.gameObject.SetActive(true);
        _sendButton.gameObject.SetActive(true);

        _addWheelButton.ToggleEnabledInput(true);
        _clearButton.ToggleEnabledInput(true);
        _sendButton.ToggleEnabledInput(true);

        HOTween.Kill(_sendButton.transform);
        HOTween.To(_sendButton.transform, 0.15f, new TweenParms().Prop("position", _sendButtonStartPos).Ease(EaseType.EaseOutQuad));

        _model.EventSendCarToScreen -= HandleMoveVehicleToScreen;
        _model.EventSendCarToScreen += HandleMoveVehicleToScreen;

        _clearButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Completing the Drawing step is reported only after the chassis has been moved under the
    /// holder, so the car handed on later contains it.
    /// </summary>
    public void ChassisDrawn(GameObject go)
    {
        go.layer = LayerMask.NameToLayer("Lines");
        go.transform.parent = _carHolder.transform;

        _model.CompletedStep(DrawingSteps.Drawing);

        _engine.SetActive(false);
    }

    public void WheelDrawn(GameObject go)
    {
        go.transform.parent = _carHolder.transform;
    }

    /// <summary>
    /// The finger is animated horizontally away from the centre, 2 to 4 units out from the given
    /// point. For example, from (-3, 1, 0) the direction flips to the left and the finger moves
    /// from (-5, 1, 0) to (-7, 1, 0).
    /// </summary>
    public void ShowFingerForWheel(Vector3 from)
    {
		if (_tutorialFingerDisplay != null)
		{
			_tutorialFingerDisplay.transform.parent = this.transform;
			
	        _tutorialFingerDisplay.SetEnabled(true, DrawingSteps.Wheels);
	        
	        if (from != _lastFingerShownPosition)
	        {
	            Vector3 direction = Vector3.right;
	            
	            if (from.x < 0)
	            {
	                direction = -direction;
	            }
	            
	            this._tutorialFingerDisplay.AnimateFingerFromTo(from + direction * 2.0f, from + direction * 4.0f);
	        }
	        
	        _lastFingerShownPosition = from;
		}
    }

    public void HideWheelFinger()
    {
		if (_tutorialFingerDisplay != null)
		{
        	this._tutorialFingerDisplay.SetEnabled(false, DrawingSteps.Wheels);
		}
    }

    public void FinishedUsingFinger()
    {
		if (_tutorialFingerDisplay != null)
		{
        	this._tutorialFingerDisplay.SetEnabled(false, DrawingSteps.Send);
		}
    }

    public override void OnHideStart()
    {
        // Step progress is reset only when leaving to the main menu; other target screens keep the
        // current step.
        if (_manager.TargetScreen is MainMenuView)
        {
            _model.ResetSteps();
        }
		
		base.OnHideStart();
    }
    
    public override void OnHideComplete()
    {
        Cleanup();
		
		base.OnHideComplete();
    }
    
    void HandleSendDataButtonPressed()
    {
        // Ignored while any touch is active on the InputManager.
        if (_inputManager.TouchCount() > 0)
        {
            return;
        }
        
        _addWheelButton.ToggleEnabledInput(false);
        _clearButton.ToggleEnabledInput(false);
        _sendButton.ToggleEnabledInput(false);

        (_addWheelButton as CreateWheelButton).HideWheelStack();

        // The anchor is enabled again so that the AnchorOffsetPixels tween in PlayLaunchAnimation
        // moves the button.
        _sendButton.GetComponent<tk2dCameraAnchor>().enabled = true;

        AnimateOffWheels();
		_tutorialFingerDisplay.SetEnabled(false, DrawingSteps.Send);
	
	    PlayLaunchAnimation();
    }

    void CacheUIBeforeLaunch()
    {
        // A new dictionary is built on each launch, holding every anchor under this view with its
        // current pixel offset.
        _cameraAnchors = new Dictionary<tk2dCameraAnchor, Vector2>();

        tk2dCameraAnchor[] anchors = GetComponentsInChildren<tk2dCameraAnchor>();

        foreach (tk2dCameraAnchor anchor in anchors)
        {
            _cameraAnchors.Add(anchor, anchor.AnchorOffsetPixels);
        }

        DrawingBackground drawingBackground = GetComponent<DrawingBackground>();
        _cachedBottomHeightEdges = drawingBackground.bottomBarHeightEdges;
        _cachedBottomHeightCenter = drawingBackground.bottomBarHeightCenter;
        _cachedTopHeightEdges = drawingBackground.topBarHeightEdges;
        _cachedTopHeightCenter = drawingBackground.topBarHeightCenter;
    }

    Dictionary<tk2dCameraAnchor, Vector2> _cameraAnchors;

    /// <summary>
    /// Needs CacheUIBeforeLaunch to have run first; otherwise _cameraAnchors is null and
    /// ContainsKey throws. Anchors created after the cache was taken are left as they are.
    /// </summary>
    public void ResetUIToCameraAnchorCache()
    {
        SoundProxy.StopSFX(CMSProxy.Instance.GetConfigVO().launchLoopSFX);

        tk2dCameraAnchor[] anchors = GetComponentsInChildren<tk2dCameraAnchor>();

        foreach (tk2dCameraAnchor anchor in anchors)
        {
            if (_cameraAnchors.ContainsKey(anchor))
            {
                anchor.AnchorOffsetPixels = _cameraAnchors[anchor];
            }
        }

        DrawingBackground drawingBackground = GetComponent<DrawingBackground>();

        drawingBackground.bottomBarHeightCenter = _cachedBottomHeightCenter;
        drawingBackground.bottomBarHeightEdges = _cachedBottomHeightEdges;
        drawingBackground.topBarHeightCenter = _cachedTopHeightCenter;
        drawingBackground.topBarHeightEdges = _cachedTopHeightEdges;

        EnableSendStep();

        // Invoke looks the method up by its string name, so renaming DelayedAnimatedWheelStack
        // stops the wheel stack from returning, and no compile error shows it.
        Invoke("DelayedAnimatedWheelStack", 0.2f);

        foreach (tk2dSlicedSprite spriteTiled in _drawingArea)
        {
            spriteTiled.color = Color.white;
        }
    }

    void DelayedAnimatedWheelStack()
    {
        (_addWheelButton as CreateWheelButton).AnimateWheelStack(true);
    }

    
    /// <summary>
    /// The cache must be taken first because the tweens below overwrite the same offsets and
    /// heights. Only the add-wheel anchor's tween has an OnComplete, so the launch sequence starts
    /// only if that button carries a tk2dCameraAnchor. All the tweens last 0.1 s, so they finish
    /// together.
    /// </summary>
    void PlayLaunchAnimation()
    {
        CacheUIBeforeLaunch();
        
        SoundProxy.PlaySFX(CMSProxy.Instance.GetConfigVO().launchLoopSFX, 1.0f, 0.0f, true);
        
        tk2dCameraAnchor[] anchors = GetComponentsInChildren<tk2dCameraAnchor>();

        foreach (tk2dCameraAnchor anchor in anchors)
        {
            if (anchor.transform == _addWheelButton.transform)
            {
                HOTween.To(anchor, 0.1f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(-200, 140)).Ease(EaseType.EaseInQuad).OnComplete(PreparingToLaunchAnimationComplete));
            }

            if (anchor.transform == _clearButton.transform)
            {
                HOTween.To(anchor, 0.1f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(-200, -110)).Ease(EaseType.EaseInQuad));
            }

            if (anchor.transform == _sendButton.transform)
            {
                HOTween.To(anchor, 0.1f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(0, -100)).Ease(EaseType.EaseInQuad));
            }

            if (anchor.transform == _toolTip.transform)
            {
                HOTween.To(anchor, 0.1f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(400, 100)).Ease(EaseType.EaseInQuad));
            }

            if (anchor.transform == _backButton.transform)
            {
                HOTween.To(anchor, 0.1f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(200, 120)).Ease(EaseType.EaseInQuad));
            }
        }
        
        DrawingBackground drawingBackground = GetComponent<DrawingBackground>();
        
        HOTween.To(drawingBackground, 0.1f, new TweenParms().Prop("bottomBarHeightCenter", 0).Ease(EaseType.EaseInQuad));
        HOTween.To(drawingBackground, 0.1f, new TweenParms().Prop("bottomBarHeightEdges", 0).Ease(EaseType.EaseInQuad));
        HOTween.To(drawingBackground, 0.1f, new TweenParms().Prop("topBarHeightCenter", 0).Ease(EaseType.EaseInQuad));
        HOTween.To(drawingBackground, 0.1f, new TweenParms().Prop("topBarHeightEdges", 0).Ease(EaseType.EaseInQuad));

        foreach (tk2dSlicedSprite spriteTiled in _drawingArea)
        {
            HOTween.To(spriteTiled, 0.1f, new TweenParms().Prop("color", Color.clear).Ease(EaseType.EaseInQuad));                
        }
    }

	
	/// <summary>
	/// Only entries with a false value are moved to the "UnconnectedWheels" layer and dropped 100
	/// units over 0.1 s; each wheel then calls RemoveIfNotConnected on itself.
	/// </summary>
	void AnimateOffWheels()
	{
        int i = 0;
		
		foreach (KeyValuePair<DragWheel, bool> createdWheel in _model.CreatedWheels)
		{
			if (!createdWheel.Value)
			{
				Transform wheel = createdWheel.Key.transform;
				
				TransformExtensions.SetLayer(wheel, LayerMask.NameToLayer("UnconnectedWheels"));
                HOTween.To(wheel, 0.1f, new TweenParms().Prop("position", wheel.position - Vector3.up * 100).Ease(EaseType.EaseInQuad).OnComplete(createdWheel.Key.RemoveIfNotConnected));

                i ++;
			}
		}
	}

    void PreparingToLaunchAnimationComplete()
    {
        // Second link of the send chain; once the launch animation ends, the holder passes to the
        // model through SendVehicleToModel.
        _launchSequenceAnimation.StartLaunchAnimation(SendVehicleToModel);
    }

    void SendVehicleToModel()
    {
        _model.SendVehicle(_carHolder);
    }
    
    /// <summary>
    /// Resets the step state and undoes everything drawn, then shows the engine and the drawing
    /// finger again, so the flow restarts at drawing.
    /// </summary>
    void HandleClearAllButtonPressed()
    {
        ResetCarHolder();
		
		_model.ResetSteps();
		_model.UndoAll();
        _engine.SetActive(true);
        _tutorialFingerDisplay.SetEnabled(true, DrawingSteps.Drawing);
        SoundProxy.PlaySFX(CMSProxy.Instance.GetConfigVO().clearButtonSFX, 1.0f, 0.0f, false);
    }
    
    /// <summary>
    /// Subscribed only during the send step; it ends the launch loop sound and plays the actual
    /// launch.
    /// </summary>
    public void HandleMoveVehicleToScreen()
    {
        SoundProxy.StopSFX(CMSProxy.Instance.GetConfigVO().launchLoopSFX);
        SoundProxy.PlaySFX(CMSProxy.Instance.GetConfigVO().launchSFX, 1.0f, 0.0f, false);
        
        _launchSequenceAnimation.LaunchVehicle(FinishedLaunchingVehicle);
    }

    void FinishedLaunchingVehicle()
    {
        SObject data = new SObject();
        // The car JSON is given to TerrainView before LaunchCar runs, so the data is in place
        // whichever branch follows.
        data.AddString(DataKeys.SinglePlayerVehicleData.ToString(), _model.CarJson);

		SendDataToView<TerrainView>(data);

        LaunchCar();
    }
    
    void HandleEventWheelsAvailable()
    {
        _addWheelButton.ToggleButtonInactive(true);
    }

    void HandleEventWheelLimitHit()
    {
        _addWheelButton.ToggleButtonInactive(false);
    }

	/// <summary>
	/// In single-player the holder is saved as LastCar, which the next InternalSetup restores.
	/// Otherwise the holder's children are destroyed and the steps reset; museum modes also pass
	/// the car data, player ID and pen colour to CooldownView and show it.
	/// </summary>
	void LaunchCar()
	{
	    _model.CompletedStep(DrawingSteps.Send);

        if (PlatformProxy.IsAnyMode(Mode.SinglePlayer))
        {
            Analytics.gua.sendEventHit("GameEvent", "RoverLaunchedSinglePlayer" + PlatformProxy.CurrentDevice, null, -1);
            _model.SaveLastCar(_carHolder);
            RequestView<TerrainView>();
        }
		else 
        {
            Analytics.gua.sendEventHit("GameEvent", "RoverLaunchedToMuseum" + PlatformProxy.CurrentDevice, null, -1);
			RemoveCarFromHolder();
			
			_model.ResetSteps();
            _model.SendLaunchedMessage();
		
			if (PlatformProxy.IsAnyMode(Mode.MuseumTablet, Mode.SinglePlayerMuseum))
			{

                SObject cooldownData = new SObject();
                cooldownData.AddString("CarData", _model.CarJson);
                cooldownData.AddString("PlayerID", _model.PlayerID);
                cooldownData.AddColor("PlayerColor", _drawingTool.penColour);
                SendDataToView<CooldownView>(cooldownData);
                
				RequestView<CooldownView>();
			}
		}
	}
    
    public void DrawingFailed()
    {
        SoundProxy.PlaySFX(CMSProxy.Instance.GetConfigVO().errorSFX, 1.0f, 0.0f, false);

        // The flash is set to the player colour and then tweened to the tooltip text colour over 4
        // yoyo loops of 0.25 s each, about 1 s in total; killing earlier tweens first makes a
        // repeated failure restart the flash.
        tk2dSprite engineSprite = _engine.GetComponent<tk2dSprite>();
        engineSprite.color = _model.PlayerColor;

        HOTween.Kill(engineSprite);
        HOTween.To(engineSprite, 0.25f, new TweenParms().Prop("color", Utils.HexToColor(_config.defaultToolTipTextColour)).Loops(4, LoopType.Yoyo).Ease(EaseType.EaseInOutQuad));
    }
    
    /// <summary>
    /// Puts the holder back under this view at the origin and the engine at z 1; _engine is
    /// null-checked because this can run before the engine has been found.
    /// </summary>
    void ResetCarHolder()
    {
        _carHolder.transform.parent = transform;
        _carHolder.transform.position = Vector3.zero;

        if (_engine != null)
        {
            _engine.transform.position = new Vector3(0,0,1);
        }
    }
    
    void RemoveCarFromHolder()
    {
		// Destroy takes effect at the end of the frame, so the children being iterated here stay
		// valid until the loop ends.
		foreach (Transform chassisComponent in _carHolder.transform)
		{
			Destroy(chassisComponent.gameObject);
		}
	}
	
	public void HandleResetCarButtonPressed()
	{
		// Reset of the car is left entirely to the model; this view adds nothing.
		_model.ResetCar();
	}
}
