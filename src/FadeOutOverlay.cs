/*
 * Fades a full-screen black sprite in when shown and out when hidden, and turns off the current
 * screen's inputs, drawing tools and tooltips while the screen is covered. OnShowStart starts the
 * fade to black, and FadeComplete then shows the tips if CanShowTips held at show time.
 * OnHideStart holds the black for five seconds when tips were shown. StartHide restores the inputs
 * and fades the child sprites and text out one fade length before that delay ends.
 */
using UnityEngine;
using Scaffolding;
using Holoville.HOTween;
 
public class FadeOutOverlay : AbstractView 
{
	
	public static float FadeOutTime = 0.6F;
	
	private const int WIDTH = 1920;
	private const int HEIGHT = 1080;
	
	private tk2dSlicedSprite _sprite;
	private GameObject _tips;
	private bool _canShowTips;
	
	
	
	public override void Setup( ViewManager manager )
	{
		base.Setup( manager );
		
		// need to make this object fit to screen
		_sprite = transform.FindChild<tk2dSlicedSprite>( "Sprite" );
		_sprite.dimensions = new Vector2( 7680.0F, 7680.0F );
		
		// The sprite starts fully transparent, so the overlay is invisible until it is shown.
		_sprite.color = new Color( 0.0F, 0.0F, 0.0F, 0.0F );
		
		_tips = transform.FindChild( "Tips" ).gameObject;
		_tips.SetActive( false );
	}
	
	
	
	public override void OnShowStart( SObject data = null )
	{
		base.OnShowStart( data );
		
		_manager.CurrentScreen.ToggleEnabledInputs( false );
		
		// This is worked out once, at show start, so that FadeComplete, OnHideStart and StartHide
		// all agree on whether tips appear.
		_canShowTips = CanShowTips();
		
		// fade to black
		HOTween.Kill( _sprite );
		
		// The alpha is reset to 0 after the kill, so every show fades from clear even if a hide
		// fade was cut short.
		_sprite.color = new Color( 0.0F, 0.0F, 0.0F, 0.0F );
		HOTween.To( _sprite, FadeOutTime,
		            new TweenParms().Prop( "color", new Color( 0.0F, 0.0F, 0.0F, 1.0F ) )
		            .OnComplete( FadeComplete ) );
		
		AnimateSprites( 1.0F );
	}
	
	
	
	private void FadeComplete()
	{
		// Only this sprite's tweens: other objects' tweens run on.
		HOTween.Kill( _sprite );
		
		if ( _canShowTips )
		{
			_tips.SetActive( true );
			AnimateAllText( 1.0F );
		}
	}
	
	
	
	public override void OnShowComplete()
	{
		base.OnShowComplete();
	}
	
	
	
	public override void OnHideStart()
	{
		// fade from black
		HOTween.Kill( _sprite );
		
		_sprite.color = new Color( 0.0F, 0.0F, 0.0F, 1.0F );
		
		ToggleInputs( false );
		
		// With tips, the delay is 5, so StartHide runs at 4.4s. The children then fade out by
		// 5.0s, when the black fade starts, and it ends at 5.6s.
		float delay = _canShowTips ? 5 : 0;
		HOTween.To( _sprite, FadeOutTime, new TweenParms()
			.Prop( "color", new Color( 0.0F, 0.0F, 0.0F, 0.0F ) )
			.OnComplete( OnHideComplete )
			.Delay( delay ) );
		
		Invoke( "StartHide", delay - FadeOutTime );
	}
	
	
	
	private bool CanShowTips()
	{
		// && binds tighter than ||, so this reads as (SinglePlayer and TerrainView) or
		// FadeOutOverlay, and the second case holds in any mode.
		return PlatformProxy.IsMode( Mode.SinglePlayer ) && _manager.CurrentScreen.GetType() == typeof( TerrainView ) || _manager.CurrentScreen.GetType() == typeof( FadeOutOverlay );
	}
	
	
	
	private void AnimateAllText( float alpha )
	{
		tk2dTextMesh[] texts = transform.GetComponentsInChildren<tk2dTextMesh>();
		
		foreach ( tk2dTextMesh text in texts )
		{
			HOTween.Kill( text );
			
			Color c = text.color;
			// The start alpha is the opposite of the target: a target of 1 starts from 0, and a
			// target of 0 starts from 1.
			c.a = Mathf.Abs( alpha - 1.0F );
			text.color = c;
			
			c.a = alpha;
			HOTween.To( text, FadeOutTime, new TweenParms().Prop( "color", c ) );
		}
	}
	
	
	
	private void AnimateSprites( float alpha )
	{
		tk2dSprite[] sprites = transform.GetComponentsInChildren<tk2dSprite>();
		
		foreach ( tk2dSprite sprite in sprites )
		{
			HOTween.Kill( sprite );
			
			Color c = sprite.color;
			c.a = Mathf.Abs( alpha - 1.0F );
			sprite.color = c;
			
			c.a = alpha;
			HOTween.To( sprite, FadeOutTime, new TweenParms().Prop( "color", c ) );
		}
	}
	
	
	
	private void StartHide()
	{
		ToggleInputs( true );
		
		AnimateSprites( 0.0F );
		if ( _canShowTips )
		{
			AnimateAllText( 0.0F );
		}
	}
	
	
	
	private void ToggleInputs( bool enable )
	{
		// enable / disable inputs
		_manager.CurrentScreen.ToggleEnabledInputs( enable );
		DrawingModel model = GameObject.FindObjectOfType<DrawingModel>();
		
		// if there is a DrawPoints instance
		DrawPoints dp = GameObject.FindObjectOfType<DrawPoints>();
		if ( dp != null )
		{
			// only enable them if there is no LastCar (ie after the first race)
			if ( enable && model.LastCar == null ) dp.EnableTools();
			
			// else disable them
			else
			{
				dp.DisableTools();
				
				// but then enable the input so that RPC methods will still work..
				dp.enabled = true;
			}
		}
		
		ToolTipDisplay TTD = GameObject.FindObjectOfType<ToolTipDisplay>();
		if(TTD != null)
		{
			if(enable)
				TTD.StartUp();
			else
				TTD.Stop();
		}
	}
	
	
	
	public override void OnHideComplete()
	{
		// The tips are turned off again, so the next show starts without them.
		_tips.SetActive( false );
		
		base.OnHideComplete();
		
	}
	
	
	
}
