/*
 * Animates the tk2d cooldown screen with HOTween by moving children's camera-anchor pixel offsets,
 * bobbing three arrows, pulsing the background's top bar colour and resizing its bars. Awake
 * caches the child references, the arrows' rest positions and the original top bar colour, and
 * each Play method restores these before restarting its loops. PlayLaunchAnimation starts a timer
 * from the CMS config; when it fires, the editor button's anchor slides in unless the rover has
 * died. RoverHasDied runs once and moves the elements away, also sliding the editor button. Both
 * paths end in BackButtonShownCompleteCallback.
 */
using Holoville.HOTween;
using Scaffolding;
using System;
using UnityEngine;

public class CoolDownAnimation : MonoBehaviour 
{
    /// <summary>
    /// Called directly, with no null check, when the editor button's slide-in finishes, from either
    /// CoolDownFinished or RoverHasDied, so it must be assigned before either tween can complete.
    /// </summary>
    public Action BackButtonShownCompleteCallback;

	AbstractButton _backButton;
	AbstractButton _backToEditorButton;
    Transform _backToEditorButtonText;
    tk2dCameraAnchor _backAnchor;
	CarFactory _carFactory;
	tk2dTextMesh _orderInQueue;
    Transform _waitingText;
    Transform _roverBox;
    Transform _playerMarker;
    Transform _arrows;
    DrawingBackground _drawingBackground;
	private Transform _arrow1;
	private Transform _arrow2;
	private Transform _arrow3;
	/// <summary>
	/// Arrow rest positions from Awake; each bob loop restarts from these, so repeated Play calls
	/// do not add 25 units per call.
	/// </summary>
	private Vector3 _arrow1Pos;
	private Vector3 _arrow2Pos;
	private Vector3 _arrow3Pos;
	/// <summary>
	/// Top bar colour as it was at Awake, written back before the colour pulse restarts so the
	/// pulse never begins from a half-tinted value.
	/// </summary>
	private Color _topBarColor;
	private Transform _topBackground;
	private Transform _editorButtonArrow;
	
	/// <summary>
	/// Set by the first RoverHasDied call and never cleared, so later calls to it return early and
	/// CoolDownFinished does nothing for the rest of this component's life.
	/// </summary>
	private bool _roverDied;
	
	/// <summary>
	/// Children are found by exact name under this transform, so renaming them in the scene breaks
	/// these references; the arrows' rest positions are read here, before any tween has moved them.
	/// </summary>
	void Awake ()
	{
		_backButton = transform.FindChild<AbstractButton>( "BackButton" );
		_backToEditorButton = transform.FindChild<AbstractButton>( "EditorButton" );
		_backAnchor = _backToEditorButton.GetComponent<tk2dCameraAnchor>();
		_editorButtonArrow = _backToEditorButton.transform.FindChild( "Arrow" );
		
		_backToEditorButtonText = _backToEditorButton.transform.FindChild( "Text" );
		_waitingText = transform.FindChild("GatheringResources");
        _roverBox = transform.FindChild("RoverBox");
        _orderInQueue = transform.FindChild<tk2dTextMesh>("OrderQueue");
        _playerMarker = transform.FindChild("playerMarkerCurrent");
        _arrows = transform.FindChild("Arrows");
        _drawingBackground = GetComponent<DrawingBackground>();
        _topBarColor = _drawingBackground.topBarColor;
        _topBackground = transform.FindChild( "TopBackground" );
        _arrow1 = _arrows.FindChild( "arrow1" );
        _arrow2 = _arrows.FindChild( "arrow2" );
        _arrow3 = _arrows.FindChild( "arrow3" );
        _arrow1Pos = _arrow1.localPosition;
        _arrow2Pos = _arrow2.localPosition;
        _arrow3Pos = _arrow3.localPosition;
	}
	
	/// <summary>
	/// Every matched anchor has its tweens killed, is snapped to a start offset and is then tweened
	/// to a target, so calling this again mid-animation restarts cleanly instead of stacking
	/// tweens. Example: the queue text jumps to (0,-150) and reaches (0,150) after a 0.02 s delay
	/// plus 0.19 s.
	/// </summary>
	public void PlayLaunchAnimation()
	{
		// GetComponentsInChildren skips inactive objects by default, and anchors are matched by
		// transform identity, so an anchor on any other child is left where it is.
		tk2dCameraAnchor [] anchors = GetComponentsInChildren<tk2dCameraAnchor>();
		
		foreach ( tk2dCameraAnchor anchor in anchors )
		{
            if (anchor.transform == _orderInQueue.transform)
            {
                HOTween.Kill(anchor);
                anchor.AnchorOffsetPixels = new Vector2(0, -150);
                HOTween.To(anchor, 0.19f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(0, 150)).Delay(0.02f).Ease(EaseType.EaseInQuad));
            }

            if (anchor.transform == _waitingText.transform)
            {
                HOTween.Kill(anchor);
                anchor.AnchorOffsetPixels = new Vector2(0, -120);
                HOTween.To(anchor, 0.1f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(0, -80)).Delay(0.14f).Ease(EaseType.EaseInQuad));
            }

            if (anchor.transform == _arrows)
            {
                HOTween.Kill(anchor);
                anchor.AnchorOffsetPixels = new Vector2(0, 400);
                HOTween.To(anchor, 0.1f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(0, -60)).Delay(0.14f).Ease(EaseType.EaseInQuad));
            }

            if (anchor.transform == _backButton.transform)
            {
                HOTween.Kill(anchor);
                anchor.AnchorOffsetPixels = new Vector2(200, -20);
                HOTween.To(anchor, 0.1f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(200, 115)).Delay(0.02f).Ease(EaseType.EaseInQuad));
            }
		}
		
		// Killing the running yoyo loops first is what lets the positions reset below stick; a
		// live loop would overwrite them and fight the new loop.
		HOTween.Kill( _arrow1 );
		HOTween.Kill( _arrow2 );
		HOTween.Kill( _arrow3 );
		HOTween.Kill( _drawingBackground );
		
		_drawingBackground.topBarColor = _topBarColor;
		_drawingBackground.renderBottomBar = true;
		_arrow1.localPosition = _arrow1Pos;
		_arrow2.localPosition = _arrow2Pos;
		_arrow3.localPosition = _arrow3Pos;
		
		// Endless yoyo loop: each arrow rises 25 units in 0.3 s with EaseOutQuad, falls back, and
		// repeats until it is killed.
		HOTween.To( _arrow1, 0.3f, new TweenParms().Prop( "localPosition", _arrow1Pos + new Vector3( 0, 25 ) ).Ease( EaseType.EaseOutQuad ).Loops( -1, LoopType.Yoyo ) );
		HOTween.To( _arrow2, 0.3f, new TweenParms().Prop( "localPosition", _arrow2Pos + new Vector3( 0, 25 ) ).Ease( EaseType.EaseOutQuad ).Loops( -1, LoopType.Yoyo ) );
		HOTween.To( _arrow3, 0.3f, new TweenParms().Prop( "localPosition", _arrow3Pos + new Vector3( 0, 25 ) ).Ease( EaseType.EaseOutQuad ).Loops( -1, LoopType.Yoyo ) );
		// The top bar colour swings between the stored colour and this tint, 0.6 s each way, with
		// no end.
		HOTween.To( _drawingBackground, 0.6f, new TweenParms().Prop( "topBarColor", new Color( 0.97254901960784313725490196078431f, 0.768627450980392156862745098039f, 0.7725490196078431372549019607843f ) ).Loops( -1, LoopType.Yoyo ) );
		
        // Shrink phase: all four bar heights reach 0 by 0.12 s (0.02 s delay plus 0.1 s), before
        // the grow tweens below start at 0.14 s.
        HOTween.To(_drawingBackground, 0.1f, new TweenParms().Prop("bottomBarHeightCenter", 0).Delay(0.02f).Ease(EaseType.EaseInQuad));
        HOTween.To(_drawingBackground, 0.1f, new TweenParms().Prop("bottomBarHeightEdges", 0).Delay(0.02f).Ease(EaseType.EaseInQuad));
        HOTween.To(_drawingBackground, 0.1f, new TweenParms().Prop("topBarHeightCenter", 0).Delay(0.02f).Ease(EaseType.EaseInQuad));
        HOTween.To(_drawingBackground, 0.1f, new TweenParms().Prop("topBarHeightEdges", 0).Delay(0.02f).Ease(EaseType.EaseInQuad));

        // Grow phase: the heights run from 0 to their final values between 0.14 s and 0.24 s.
        HOTween.To(_drawingBackground, 0.1f, new TweenParms().Prop("bottomBarHeightCenter", 1.4f).Delay(.14f).Ease(EaseType.EaseInQuad));
        HOTween.To(_drawingBackground, 0.1f, new TweenParms().Prop("bottomBarHeightEdges", 1.6f).Delay(.14f).Ease(EaseType.EaseInQuad));
        HOTween.To(_drawingBackground, 0.1f, new TweenParms().Prop("topBarHeightCenter", 2).Delay(.14f).Ease(EaseType.EaseInQuad));
        HOTween.To(_drawingBackground, 0.1f, new TweenParms().Prop("topBarHeightEdges", 1.8f).Delay(.14f).Ease(EaseType.EaseInQuad));
		
        // Only the launch animation starts the cooldown timer; PlayCooldownAnimation and
        // PlayQueueAnimation do not.
        StartInvokeForBackButton();
    }

    /// <summary>
    /// Sets the bar heights and four anchors at once, with no tweening; running tweens are not
    /// killed, so a tween still in progress will keep writing its own values.
    /// </summary>
    public void ForceUpdate()
    {
        _drawingBackground.bottomBarHeightCenter = 0;
        _drawingBackground.bottomBarHeightEdges = 0;
        _drawingBackground.topBarHeightCenter = 0;
        _drawingBackground.topBarHeightEdges = 0;

        tk2dCameraAnchor [] anchors = GetComponentsInChildren<tk2dCameraAnchor>();
		
		foreach ( tk2dCameraAnchor anchor in anchors )
		{
            if (anchor.transform == _playerMarker.transform)
            {
                anchor.AnchorOffsetPixels = new Vector2(800, 0);
            }

            if (anchor.transform == _roverBox.transform)
            {
                anchor.AnchorOffsetPixels = new Vector2(-1150, 0);
            }

            if (anchor.transform == _backButton.transform)
            {
                anchor.AnchorOffsetPixels = new Vector2(200, 115);
            }

            if (anchor.transform == _orderInQueue.transform)
            {
                anchor.AnchorOffsetPixels = new Vector2(0, 100);
            }
         }
    }
	
    /// <summary>
    /// Brings the marker and rover box in from ±1150 after 0.3 s and moves the back button and
    /// queue text, but only the bottom bar heights grow, so the top bar stays at zero height.
    /// </summary>
    public void PlayQueueAnimation()
    {
        tk2dCameraAnchor[] anchors = GetComponentsInChildren<tk2dCameraAnchor>();

        foreach (tk2dCameraAnchor anchor in anchors)
        {
            if (anchor.transform == _playerMarker.transform)
            {
                HOTween.Kill(anchor);
                anchor.AnchorOffsetPixels = new Vector2(1150, 320);
                // Marker goes from x=1150 to x=240 between 0.3 s and 0.4 s; the y offset stays at
                // 320.
                HOTween.To(anchor, 0.1f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(240, 320)).Delay(0.3f).Ease(EaseType.EaseInQuad));
            }

            if (anchor.transform == _roverBox.transform)
            {
                HOTween.Kill(anchor);
                anchor.AnchorOffsetPixels = new Vector2(-1150, 350);
                HOTween.To(anchor, 0.1f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(-50, 350)).Delay(0.3f).Ease(EaseType.EaseInQuad));
            }

            if (anchor.transform == _backButton.transform)
            {
                HOTween.Kill(anchor);
                anchor.AnchorOffsetPixels = new Vector2(200, 115);
                HOTween.To(anchor, 0.1f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(200, -40)).Delay(0.3f).Ease(EaseType.EaseInQuad));
            }

            if (anchor.transform == _orderInQueue.transform)
            {
                HOTween.Kill(anchor);
                anchor.AnchorOffsetPixels = new Vector2(0, 100);
                HOTween.To(anchor, 0.1f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(0, -150)).Delay(0.02f).Ease(EaseType.EaseInQuad));
            }
		}

       // Heights are zeroed directly and only the two bottom values get grow tweens, ending at 1.4
       // centre and 1.6 edges at 0.12 s.
       _drawingBackground.renderBottomBar = true;
       _drawingBackground.bottomBarHeightCenter = 0;
       _drawingBackground.bottomBarHeightEdges = 0;
       _drawingBackground.topBarHeightCenter = 0;
       _drawingBackground.topBarHeightEdges = 0;

       HOTween.To(_drawingBackground, 0.1f, new TweenParms().Prop("bottomBarHeightCenter", 1.4f).Delay(0.02f).Ease(EaseType.EaseInQuad));
       HOTween.To(_drawingBackground, 0.1f, new TweenParms().Prop("bottomBarHeightEdges", 1.6f).Delay(.02f).Ease(EaseType.EaseInQuad));
    }
	
    /// <summary>
    /// Same element moves as the launch animation but with 0.02 s delays instead of 0.14 s, no
    /// shrink phase, and the back button deactivated first.
    /// </summary>
    public void PlayCooldownAnimation()
	{
        _backButton.gameObject.SetActive(false);
		tk2dCameraAnchor [] anchors = GetComponentsInChildren<tk2dCameraAnchor>();
		
		foreach ( tk2dCameraAnchor anchor in anchors )
		{
            if (anchor.transform == _playerMarker.transform)
            {
                HOTween.Kill(anchor);
                anchor.AnchorOffsetPixels = new Vector2(1150, 320);
                HOTween.To(anchor, 0.1f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(240, 320)).Delay(0.3f).Ease(EaseType.EaseInQuad));
            }

            if (anchor.transform == _roverBox.transform)
            {
                HOTween.Kill(anchor);
                anchor.AnchorOffsetPixels = new Vector2(-1150, 350);
                HOTween.To(anchor, 0.1f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(-50, 350)).Delay(0.3f).Ease(EaseType.EaseInQuad));
            }

            // The queue text is placed straight at (0,150), the end offset the launch animation
            // tweens it to, with no tween of its own.
            if (anchor.transform == _orderInQueue.transform)
            {
                anchor.AnchorOffsetPixels = new Vector2(0, 150);
            }

            if (anchor.transform == _waitingText.transform)
            {
                HOTween.Kill(anchor);
                anchor.AnchorOffsetPixels = new Vector2(0, -120);
                HOTween.To(anchor, 0.1f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(0, -80)).Delay(0.02f).Ease(EaseType.EaseInQuad));
            }

            if (anchor.transform == _arrows)
            {
                HOTween.Kill(anchor);
                anchor.AnchorOffsetPixels = new Vector2(0, 400);
                HOTween.To(anchor, 0.1f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(0, -60)).Delay(0.02f).Ease(EaseType.EaseInQuad));
            }

            if (anchor.transform == _backButton.transform)
            {
                HOTween.Kill(anchor);
                anchor.AnchorOffsetPixels = new Vector2(200, 115);
                HOTween.To(anchor, 0.1f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(200, -40)).Delay(0.02f).Ease(EaseType.EaseInQuad));
            }
		}
		
		HOTween.Kill( _arrow1 );
		HOTween.Kill( _arrow2 );
		HOTween.Kill( _arrow3 );

		_arrow1.localPosition = _arrow1Pos;
		_arrow2.localPosition = _arrow2Pos;
		_arrow3.localPosition = _arrow3Pos;
		
        // The background's tweens are killed before the colour is restored, so the old pulse
        // cannot overwrite the restored colour or run next to the new pulse.
        HOTween.Kill( _drawingBackground );
		
        _drawingBackground.topBarColor = _topBarColor;
		_drawingBackground.renderBottomBar = true;
		
		HOTween.To( _arrow1, 0.3f, new TweenParms().Prop( "localPosition", _arrow1Pos + new Vector3( 0, 25 ) ).Ease( EaseType.EaseOutQuad ).Loops( -1, LoopType.Yoyo ) );
		HOTween.To( _arrow2, 0.3f, new TweenParms().Prop( "localPosition", _arrow2Pos + new Vector3( 0, 25 ) ).Ease( EaseType.EaseOutQuad ).Loops( -1, LoopType.Yoyo ) );
		HOTween.To( _arrow3, 0.3f, new TweenParms().Prop( "localPosition", _arrow3Pos + new Vector3( 0, 25 ) ).Ease( EaseType.EaseOutQuad ).Loops( -1, LoopType.Yoyo ) );
		HOTween.To( _drawingBackground, 0.6f, new TweenParms().Prop( "topBarColor", new Color( 0.97254901960784313725490196078431f, 0.768627450980392156862745098039f, 0.7725490196078431372549019607843f ) ).Loops( -1, LoopType.Yoyo ) );
		
        // Heights snap to zero and then grow, starting at 0.02 s, to the same final sizes as in
        // the launch animation (1.4, 1.6, 2, 1.8).
        _drawingBackground.bottomBarHeightCenter = 0;
        _drawingBackground.bottomBarHeightEdges = 0;
        _drawingBackground.topBarHeightCenter = 0;
        _drawingBackground.topBarHeightEdges = 0;

        HOTween.To(_drawingBackground, 0.1f, new TweenParms().Prop("bottomBarHeightCenter", 1.4f).Delay(0.02f).Ease(EaseType.EaseInQuad));
        HOTween.To(_drawingBackground, 0.1f, new TweenParms().Prop("bottomBarHeightEdges", 1.6f).Delay(0.02f).Ease(EaseType.EaseInQuad));
        HOTween.To(_drawingBackground, 0.1f, new TweenParms().Prop("topBarHeightCenter", 2).Delay(0.02f).Ease(EaseType.EaseInQuad));
        HOTween.To(_drawingBackground, 0.1f, new TweenParms().Prop("topBarHeightEdges", 1.8f).Delay(0.02f).Ease(EaseType.EaseInQuad));
	}
	
	/// <summary>
	/// Guarded by _roverDied so it runs only once. It stops the arrow bobbing without resetting the
	/// arrows, tweens every matched anchor to its new offset, and drops the editor button's arrow
	/// by 700 units.
	/// </summary>
	public void RoverHasDied()
	{
		if ( _roverDied )
		{
			return;
		}
		
		_roverDied = true;
		
		HOTween.Kill( _arrow1 );
		HOTween.Kill( _arrow2 );
		HOTween.Kill( _arrow3 );
		
		tk2dCameraAnchor [] anchors = GetComponentsInChildren<tk2dCameraAnchor>();
		
		foreach ( tk2dCameraAnchor anchor in anchors )
		{
			if ( anchor.transform == _topBackground )
			{
				HOTween.Kill( anchor );
				HOTween.To( anchor, 0.1f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(0, 430) ).Ease( EaseType.EaseInQuad ) );
			}
			
			if ( anchor.transform == _backToEditorButton.transform )
			{
				HOTween.Kill( anchor );
				// Completing this tween raises BackButtonShownCompleteCallback, the same end point
				// the cooldown timer reaches.
				HOTween.To( anchor, 0.1f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(0, -100) ).Ease( EaseType.EaseInQuad ).OnComplete( BackButtonAnimationFinished ) );
			}
			
			if ( anchor.transform == _arrows )
			{
				HOTween.Kill( anchor );
				HOTween.To( anchor, 0.1f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(0, 400) ).Ease( EaseType.EaseInQuad ) );
			}
			
	        if (anchor.transform == _playerMarker.transform)
	        {
                HOTween.Kill(anchor);
                HOTween.To(anchor, 0.1f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(240, 670)).Ease(EaseType.EaseInQuad));
	        }
	
	        if (anchor.transform == _roverBox.transform)
	        {
                HOTween.Kill(anchor);
                HOTween.To(anchor, 0.1f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(-50, 700)).Ease(EaseType.EaseInQuad));
	        }
	
	        if (anchor.transform == _orderInQueue.transform)
	        {
                HOTween.Kill(anchor);
                HOTween.To(anchor, 0.1f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(0, 200)).Delay(0.02f).Ease(EaseType.EaseInQuad));
	        }
	
	        if (anchor.transform == _backButton.transform)
	        {
                HOTween.Kill(anchor);
                HOTween.To(anchor, 0.1f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(200, 115)).Delay(0.02f).Ease(EaseType.EaseInQuad));
	        }
		}
		
		// Tweens on the button text are stopped where they are; only the arrow gets a new tween.
		HOTween.Kill( _editorButtonArrow );
		HOTween.Kill( _backToEditorButtonText.transform );
		// The target is 700 units below the arrow's current position at call time, not below a
		// stored rest position.
		HOTween.To( _editorButtonArrow, 0.1f, new TweenParms().Prop("localPosition", _editorButtonArrow.localPosition - (new Vector3( 0, 700 )) ).Ease( EaseType.EaseInQuad ) );
	}
	
	/// <summary>
	/// The delay is the config's default cooldown time in seconds; each call schedules a separate
	/// CoolDownFinished, and none are cancelled here.
	/// </summary>
	public void StartInvokeForBackButton()
	{
		// Invoke looks the method up by its name string, so renaming CoolDownFinished stops this
		// call from reaching it.
		Invoke( "CoolDownFinished", CMSProxy.Instance.GetConfigVO().defaultCooldownTime );
	}
	
	/// <summary>
	/// Slides the editor button's anchor to (0,-450) over 0.3 s, unless RoverHasDied has already
	/// moved it.
	/// </summary>
	void CoolDownFinished()
	{
		if ( !_roverDied )
		{
			HOTween.Kill( _backAnchor );
			HOTween.To( _backAnchor, 0.3f, new TweenParms().Prop("AnchorOffsetPixels", new Vector2(0, -450) ).Ease( EaseType.EaseOutQuad ).OnComplete( BackButtonAnimationFinished ) );
		}
	}

	void BackButtonAnimationFinished()
	{
        BackButtonShownCompleteCallback();
	}
}
