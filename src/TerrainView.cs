using UnityEngine;
using Scaffolding;

/// <summary>
/// The race screen. It takes the rover JSON the drawing screen sends, queues the rover once it is
/// the current screen, hands the player's rover to the powerups and returns to drawing on back, through the fade
/// overlay.
/// </summary>
public class TerrainView : AbstractView
{
    GameEngine _gameEngine;
    TerrainModel _terrainModel;
    DrawingModel _drawingModel;
    PowerupsManager _powerupsManager;
    string _carJson;

    public override void Setup(ViewManager manager)
    {
        base.Setup(manager);

        _gameEngine = FindObjectOfType<GameEngine>();
        _drawingModel = FindObjectOfType<DrawingModel>();
        _powerupsManager = FindObjectOfType<PowerupsManager>();
        _terrainModel = FindObjectOfType<TerrainModel>();
        _terrainModel.EventCarCreated -= HandleEventCarCreated;
        _terrainModel.EventCarCreated += HandleEventCarCreated;

        GetButtonForName("BackButton").AddButtonPressedHandlerNoButton(HandleBackButtonPressed);
    }

    public override void OnShowStart(SObject data)
    {
        base.OnShowStart(data);

        _carJson = data.GetString(DataKeys.SinglePlayerVehicleData.ToString());
        _gameEngine.RegisterTerrainCamera(GameObject.Find("TerrainCamera").GetComponent<Camera>());
    }

    public override void OnShowComplete()
    {
        base.OnShowComplete();

        if (_carJson != null)
        {
            _gameEngine.AddCarToQueue(_carJson, _drawingModel.PlayerID);
            _carJson = null;
        }
    }

    /// <summary>
    /// Leaving the race shows the fade overlay (with its tips) and completes the hide after it.
    /// </summary>
    public override void OnHideStart()
    {
        RequestOverlay<FadeOutOverlay>();
        CancelInvoke("OnHideComplete");
        Invoke("OnHideComplete", FadeOutOverlay.FadeOutTime);
    }

    public override void OnHideComplete()
    {
        if (!IsHiding)
        {
            base.OnHideComplete();
        }
    }

    void HandleEventCarCreated(GameObject car)
    {
        CarController carController = car.GetComponent<CarController>();
        if (!carController.IsCPU())
        {
            _powerupsManager.CarCreated(carController);
        }
    }

    void HandleBackButtonPressed()
    {
        RequestView<DrawingView>();
    }
}
