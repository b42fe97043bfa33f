using Scaffolding;

/// <summary>
/// The screen the view manager starts on; its play button leads to the drawing screen.
/// </summary>
public class MainMenuView : AbstractView
{
    public override void Setup(ViewManager manager)
    {
        base.Setup(manager);
        GetButtonForName("PlayButton").AddButtonPressedHandlerNoButton(HandlePlayButtonPressed);
    }

    void HandlePlayButtonPressed()
    {
        RequestView<DrawingView>();
    }
}
