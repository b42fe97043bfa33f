using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tutorial finger display.
/// Controls the tutorial finger on the side of the racetrack, in a looping tweening animation sequence.
/// </summary>
public class TutorialFingerDisplay : MonoBehaviour
{
    private const string KEY_SHOW_FINGER_PROMPT = "KeyShowFingerPrompt";

    private Transform _fingerSprite;
    private tk2dSprite _finger;
    public int TimeForMovement = 1000;
    public Transform Engine;

    private Color _color;
    private Color _clearColor;

    private Sequence _tutorialFingerSequence;
    private Trail _trailRenderer;


    private void Start()
    {
        // Destroy the tutorial prompt if finger animation has played completely before.
        if (Storage.Instance.GetInt(KEY_SHOW_FINGER_PROMPT, 0) > 0 && PlatformProxy.IsAnyMode(Mode.SinglePlayer, Mode.SinglePlayerMuseum))
        {
            Destroy(gameObject);
            return;
        }

        // We are setting it the active if we are in other than SP/SPM modes,
        // because tutorial prompt is set to false in the Unity editor.
        gameObject.SetActive(true);
    }

    private void OnDestroy()
    {
        if (_tutorialFingerSequence != null)
        {
            _tutorialFingerSequence.Kill();
        }
        _tutorialFingerSequence = null;
    }

    /// <summary>
    /// Setup the instance
    /// </summary>
    public void Setup()
    {
        if (this == null)
        {
            return;
        }

        RegisterObjects();
        SetupPlayerColor();

        _clearColor = _color;
        _clearColor.a = 0;
        _finger.color = _clearColor;

        AnimateFinger();
    }

    /// <summary>
    /// Reset this instance.
    /// </summary>
    public void Reset()
    {
        if (_finger == null)
        {
            RegisterObjects();

            if (_finger == null)
            {
                return;
            }
        }

        _clearColor = _color;
        _clearColor.a = 0;
        _finger.color = _clearColor;

        AnimateFinger();
    }

    // Whenever the prefab is added to the new scene, ANIM DROID is
    // having problems when TutorialFingerPrompt prefab is inserted 
    // into Pre Battle Screen. Call this function from Setup and Reset.
    private void RegisterObjects()
    {
        if (this == null)
        {
            return;
        }

        _fingerSprite = transform.FindChild("Finger");
        _trailRenderer = _fingerSprite.GetComponent<Trail>();
        _finger = _fingerSprite.GetComponent<tk2dSprite>();

        // This is a temp fix while we don't have art
        if (PlatformProxy.IsDevice(Device.Web))
        {
            _finger.spriteId = _finger.GetSpriteIdByName("vd_tutorialCursor");
        }
    }

    private void SetupPlayerColor()
    {
        var racingTrackEngine = FindObjectOfType<GameEngine>();
        var drawingModel = FindObjectOfType<DrawingModel>();
        _color = racingTrackEngine.GetColorForPlayerID(drawingModel.PlayerID)[1];

        var trail = _fingerSprite.GetComponent<Trail>();
        trail.LineColor = _color;
    }

    /// <summary>
    /// Start the looping finger animation around the drawing area
    /// </summary>
    private void AnimateFinger()
    {
        if (_tutorialFingerSequence != null)
        {
            _tutorialFingerSequence.Kill();
        }

        _tutorialFingerSequence = new Sequence();

        var position = Engine.renderer.bounds.size;
        var camera = GameObject.Find("MeshCamera").camera;
        position = camera.WorldToScreenPoint(position);

        position = new Vector3(6.72f, 3.78f, 0);

        var bottomLeft = new Vector3(-position.x, -position.y, 0);
        var bottomRight = new Vector3(position.x, -position.y, 0);
        var topRight = new Vector3(position.x, position.y, 0);
        var topLeft = new Vector3(-position.x, position.y, 0);

        _fingerSprite.position = bottomLeft;

        var pathPoints = new List<Vector3>();
        pathPoints.Add(bottomLeft);
        pathPoints.Add(bottomRight);
        pathPoints.Add(topRight);
        pathPoints.Add(topLeft);
        pathPoints.Add(bottomLeft);

        _tutorialFingerSequence.Append(HOTween.To(_finger, 0.25f, new TweenParms().Prop("color", _color).Ease(EaseType.Linear)));
        _tutorialFingerSequence.Append(HOTween.To(_fingerSprite, TimeForMovement, new TweenParms().Prop("localPosition", new PlugVector3Path(pathPoints.ToArray(), EaseType.EaseInOutQuad, PathType.Curved))));
        _tutorialFingerSequence.Append(HOTween.To(_finger, 0.25f, new TweenParms().Prop("color", _clearColor).Ease(EaseType.Linear)));
        _tutorialFingerSequence.AppendInterval(1.0f);
        _tutorialFingerSequence.loops = -1;
        _tutorialFingerSequence.Play();
    }

    /// <summary>
    /// Animates the finger from the given position at the From Vector3 to the given position at the To Vector3
    /// </summary>
    /// <param name="from">Position the finger should start at.</param>
    /// <param name="to">Position the finger should move to.</param>
    public void AnimateFingerFromTo(Vector3 from, Vector3 to)
    {
        _tutorialFingerSequence.Kill();
        _tutorialFingerSequence = new Sequence();

        _fingerSprite.position = from;
        _finger.color = _clearColor;

        _tutorialFingerSequence.Append(HOTween.To(_finger, 0.25f, new TweenParms().Prop("color", _color).Ease(EaseType.Linear)));
        _tutorialFingerSequence.Append(HOTween.To(_fingerSprite, 1.0f, new TweenParms().Prop("localPosition", to)));
        _tutorialFingerSequence.Append(HOTween.To(_finger, 0.25f, new TweenParms().Prop("color", _clearColor).Ease(EaseType.Linear)));
        _tutorialFingerSequence.AppendInterval(1.0f);
        _tutorialFingerSequence.loops = -1;
        _tutorialFingerSequence.Play();
    }

    /// <summary>
    /// Sets the visible of the Tutorial Finger based on the given boolean
    /// </summary>
    /// <param name="enable">if set to <c>true</c> the finger will be visible</param>
    /// <param name="step">The current step the game model is on</param>
    public void SetEnabled(bool enable, DrawingSteps step)
    {
        if (this == null)
        {
            return;
        }

        // Clear the stencilled points after animation
        if (!enable)
        {
            if (_tutorialFingerSequence != null)
            {
                _tutorialFingerSequence.Kill();
            }

            if (_trailRenderer != null)
            {
                _trailRenderer.Clear();
            }

            switch (step)
            {
                case DrawingSteps.Drawing:
                    gameObject.SetActive(false);
                    break;
                case DrawingSteps.Wheels:
                    gameObject.SetActive(false);
                    break;
                case DrawingSteps.Send:
                    if (PlatformProxy.IsAnyMode(Mode.SinglePlayer, Mode.SinglePlayerMuseum))
                    {
                        Storage.Instance.SetInt(KEY_SHOW_FINGER_PROMPT, 1);
                        Storage.Instance.Save();
                        Destroy(gameObject);
                    }
                    else
                    {
                        gameObject.SetActive(false);
                    }

                    break;
            }
        }
        else
        {
            gameObject.SetActive(true);
            switch (step)
            {
                case DrawingSteps.Drawing:
                    if (PlatformProxy.IsMode(Mode.MuseumTablet))
                    {
                        AnimateFinger();
                    }
                    break;
            }
        }
    }
}
