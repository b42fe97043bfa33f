/*
 * Shows the highscore as a text mesh, tints the background sprites with the holder's player colour
 * and displays the holder's car. Setup caches components, applies the current highscore and builds
 * the car, then Start subscribes to new-highscore events. OnDestroy unsubscribes and sets a flag
 * that the car-build callback checks.
 */
using UnityEngine;
using Holoville.HOTween;
using System;

public class HighscoreDisplay : MonoBehaviour {
	
	private tk2dTextMesh _highscoreText;
	private CarFactory _carFactory;
	private string _json;
	private GameObject _lastCar;
	private tk2dSlicedSprite[] _highscoreBG;
	private HighScoreModel _highscoreModel;
	private GameEngine _gameEngine;
	private Vector3 _highscoreTextPosition;
	private int _previousHighScore;
	private bool _destroying;
	
	void Start () {
		_destroying = false;
		Setup();
		HighScoreModel.Instance.EventNewHighscore += HandleEventNewHighscore;
	}
	
	void OnDestroy() {
		_destroying = true;
		HighScoreModel.Instance.EventNewHighscore -= HandleEventNewHighscore;
	}
	
	private void Setup() {
		_highscoreText = transform.FindChild<tk2dTextMesh>("Score");
		_carFactory = FindObjectOfType<CarFactory>();
		_highscoreModel = HighScoreModel.Instance;
		_gameEngine = FindObjectOfType<GameEngine>();	
		// The rest position is stored so that each bounce restarts from the same place, even after
		// an interrupted tween.
		_highscoreTextPosition = _highscoreText.transform.localPosition;
		_highscoreBG = transform.FindChild("topRoverBox").GetComponentsInChildren<tk2dSlicedSprite>();
		
		HandleEventNewHighscore(HighScoreModel.Instance.GetHighscore());
		BuildCar();
	}
	
	private void HandleEventNewHighscore(int highscore) {
		_highscoreText.text = highscore.ToString("0000") + "m";
		string playerID = _highscoreModel.GetHighscorePlayerID();
		foreach (tk2dSlicedSprite sprite in _highscoreBG) {
			// An empty player ID means there is no holder, so the sprites are white.
			sprite.color = playerID == String.Empty?Color.white : _gameEngine.GetColorForPlayerID(playerID)[1];
		}
		
		// _previousHighScore starts at 0, so the first call from Setup animates unless the score
		// is 0. The text rises 30 units and yoyos back.
		if (_previousHighScore != highscore) {
			_highscoreText.transform.localPosition = _highscoreTextPosition;
			Vector3 toPos = _highscoreTextPosition;
			toPos.y += 30;
			HOTween.Kill(_highscoreText.transform);
			HOTween.To(_highscoreText.transform, 0.2f, new TweenParms()
				.Prop("localPosition", toPos).Loops(2, LoopType.Yoyo));
		}
		if (_carFactory!=null) {
			BuildCar();
		}
		_previousHighScore = highscore;
	}
	
	private void BuildCar() {
		// _json holds the last data sent, so the car is rebuilt only when the data changed and is
		// not empty.
		if (_carFactory!=null && _json!=_highscoreModel.GetHighscoreCarData() && _highscoreModel.GetHighscoreCarData()!=String.Empty) {
			_carFactory.BuildCar(_highscoreModel.GetHighscoreCarData(), HighscoreCarCreated, false);
			_json = _highscoreModel.GetHighscoreCarData();
		}
	}
	
	private void HighscoreCarCreated(GameObject car) {
		if (_lastCar != null) {
			Destroy(_lastCar);
		}
		
		// A build that finishes after OnDestroy is discarded instead of being attached.
		if (_destroying) {
			Destroy(car);
			Destroy(_lastCar);
			return;
		}
		
		Utils.ChangeLayer(car.transform, LayerMask.NameToLayer("View"));
		car.transform.localScale = new Vector3(10, 10, 1);
		car.transform.parent = transform;
		car.transform.localPosition = new Vector3(228.3599f, 68.76147f, -100);

		_lastCar = car;
	}
}
