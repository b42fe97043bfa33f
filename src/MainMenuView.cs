using Scaffolding;

/// <summary>
/// The screen the view manager starts on; its play button leads to the drawing screen. In the museum
/// modes the player first registers with the projector, behind the connecting overlay.
/// </summary>
public class MainMenuView : AbstractView
{
    DrawingModel _model;

    public override void Setup(ViewManager manager)
    {
        base.Setup(manager);
        GetButtonForName("PlayButton").AddButtonPressedHandlerNoButton(HandlePlayButtonPressed);
        _model = FindObjectOfType<DrawingModel>();
    }

    void HandlePlayButtonPressed()
    {
        if (PlatformProxy.IsAnyMode(Mode.MuseumTablet, Mode.SinglePlayerMuseum) && _model.PlayerID == null)
        {
            SObject data = new SObject();
            data.AddBool("Scaffolding:DisableInputsOnOverlay", true);
            SendDataToView<ConnectingView>(data);
            RequestOverlay<ConnectingView>();
            _model.EventPlayerRegistered -= HandlePlayerRegistered;
            _model.EventPlayerRegistered += HandlePlayerRegistered;
            _model.Setup();
        }
        else
        {
            RequestView<DrawingView>();
        }
    }

    void HandlePlayerRegistered()
    {
        _model.EventPlayerRegistered -= HandlePlayerRegistered;
        RequestView<DrawingView>();
    }
}
