/*
 * Debug overlay with buttons that clear saved data, reload CMS content, reset the car in a drawing
 * view, and switch the SmartFox server. The server button's label shows the IP in use and is
 * refreshed after each toggle.
 */
using UnityEngine;

using Scaffolding;

public class DebugOverlayView: AbstractView
{
		private SmartFoxConnection _network;
		private tk2dTextMesh _toggleSFSButtonLabel;

		public DebugOverlayView()
		{
		}

		public override void Setup (ViewManager manager)
		{
				base.Setup(manager);
				GetButtonForName ("ClearPlayerPrefsButton").AddButtonDownHandlerNoButton (OnClearPlayerPrefsButtonPressed);
				GetButtonForName ("ReloadCMSDataButton").AddButtonDownHandlerNoButton (OnReloadCMSDataButtonPressed);
				GetButtonForName ("ResetCarButton").AddButtonDownHandlerNoButton (OnResetButtonPressed);
				AbstractButton b = GetButtonForName ("ToggleSFSButton");
				// The label is the first text mesh under the toggle button.
				_toggleSFSButtonLabel = b.GetComponentInChildren<tk2dTextMesh> ();
				b.AddButtonDownHandlerNoButton (OnToggleSFSButtonPressed);
				
				_network = FindObjectOfType<SmartFoxConnection> ();
				UpdateToggleSFSButtonText ();
		}

		public override void OnShowComplete ()
		{
				base.OnShowComplete ();
		}
		
		void OnClearPlayerPrefsButtonPressed ()
		{
				Storage.Instance.DeleteAll ();
				PlayerPrefs.DeleteAll ();
				// Save writes the cleared preferences to disk right away.
				PlayerPrefs.Save ();
		}

		void OnReloadCMSDataButtonPressed ()
		{
				CMSProxy.Instance.RefreshContentDuringRuntime ();
		}
	
		void OnResetButtonPressed ()
		{
				DrawingView drawingView = FindObjectOfType<DrawingView> ();

				// The reset does nothing when no drawing view is loaded.
				if (drawingView != null) {
						drawingView.HandleResetCarButtonPressed ();
				}
		}
	
		void OnToggleSFSButtonPressed ()
		{
				// The label is refreshed before the restart, so it already shows the new server's
				// IP.
				_network.ToggleSFS ();
				UpdateToggleSFSButtonText ();
				_network.RestartConnection ();
		}
	
		void UpdateToggleSFSButtonText ()
		{
				_toggleSFSButtonLabel.text = "Using SFS:\n" + _network.GetSmartFoxServerIP ();
				// Commit applies the text change to the tk2d mesh.
				_toggleSFSButtonLabel.Commit ();
		}
}
