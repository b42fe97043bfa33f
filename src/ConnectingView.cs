/*
 * Shows a connecting overlay in one of three states: instructions when the SSID proxy reports
 * being out of range, an error screen when the show data carries IsError, or a spinner while
 * connecting. Each state sets the title, body and back-button text from CMS strings and records
 * whether closing should disconnect or restart the SmartFox connection. In single-player museum
 * modes it also listens for network errors and may fall back to the error screen after a
 * five-second timeout. Back-button presses act on the recorded flag, optionally open a pending
 * destination view, and close the overlay.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Scaffolding;

public class ConnectingView: AbstractView
{
		private AbstractButton _backButton;
		private tk2dTextMesh _backButtonTextMesh;
		private SmartFoxConnection _network;
		private tk2dTextMesh _bodyText;
		private tk2dTextMesh _titleText;
		private InputManager _inputManager;
		private GameObject _spinner;
		private SSIDProxy _ssidProxy;
		/// <summary>
		/// When true, the back button disconnects the network; when false, it restarts the
		/// connection instead.
		/// </summary>
		private bool _destroyServerOnClose;
		/// <summary>
		/// View type to open once when the back button is pressed; it is cleared after use.
		/// </summary>
		private Type _destination;

		public ConnectingView()
		{
		}

		public override void Setup (ViewManager manager)
		{
				base.Setup(manager);
				
				_network = FindObjectOfType ( typeof(SmartFoxConnection)) as SmartFoxConnection;
				_ssidProxy = gameObject.GetReference ( typeof(SSIDProxy)) as SSIDProxy;

				_bodyText = transform.FindChild <tk2dTextMesh>("BodyTXT");
				// maxChars is set to the current text length so the mesh can hold the whole
				// string. Every later text change repeats this step, or longer strings would be
				// cut off.
				_bodyText.maxChars = _bodyText.text.Length;

				_titleText = transform.FindChild <tk2dTextMesh>("Title");
				_titleText.maxChars = _titleText.text.Length;

				_inputManager = gameObject.GetReference (typeof(InputManager)) as InputManager;

				_backButton = GetButtonForName ("Button");
				_backButton.AddButtonPressedHandlerNoButton (HandleBackButtonPressed);
				_backButtonTextMesh = _backButton.transform.FindChild <tk2dTextMesh> ("Text");

				_spinner = transform.FindChild ("Spinner").gameObject;
		}

		public override void OnShowStart (SObject data)
		{
				base.OnShowStart (data);

				// Branch order: out of range gives instructions; in range with IsError gives the
				// error screen plus an optional destination; anything else gives the connecting
				// screen.
				if (_ssidProxy.IsWithinRange ()) {
						if (data.GetBool ("IsError")) {	
								SetDestination(data.GetType("Destination"));
								SetupScreenForError ();
						} else {
								// On the museum tablet the connecting screen has no back button,
								// so the user cannot cancel.
								if (PlatformProxy.IsMode (Mode.MuseumTablet)) {
										_backButton.gameObject.SetActive (false);	
								}
								
								SetupScreenForConnecting ();
						}
				} else {
						SetupScreenForInstructions ();
				}
		}

		void SetupScreenForConnecting ()
		{
				// IsAnyMode subscribes for every single-player museum mode, while the timeout
				// below uses IsMode and starts only for that exact mode.
				if (PlatformProxy.IsAnyMode (Mode.SinglePlayerMuseum)) {
						_network.EventError += HandleEventError;
				}

				_bodyText.text = CMSProxy.Instance.GetLocalisedString (CMSConstants.ContentKey.connection_status);
				_bodyText.maxChars = _bodyText.text.Length;

				_titleText.text = CMSProxy.Instance.GetLocalisedString (CMSConstants.ContentKey.connection_screen_title);
				_titleText.maxChars = _titleText.text.Length;
		
				_backButtonTextMesh.text = CMSProxy.Instance.GetLocalisedString (CMSConstants.ContentKey.button_connecting_screen_back);
				_spinner.SetActive (true);
				_destroyServerOnClose = true;

				if (PlatformProxy.IsMode (Mode.SinglePlayerMuseum)) {
						StartCoroutine (StartConnectingTimeout ());
				}
		}
	
		IEnumerator StartConnectingTimeout ()
		{
				// After five seconds the connecting screen is replaced by the error screen.
				yield return new WaitForSeconds (5);
				SetupScreenForError ();
				_destroyServerOnClose = true;
		}

		void SetupScreenForInstructions ()
		{
				_bodyText.text = CMSProxy.Instance.GetLocalisedString (CMSConstants.ContentKey.connection_instruction_body);
				_bodyText.maxChars = _bodyText.text.Length;
			
				_titleText.text = CMSProxy.Instance.GetLocalisedString (CMSConstants.ContentKey.connection_screen_instruction_title);
				_titleText.maxChars = _titleText.text.Length;
				
				_backButtonTextMesh.text = CMSProxy.Instance.GetLocalisedString (CMSConstants.ContentKey.button_connecting_instruction_back);
				_backButton.gameObject.SetActive (true);
				_spinner.SetActive (false);
				_destroyServerOnClose = true;
		}
	
		public void SetupScreenForError ()
		{
				_titleText.text = CMSProxy.Instance.GetLocalisedString (CMSConstants.ContentKey.connection_network_error_title);		
				_titleText.maxChars = _titleText.text.Length;
		
				_bodyText.text = CMSProxy.Instance.GetLocalisedString (CMSConstants.ContentKey.connection_network_error);
				_bodyText.maxChars = _bodyText.text.Length;

				_backButtonTextMesh.text = CMSProxy.Instance.GetLocalisedString (CMSConstants.ContentKey.button_connecting_instruction_back);
				_backButton.gameObject.SetActive (true);
				_spinner.SetActive (false);
				// The error screen is the only state that clears this flag, so the back button
				// restarts the connection instead of disconnecting.
				_destroyServerOnClose = false;
		}

		public void SetDestination(Type type){
				_destination = type;
		}

		void HandleEventError ()
		{
				_bodyText.text = CMSProxy.Instance.GetLocalisedString (CMSConstants.ContentKey.connection_error);
				_bodyText.maxChars = _bodyText.text.Length;
				_spinner.SetActive (false);
				// Removing the handler before adding it keeps a single subscription when several
				// errors arrive; C# ignores a removal of a handler that is not attached.
				_inputManager.EventPressed -= HandleEventPressed;
				_inputManager.EventPressed += HandleEventPressed;
		}

		void HandleEventPressed (InputTracker tracker)
		{
				// Once an error is shown, any press anywhere closes the overlay.
				RequestOverlayClose <ConnectingView> ();
		}

		void HandleBackButtonPressed ()
		{
				if (_destroyServerOnClose) {
						_network.Disconnect ();
				} else {
						_network.RestartConnection ();
				}

				if (_destination != null) {
						RequestView (_destination);
						// Cleared so a later close does not navigate to the same view again.
						_destination = null;
				}

				RequestOverlayClose<ConnectingView> ();
		}

		public override void OnHideComplete ()
		{
				// Both handlers are detached on every hide, whichever screen was shown, so
				// listeners do not build up across shows.
				_network.EventError -= HandleEventError;
				_inputManager.EventPressed -= HandleEventPressed;
		
				base.OnHideComplete ();

		}
}
