/*
 * Types a tooltip line under the car, one character at a time, following the drawing flow. Setup
 * subscribes to DrawingModel and InputManager events. Each handler maps a model step or a wheel,
 * shape, engine or send event onto the private Step, then calls UpdateStep. UpdateStep picks a
 * localised prompt and hands it to UpdateText, which finishes any half-typed line and restarts the
 * AnimateText coroutine. Timed Invokes chain the steps: the wheel scale prompt schedules the send
 * prompt, and a failure schedules a return to the cached step. Setup must run before any event
 * arrives, and Cleanup removes every handler that Setup added.
 */
using System;
using System.Collections;
using Scaffolding;
using UnityEngine;

/// <summary>
/// Tool tip display. Shows text below the car as the user progresses through the drawing process
/// </summary>
public class ToolTipDisplay : MonoBehaviour
{
    private const string DRAWING_STEP = "tooltip_drawing_prompt";
    private const string WHEEL_STEP = "tooltip_wheel_prompt";
    private const string WHEEL_SCALE_STEP = "tooltip_wheel_scale_prompt";
    private const string WHEEL_SCALE_DESKTOP_STEP = "tooltip_wheel_scale_desktop_prompt";
    private const string WHEEL_DELETE_STEP = "tooltip_wheel_delete_prompt";
    private const string SEND_STEP = "tooltip_send_prompt";
    private const string SENT_STEP = "tooltip_sent_prompt";
    private const string CLEAR_STEP = "tooltip_clear_prompt";
    private const string DRAWING_FAILED_STEP = "tooltip_error_prompt";
    /// <summary>
    /// This is the cursor appended after each typed character; RemoveLineFromEnd strips it again by
    /// checking whether it is the last character.
    /// </summary>
    private const string TYPING_CHARACTER = "_";

    private DrawingModel _model;
    private InputManager _inputManager;
    private tk2dTextMesh _text;

    /// <summary>
    /// This holds the last DrawingSteps received, so the handlers can tell which step the model
    /// came from and whether input releases belong to the Send step.
    /// </summary>
    private DrawingSteps _currentModelStep;
    private Step _currentStep;
    private Step _cachedStep; // Used for drawing failures to get back to the last step

    /// <summary>
    /// This is the full line being typed, including the red prefix and the web word swap;
    /// UpdateText compares against it so the same prompt does not restart typing.
    /// </summary>
    private string _targetText;
    /// <summary>
    /// This is the index in the snapshot sequence of the character AnimateText is typing;
    /// CompleteLine uses it to append whatever is still untyped.
    /// </summary>
    private int _animationIndex;
    /// <summary>
    /// UpdateStep sets this before calling UpdateText, so the red prefix is added only to the error
    /// prompt.
    /// </summary>
    private bool _failedDrawing;
    /// <summary>
    /// While this is set, UpdateText drops new prompts, so StartUp resumes with the target that was
    /// current when Stop ran.
    /// </summary>
    private bool _stop;

    private enum Step
    {
        Drawing,
        Wheel,
        WheelScale,
        WheelDelete,
        Send,
        Sent,
        EngineMoved,
        DrawingFailed,
    }

    /// <summary>
    /// Setup the instance
    /// </summary>
    public void Setup()
    {
        _model = FindObjectOfType<DrawingModel>();
        _model.EventNextStepStarted += HandleEventNextStepStarted;
        _model.EventWheelScaled += HandleEventWheelScaled;
        _model.EventWheelRemoved += HandleEventWheelsRemoved;
        _model.EventWheelConnected += HandleEventWheelConnected;
        _model.EventShapeFailed += HandleEventShapeFailed;
        _model.EventEngineMoved += HandleEventEngineMoved;
        _model.EventPreparingToSendCar += HandleEventSendCarToScreen;

        _inputManager = gameObject.GetReference(typeof (InputManager)) as InputManager;
        _inputManager.EventPressed += HandleEventPressed;
        _inputManager.EventReleased += HandleEventReleased;

        _text = transform.FindChild<tk2dTextMesh>("ToolTipText");
        _text.text = string.Empty;
        _targetText = string.Empty;
    }

    /// <summary>
    /// Cleanup the instance
    /// </summary>
    public void Cleanup()
    {
        SoundProxy.StopSFX(CMSProxy.Instance.GetConfigVO().tooltipLoopSFX);

        StopCoroutine("AnimateText");
        CancelInvoke("ShowSendStepText");
        CancelInvoke("RecoverLastStep");

        _model.EventNextStepStarted -= HandleEventNextStepStarted;
        _model.EventWheelScaled -= HandleEventWheelScaled;
        _model.EventWheelRemoved -= HandleEventWheelsRemoved;
        _model.EventWheelConnected -= HandleEventWheelConnected;
        _model.EventShapeFailed -= HandleEventShapeFailed;
        _model.EventEngineMoved -= HandleEventEngineMoved;
        _model.EventPreparingToSendCar -= HandleEventSendCarToScreen;

        _inputManager.EventPressed -= HandleEventPressed;
        _inputManager.EventReleased -= HandleEventReleased;
        _inputManager = null;

        _model = null;
        _text = null;
    }

    /// <summary>
    /// During the Send step, each release restarts the delay, so the send prompt appears only after
    /// the configured time has passed since the last release.
    /// </summary>
    private void HandleEventReleased(InputTracker tracker)
    {
        if (_currentModelStep == DrawingSteps.Send)
        {
            CancelInvoke("ShowSendStepText");

            Invoke("ShowSendStepText", CMSProxy.Instance.GetConfigVO().timeUntilShowStepTooltipAppears);
        }
    }

    private void HandleEventPressed(InputTracker tracker)
    {
    }

    private void HandleEventNextStepStarted(DrawingSteps step)
    {
        // A send prompt still pending from the last step (a release in the Send step) would show in the new one.
        CancelInvoke("ShowSendStepText");

        // The Wheels and Send cases advance the tooltip only when coming from the expected
        // previous step. For example, a second Wheels event while already in Wheels leaves
        // _currentStep unchanged, so UpdateStep only redisplays the current prompt.
        switch (step)
        {
            case DrawingSteps.Drawing:
                _currentStep = Step.Drawing;
                break;
            case DrawingSteps.Wheels:
                if (_currentModelStep == DrawingSteps.Drawing)
                {
                    _currentStep = Step.Wheel;
                }
                break;
            // Entering Send from Wheels first shows the wheel scale prompt; the send prompt
            // follows through the Invoke that UpdateStep schedules for WheelScale.
            case DrawingSteps.Send:
                if (_currentModelStep == DrawingSteps.Wheels)
                {
                    _currentStep = Step.WheelScale;
                }
                break;
        }

        // This is assigned after the switch because each case compares against the previous model
        // step.
        _currentModelStep = step;
        UpdateStep();
    }

    private void HandleEventWheelScaled()
    {
        // The first scale in the Send step switches to the delete prompt; the guards keep a later
        // scale from replacing the delete or send prompt.
        if (_currentModelStep == DrawingSteps.Send && _currentStep != Step.WheelDelete && _currentStep != Step.Send)
        {
            _currentStep = Step.WheelDelete;
            UpdateStep();
        }
    }

    private void HandleEventWheelsRemoved()
    {
        // Removing wheels while the delete prompt shows returns to the wheel prompt, and
        // reconnecting one then goes on to WheelScale.
        if (_currentStep == Step.WheelDelete)
        {
            _currentStep = Step.Wheel;
            UpdateStep();
        }
    }

    private void HandleEventWheelConnected()
    {
        if (_currentStep == Step.Wheel)
        {
            _currentStep = Step.WheelScale;
            UpdateStep();
        }
    }

    private void HandleEventSendCarToScreen()
    {
        _currentStep = Step.Sent;
        UpdateStep();
    }

    private void HandleEventShapeFailed()
    {
        // A failure while the last one shows keeps the step from before it.
        if (_currentStep != Step.DrawingFailed)
        {
            _cachedStep = _currentStep;
        }
        _currentStep = Step.DrawingFailed;
        // Emptying the target means the CompleteLine call in UpdateText adds no characters of the
        // interrupted prompt and only strips its cursor.
        _targetText = string.Empty;
        UpdateStep();
    }

    private void HandleEventEngineMoved()
    {
        _currentStep = Step.EngineMoved;
        UpdateStep();
    }

    /// <summary>
    /// This runs three seconds after a failure, by Invoke from UpdateStep, and shows the step from
    /// before the failure again.
    /// </summary>
    private void RecoverLastStep()
    {
        _currentStep = _cachedStep;
        UpdateStep();
    }

    private void UpdateStep()
    {
        if (_currentStep != Step.DrawingFailed)
        {
            _text.color = Color.white;
            _failedDrawing = false;
            // Any non-failure step cancels a pending recovery, so a newer step is not replaced
            // later by the cached one.
            CancelInvoke("RecoverLastStep");
        }
        else
        {
            _failedDrawing = true;
            CancelInvoke("RecoverLastStep");
            // Cancelling before invoking restarts the three second window on each repeated failure
            // instead of stacking recoveries.
            Invoke("RecoverLastStep", 3.0f);
        }

        switch (_currentStep)
        {
            case Step.Drawing:
                _text.wordWrapWidth = 1510;
                // The Drawing step shows the clear prompt instead of the drawing prompt while the
                // model still holds created wheels.
                if (_model.CreatedWheels.Count > 0)
                {
                    UpdateText(CMSProxy.Instance.GetLocalisedString(CMSConstants.ContentKey.tooltip_clear_prompt));
                }
                else
                {
                    UpdateText(CMSProxy.Instance.GetLocalisedString(CMSConstants.ContentKey.tooltip_drawing_prompt));
                }
                break;
            case Step.Wheel:
                _text.wordWrapWidth = 1300;
                UpdateText(CMSProxy.Instance.GetLocalisedString(CMSConstants.ContentKey.tooltip_wheel_prompt));
                break;
            case Step.WheelScale:
                if (PlatformProxy.IsAnyDevice(Device.Web))
                {
                    UpdateText(CMSProxy.Instance.GetLocalisedString(CMSConstants.ContentKey.tooltip_wheel_scale_desktop_prompt));
                }
                else
                {
                    UpdateText(CMSProxy.Instance.GetLocalisedString(CMSConstants.ContentKey.tooltip_wheel_scale_prompt));
                }

                // This schedules ShowSendStepText after the configured delay.
                // HandleEventNextStepStarted cancels it on a step change, and a release in the
                // Send step restarts it.
                Invoke("ShowSendStepText", CMSProxy.Instance.GetConfigVO().timeUntilShowStepTooltipAppears);
                break;
            case Step.WheelDelete:
                UpdateText(CMSProxy.Instance.GetLocalisedString(CMSConstants.ContentKey.tooltip_wheel_delete_prompt));
                break;
            case Step.Send:
                UpdateText(CMSProxy.Instance.GetLocalisedString(CMSConstants.ContentKey.tooltip_send_prompt));
                break;
            case Step.Sent:
                // Sent keeps whatever text is already displayed.
                break;
            case Step.EngineMoved:
                UpdateText(CMSProxy.Instance.GetLocalisedString(CMSConstants.ContentKey.tooltip_engine_prompt));
                break;
            case Step.DrawingFailed:
                UpdateText(CMSProxy.Instance.GetLocalisedString(CMSConstants.ContentKey.tooltip_error_prompt));
                break;
            default:
                // This is reached only for a Step value outside the declared members.
                throw new ArgumentOutOfRangeException();
        }
    }

    private void ShowSendStepText()
    {
        _currentStep = Step.Send;
        UpdateStep();
    }

    /// <summary>
    /// Stops the animation and new text from being set
    /// </summary>
    public void Stop()
    {
        SoundProxy.StopSFX(CMSProxy.Instance.GetConfigVO().tooltipLoopSFX);
        SoundProxy.StopSFX(CMSProxy.Instance.GetConfigVO().tooltipSFX);

        StopCoroutine("AnimateText");

        // StopCoroutine has already halted typing; the flag keeps UpdateText from starting it
        // again until StartUp.
        _stop = true;
    }

    /// <summary>
    /// Starts up but will continue with what was displaying at the time of shutting down
    /// </summary>
    public void StartUp()
    {
        _stop = false;
        // AnimateText clears the text and types the whole current target again from its first
        // character.
        StartCoroutine("AnimateText");
    }

    private void UpdateText(string text)
    {
        if (_stop)
        {
            return;
        }

        // An identical prompt is ignored, so the line in progress keeps typing without a restart.
        if (text != _targetText)
        {
            StopCoroutine("AnimateText");
            // This must run while _targetText still holds the old line, because CompleteLine reads
            // the old target and the old index.
            CompleteLine();

            _targetText = string.Empty;
            if (_failedDrawing)
            {
                _targetText += "^1"; // Red text
            }

            _targetText += text;

            // This is a temp fix while we don't have art
            if (PlatformProxy.IsDevice(Device.Web))
            {
                _targetText = _targetText.Replace("finger", "mouse");
            }

            // This strips the trailing cursor left by the interrupted animation before the new
            // typing starts.
            var textStr = _text.text;
            RemoveLineFromEnd(ref textStr);
            _text.text = textStr;

            // The character limit grows by the new text length plus one for the cursor and is
            // never reduced here. For example, a limit of 100 and a 20 character prompt give 121.
            _text.maxChars = _text.maxChars + text.Length + 1;

            StartCoroutine("AnimateText");
        }
    }

    private void CompleteLine()
    {
        // For example, with target "Draw" and index 1, "r" was appended before the wait, so
        // startIndex 2 appends "aw", giving "Draw" with the cursor removed.
        if (_animationIndex != _targetText.Length)
        {
            var startIndex = _animationIndex + 1;
            var endIndex = _targetText.Length;

            var textStr = _text.text;
            RemoveLineFromEnd(ref textStr);
            _text.text = textStr;

            for (var i = startIndex; i < endIndex; i++)
            {
                _text.text += _targetText[i];
            }
        }
    }

    private IEnumerator AnimateText()
    {
        if (_stop)
        {
            yield break;
        }

        // Typing works on this snapshot, so a later change to _targetText does not alter the line
        // in progress.
        var sequence = _targetText;
        _text.text = string.Empty;

        _animationIndex = 0;

        // The one-shot sound plays once per line, and the looping typing sound runs until the loop
        // ends or Stop is called.
        SoundProxy.StopSFX(CMSProxy.Instance.GetConfigVO().tooltipLoopSFX);
        SoundProxy.PlaySFX(CMSProxy.Instance.GetConfigVO().tooltipSFX, 0.2f, 0, false);
        SoundProxy.PlaySFX(CMSProxy.Instance.GetConfigVO().tooltipLoopSFX, 0.1f, 0f, true);
        while (_animationIndex < sequence.Length)
        {
            if (_stop)
            {
                SoundProxy.StopSFX(CMSProxy.Instance.GetConfigVO().tooltipLoopSFX);
                _animationIndex = sequence.Length;
            }

            // Only the first character waits an extra 0.15 seconds, showing a cursor before any
            // text appears.
            if (_animationIndex == 0)
            {
                // Add in the first typing character
                if (_text.text.Length > 0)
                {
                    if (_text.text[_text.text.Length - 1].ToString() != TYPING_CHARACTER)
                    {
                        _text.text += TYPING_CHARACTER;
                    }
                }
                yield return new WaitForSeconds(0.15f);
            }

            // Remove old typing character
            var textStr = _text.text;
            // Each pass swaps the cursor for the next character plus a new cursor. For example,
            // "Dr_" becomes "Dra_".
            RemoveLineFromEnd(ref textStr);
            _text.text = textStr;

            // Add next character
            _text.text += sequence[_animationIndex] + TYPING_CHARACTER;

            yield return new WaitForSeconds(0.02f);
            // The index advances only after the wait, so CompleteLine treats the current character
            // as already typed.
            _animationIndex++;
        }

        SoundProxy.StopSFX(CMSProxy.Instance.GetConfigVO().tooltipLoopSFX);

        // This removes the final cursor once the whole line is typed.
        var str = _text.text;
        RemoveLineFromEnd(ref str);
        _text.text = str;
    }

    /// <summary>
    /// This removes at most one trailing cursor character and reports whether it did. An empty
    /// string or one ending in any other character is left as it was, and false is returned.
    /// </summary>
    private bool RemoveLineFromEnd(ref string str)
    {
        var temp = str;

        if (temp.Length > 0)
        {
            if (temp[temp.Length - 1].ToString() == TYPING_CHARACTER)
            {
                temp = temp.Remove(temp.Length - 1);
                str = temp;
                return true;
            }
        }

        return false;
    }
}
