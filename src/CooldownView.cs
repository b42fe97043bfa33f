/*
 * Screen shown after a player sends a vehicle: it builds the vehicle from the CarData passed in,
 * tints the screen with the player colour, and reacts to SmartFox messages. OnShowStart calls
 * InternalSetup, so references and the network handler are bound on each showing and the handler
 * is removed in OnHideStart. Messages that arrived before the view showed are replayed from the
 * connection's buffer. A queue reply of EMPTY leads to the launch animation and a number shows the
 * queue position. MessageCarCreated shows the player icon, and MessageCarDied for this car changes
 * the button label.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Scaffolding;
using Holoville.HOTween;


public class CooldownView : AbstractView
{
	private string								_playerID;
	
	//Back button
	private AbstractButton						_backButton;
	private Vector3								_backButtonStartPos;
	
	//Return to editor button
	private AbstractButton						_backToEditorButton;
	private tk2dTextMesh						_backToEditorButtonText;
	private tk2dCameraAnchor					_backAnchor;
	
	//Factory
	private CarFactory							_carFactory;
	
	//Car holder
	private tk2dSprite							_cog;
	private GameObject							_carHolder;
	
	//The info
	private SmartFoxConnection					_network;
	/// <summary>
	/// Queue value from the server plus one, so 0 is shown as 1.
	/// </summary>
	private int									_queueIndex;
	private tk2dTextMesh						_orderInQueue;
	private Vector3								_waitingTextStartPos;
	
	//Icon Markers
	private tk2dSprite							_iconBG;
	
	//Cooldown animation class
	private CoolDownAnimation					_animationHelper;
	
	//Input Manager for user inactivity
	private InputManager						_inputManager;

    /// <summary>
    /// This car's data string; MessageCarDied data is compared with it to tell this player's car
    /// from others.
    /// </summary>
    private string _carData;
	
	public CooldownView ()
	{
	}

	public override void Setup ( ViewManager manager )
	{
        base.Setup(manager);
	}

    private void InternalSetup()
    {
		//Back button
		_backButton = GetButtonForName("BackButton");
	   	// On museum tablets the back button is hidden; elsewhere it is parked 400 units above its
	   	// place and tweened back when a queue position arrives.
	   	if(PlatformProxy.IsAnyMode(Mode.MuseumTablet))
		{
			_backButton.gameObject.SetActive(false);
		}
		else
		{
			// The anchor puts the button back in its place, wherever the last showing left it.
			_backButton.GetComponent<tk2dCameraAnchor>().ForceUpdateTransform();
			_backButtonStartPos = _backButton.transform.position;
			_backButton.transform.position = _backButtonStartPos + (Vector3.up * 400);
		}
		_inputManager = GameObject.FindObjectOfType<InputManager>();
		
		
		//Return to editor
		_backToEditorButton = GetButtonForName("EditorButton");
		_backAnchor = _backToEditorButton.GetComponent<tk2dCameraAnchor>();
		_backToEditorButtonText = _backToEditorButton.transform.FindChild<tk2dTextMesh>("Text");
		_backToEditorButtonText.text =  CMSProxy.Instance.GetLocalisedString(CMSConstants.ContentKey.button_cooldown_rover_alive);
		_backToEditorButtonText.maxChars = _backToEditorButtonText.text.Length;

		//Rover holder
		_cog = transform.FindChild<tk2dSprite>("GatheringResources/Cog");
        _carHolder = transform.FindChild("RoverBox/CarHolder").gameObject;
		_carHolder.transform.localScale = (PlatformProxy.IsDevice(Device.Surface)) ? new Vector3(18, 18, 18) : new Vector3(30, 30, 30);
		
		// The holder's own sprite, renderer and filter are removed so only the built car shows
		// inside it.
		GameObject.Destroy(_carHolder.GetComponent<tk2dSprite>());
		GameObject.Destroy(_carHolder.GetComponent<MeshRenderer>());
		GameObject.Destroy(_carHolder.GetComponent<MeshFilter>());
		
		//Factory
		_carFactory = GameObject.FindObjectOfType<CarFactory>();
	
		//Network
		_network = GameObject.FindObjectOfType<SmartFoxConnection>();
		// Removed again in OnHideStart; because this runs on every show, that pairing keeps one
		// subscription per showing.
		_network.EventMessageData += OnHandleEventMessageData;
		_network.EnableLagDetection(true);
		
		_orderInQueue = transform.FindChild<tk2dTextMesh>("OrderQueue");
		_iconBG = transform.FindChild<tk2dSprite>("playerMarkerCurrent/playerMarkerBox/playerMarker/playerMarkerArrow");
		
		_animationHelper = GetComponent<CoolDownAnimation>();
		_animationHelper.BackButtonShownCompleteCallback = BackButtonShown;
    }
	
	/// <summary>
	/// The message name selects the branch, and data carries its argument: a queue position or
	/// EMPTY, an icon ID, or a car's data string.
	/// </summary>
	private void OnHandleEventMessageData(string msg, int ID, string data)
	{
		//First initial queue request
		if(msg == "MessageUpdateQueue")
		{
			//If nothing is in the queue, show car code
			if(data == "EMPTY")
			{
				// EMPTY means there is no queue: the back-button timer starts, lag detection stops
				// and the launch animation plays one second later through Invoke by name.
				_animationHelper.StartInvokeForBackButton();
				_network.EnableLagDetection(false);
				Invoke("PlayLaunchAnimation", 1);
			}
			else
			{
				//ADD IN NEW WAITING INFO
				StopCoroutine("TimeOutBeforeCarIsLost");
				HOTween.Kill(_backButton.transform);
				HOTween.To(_backButton.transform, 0.3f, new TweenParms().Prop("position", _backButtonStartPos).Ease(EaseType.EaseInOutQuad));
				// Any data other than EMPTY must parse as an integer or Convert throws; "2" is
				// shown as position 3.
				_queueIndex = System.Convert.ToInt32(data) + 1;
				_orderInQueue.gameObject.SetActive(true);
				_orderInQueue.text = CMSProxy.Instance.GetLocalisedString(CMSConstants.ContentKey.position_in_queue) + " " + _queueIndex;
				_orderInQueue.maxChars = _orderInQueue.text.Length;
			}
		}
		
		if(msg == "MessageCarCreated")
		{
			// Started by name so that StopCoroutine("KeepScreenAliveForTime") can cancel it when
			// the car dies.
			StartCoroutine("KeepScreenAliveForTime");
			SetIconForPlayer(data);
			_network.EnableLagDetection(false);
		}
        
		if (msg == "MessageCarDied")
        {
            // Only this player's car counts; data must equal the stored CarData string exactly.
            if (data == _carData)
            {
                StopCoroutine("KeepScreenAliveForTime");
                _backToEditorButtonText.text = CMSProxy.Instance.GetLocalisedString(CMSConstants.ContentKey.button_cooldown_rover_died);
                _backToEditorButtonText.maxChars = _backToEditorButtonText.text.Length;
                _animationHelper.RoverHasDied();
            }
        }
        
		StopCoroutine("TimeOutBeforeCarIsLost");
	}
	
	//If the car is lost for 5 seconds then fade out and boot to main menu
	IEnumerator TimeOutBeforeCarIsLost()
	{
		yield return new WaitForSeconds(5);
		
		SObject obj = new SObject();
		obj.AddBool("Scaffolding:DisableInputsOnOverlay", true);
		obj.AddBool("IsError", true);
		obj.AddType("Destination", typeof(MainMenuView));
		
		SendDataToView<ConnectingView>(obj);
		RequestOverlay<ConnectingView>();
	}
	
	private void PlayLaunchAnimation()
	{
		_animationHelper.PlayLaunchAnimation();
	}
	
	IEnumerator KeepScreenAliveForTime()
	{
		// Runs once, ten seconds after the car is created, feeding a touch at the origin to the
		// InputManager; it is cancelled if the car dies first.
		yield return new WaitForSeconds(10);
		_inputManager.SimulateTouch(Vector3.zero);
	}
	
	/// <summary>
	/// Called by CoolDownAnimation when the button animation ends; after OnHideStart clears
	/// _backToEditorButton, no handler is attached.
	/// </summary>
	public void BackButtonShown()
	{
		//Delegate when the animation for the button is finished
		if(_backToEditorButton != null)
		{
			_backToEditorButton.AddButtonPressedHandlerNoButton(ReturnToDrawing);
		}
	}
	
	public override void OnShowStart (SObject data)
	{
		// Must come first, because base.OnShowStart and the rest of this method use the references
		// it looks up.
		InternalSetup();
		
		base.OnShowStart (data);

        _carData = data.GetString("CarData");
        // The factory hands the finished car to CarFinishedBuilding, which parents it under the
        // holder.
        _carFactory.BuildCar(_carData, CarFinishedBuilding, false);
        
		SetColorsForPlayer(data.GetColor("PlayerColor"));
		_playerID = data.GetString("PlayerID");
		
		tk2dSprite icon = _iconBG.transform.FindChild<tk2dSprite>("Icon");
		// The icon stays hidden until MessageCarCreated supplies its ID.
		icon.gameObject.SetActive(false);
		
		_backAnchor.AnchorOffsetPixels = new Vector2(0, -650);
		
		_animationHelper.ForceUpdate();
		
		// Multiplayer modes play the cooldown animation; single-player modes show the confirm text
		// and the queue animation instead.
		if(!PlatformProxy.IsAnyMode(Mode.SinglePlayerMuseum, Mode.SinglePlayer))
			_animationHelper.PlayCooldownAnimation();
		else
		{
			_orderInQueue.text = CMSProxy.Instance.GetLocalisedString(CMSConstants.ContentKey.confirm_queue_number);
			_orderInQueue.maxChars = _orderInQueue.text.Length;
			_animationHelper.PlayQueueAnimation();
		}
		
		//DIRTY! to handle messages which came in before we were showing
		List<NetworkMessageVO> messages = _network.GetReceivedMessages();
		for(int i=0;i<messages.Count;i++)
		{
			NetworkMessageVO message = messages[i];
			OnHandleEventMessageData(message.Message, message.ID, message.Data);
			message = null;
		}
		_network.ClearMessages();

		// Spins the cog by −360 degrees every two seconds, looping forever; the true flag makes
		// the rotation relative to the current one. The last showing's spin is killed first.
		HOTween.Kill(_cog.transform);
		HOTween.To(_cog.transform,2,new TweenParms().Prop("localRotation", new Vector3(0,0,-360), true).Ease(EaseType.Linear).Loops(-1));
	}

	private void SetColorsForPlayer(Color c)
	{
		_iconBG.color = c;
		
		tk2dBaseSprite[] sprites = transform.FindChild("RoverBox").GetComponentsInChildren<tk2dBaseSprite>();
		foreach(tk2dBaseSprite sprite in sprites)
		{
			sprite.color = c;
		}
	}
	
	private void SetIconForPlayer(string iconID)
	{
		tk2dSprite icon = _iconBG.transform.FindChild<tk2dSprite>("Icon");
        icon.gameObject.SetActive(true);
        icon.spriteId = icon.GetSpriteIdByName(Utils.GetIconIDForPlayer(_playerID, iconID));
    }
	
	private void CarFinishedBuilding(GameObject car)
	{
		car.transform.parent = _carHolder.transform;
		car.transform.localScale = Vector3.one;
		car.transform.localPosition = Vector3.zero;
		
		// Puts every part of the car hierarchy on the View layer.
		Utils.ChangeLayer(car.transform, LayerMask.NameToLayer("View"));
	}

	private void ReturnToDrawing()
	{
		// Ignores presses once hiding has begun, so a second tap cannot request the drawing view
		// again.
		if(!IsHiding)
		{
			Analytics.gua.sendEventHit ("GameEvent", "ReplacedRover" + PlatformProxy.CurrentDevice, null, -1);
			RequestView<DrawingView>();
		}
	}

	public override void OnShowComplete()
	{
		RequestOverlayClose<ConnectingView>();
		RequestOverlayClose<FadeOutOverlay>();

		if (PlatformProxy.IsAnyMode(Mode.MuseumTablet)) {
			_animationHelper.StartInvokeForBackButton();
		}
		
		base.OnShowComplete ();
	}


	/// <summary>
	/// Does not call base.OnHideStart. It shows the fade overlay and schedules OnHideComplete after
	/// FadeOutOverlay.FadeOutTime, cancelling any earlier schedule first so only one runs.
	/// </summary>
	public override void OnHideStart ()
	{
		_backToEditorButton = null;
		
		//Remove all event handlers
		_network.EventMessageData -= OnHandleEventMessageData;
		
		RequestOverlay<FadeOutOverlay>();
		CancelInvoke("OnHideComplete");
		Invoke("OnHideComplete", FadeOutOverlay.FadeOutTime);
	}
	
	public override void OnHideComplete ()
	{
		if(!IsHiding)
			base.OnHideComplete ();
	}
}
