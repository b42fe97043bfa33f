/*
 * On museum tablets only, returns an idle tablet to the main menu: a coroutine waits the
 * configured warning time, opens AttractorWarningView with inputs disabled, waits a second
 * configured time, then requests MainMenuView. Any touch press stops the countdown; releasing the
 * last touch closes the warning and restarts it from zero. The countdown ends without a warning
 * when the main menu is already showing.
 */
using UnityEngine;
using Scaffolding;
using System.Collections;

public class AttractionModeController : MonoBehaviour {

    InputManager _inputManager;
    ViewManager _viewManager;

	void Start() 
    { 
       // if museum
       if (PlatformProxy.IsAnyMode(Mode.MuseumTablet))
       {
            _inputManager = gameObject.GetReference(typeof(InputManager)) as InputManager;
            _inputManager.EventPressed += HandleEventPressed;
            _inputManager.EventReleased += HandleEventReleased;

            _viewManager = gameObject.GetReference(typeof(ViewManager)) as ViewManager;

            StartTimer();
       }
	}

    void HandleEventReleased(InputTracker tracker)
    {
        if (_inputManager.TouchCount() == 0)
        {
            StopTimer();
            _viewManager.RequestOverlayClose<AttractorWarningView>();
            StartTimer();
        }
    }

    void HandleEventPressed(InputTracker tracker)
    {
        StopTimer();
    }

    void StartTimer()
    {
        // Started and stopped by name, because Unity's StopCoroutine with a string only stops
        // coroutines that were started with that same string.
        StartCoroutine("CountDownTillAttractorMode");
    }

    void StopTimer()
    { 
        StopCoroutine("CountDownTillAttractorMode");
    }

    IEnumerator CountDownTillAttractorMode() 
    {
        yield return new WaitForSeconds(CMSProxy.Instance.GetConfigVO().timeTillAttractorModeWarning);
        if (_viewManager.CurrentScreen is MainMenuView)
        {
            StopCoroutine("CountDownTillAttractorMode");
            yield break;
        }

        SObject vo = new SObject();
        vo.AddBool("Scaffolding:DisableInputsOnOverlay", true);

        _viewManager.CurrentScreen.SendDataToView(typeof(AttractorWarningView), vo);

        _viewManager.RequestOverlayOpen<AttractorWarningView>();

        yield return new WaitForSeconds(CMSProxy.Instance.GetConfigVO().timeTillAttractorMode);

        _viewManager.RequestView<MainMenuView>();
        _viewManager.RequestOverlayClose<AttractorWarningView>();
    }
}
