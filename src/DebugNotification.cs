/*
 * A view with no behaviour of its own: each lifecycle override, from Setup through OnHideComplete,
 * only forwards to AbstractView.
 */
using UnityEngine;
using Scaffolding;


public class DebugNotification : AbstractView {

	public DebugNotification ()
	{
	}
	
	
	public override void Setup (ViewManager manager)
	{		
		base.Setup(manager);
	}
	
	public override void OnShowStart ( SObject data )
	{
		base.OnShowStart(data);
	}
	
	public override void OnShowComplete()
	{
		base.OnShowComplete ();
	}
	
	public override void OnHideStart()
	{
		base.OnHideStart ();
	}
	
	public override void OnHideComplete()
	{
		base.OnHideComplete ();
	}
	
}
