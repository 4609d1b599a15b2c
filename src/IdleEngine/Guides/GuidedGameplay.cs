/*
 * Generic base for a step-by-step guide kept as a Unity singleton. It holds an ordered list of
 * GuideStep objects and a current index saved in PlayerPrefs under the type name plus "Step". The
 * index is loaded in Awake, before any steps are added; -1 means not started, and any index at or
 * past the step count means finished. Moving to a step tears down the previous step, constructs
 * the new one, then saves and logs. A failed construct or validation is retried every 0.1 seconds
 * by a coroutine until it succeeds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Guided gameplay.
/// NOTE: USE THIS WITH SINGLETONS DUE TO THE USE OF GENERICS
/// </summary>
namespace IdleEngine.Guides {
    /// <summary>
    /// Subclasses must override CanGuideStart, which returns false here; otherwise GuideStart never
    /// shows a step.
    /// </summary>
    public class GuidedGameplay<T> : Singleton<T> where T : Component {

        protected List<GuideStep> _steps;

        /// <summary>
        /// Outcome of the most recent successful Teardown or Construct. GuideStart goes on only
        /// while it is Unstarted, and ValidateCurrentStep holds off while it is Teardown.
        /// </summary>
        protected PerformStepMode _lastPerform;

        /// <summary>
        /// Step waiting to be torn down by the next ShowCurrentStep, or -1 when there is none.
        /// </summary>
        protected int _lastStepIndex = -1;
        protected int _currentStepIndex = -1;

        protected override void Awake () {
            base.Awake();

            _steps = new List<GuideStep>();

            // The index is read before any step exists, so the finished checks only mean something
            // once subclasses have added their steps.
            LoadCurrentStep();
        }

        public virtual bool CanGuideStart () {
            return false;
        }

        public virtual bool GuideStart () {

            if ( ! CanGuideStart() ) {
                return false;
            }

            if ( HasGuideFinished() ) {
                return false;
            }

            // -1 (nothing saved yet, or after Reset) starts at the first step.
            if ( _currentStepIndex == -1 ) {
                _currentStepIndex = 0;
            }

            // Once a step has been torn down or constructed this session, GuideStart will not show
            // again; Reset restores Unstarted.
            if ( _lastPerform != PerformStepMode.Unstarted ) {
                return false;
            }

            ShowCurrentStep();
            return true;
        }

        public virtual void GuideFinish () {

            if ( HasGuideFinished() ) {
                return;
            }

            if ( _currentStepIndex > -1 && _currentStepIndex < _steps.Count ) {
                var currentStep = _steps[_currentStepIndex];
                currentStep.Teardown();
            }

            // Setting the index to the step count is what marks the guide finished, both now and
            // after a reload.
            _currentStepIndex = _steps.Count;
            SaveCurrentStep();

            CheckIfFinished();
        }

        public virtual bool HasGuideStarted () {
            return _currentStepIndex > -1;
        }

        public virtual bool HasGuideFinished () {
            return (_currentStepIndex >= _steps.Count);
        }

        public virtual void LogCurrentStep () {
            // The event name joins the type name and the index; for example, a subclass named
            // Tutorial at step 3 tags "TutorialStep3".
            AnalyticsManager.instance.TagEvent( this.GetType().Name + "Step" + _currentStepIndex, new Dictionary<string, object>(), 0);
        }

        public virtual void LoadCurrentStep () {
            _currentStepIndex = PlayerPrefs.GetInt( this.GetType().Name + "Step", -1 );
        }

        public virtual void SaveCurrentStep () {
            PlayerPrefs.SetInt( this.GetType().Name + "Step", _currentStepIndex );
            PlayerPrefs.Save();
        }

        public virtual bool CheckIfFinished () {

            if (_currentStepIndex >= _steps.Count) {

                Debug.Log ( this.GetType().Name + " Guide Finished: " + _steps.Count + " Total Steps" );
                LogCurrentStep();

                return true;
            }

            return false;
        }

        public virtual void Reset () {
            if ( _currentStepIndex > -1 && _currentStepIndex < _steps.Count ) {
                var currentStep = _steps[_currentStepIndex];
                currentStep.Teardown();
            }

            // Clears steps and in-memory state but not the saved PlayerPrefs index, which stays
            // until the next SaveCurrentStep. Steps must be added again afterwards.
            _steps.Clear();
            _lastStepIndex = -1;
            _currentStepIndex = -1;
            _lastPerform = PerformStepMode.Unstarted;
        }

        public void AddStep (GuideStep step) {
            _steps.Add( step );
            Debug.Log ( this.GetType().Name + " Step Added: " + (_steps.Count-1) + " - " + step.GetType().Name );
        }

        public void AddSteps (List<GuideStep> steps) {
            for ( int i = 0; i < steps.Count; i++ ) {
                AddStep( steps[i] );
            }
        }


        public void ShowStep (int stepIndex) {
            // The old index is kept so ShowCurrentStep can tear that step down before it
            // constructs the new one. The new index is saved even while construction is still
            // being retried.
            _lastStepIndex = _currentStepIndex;
            _currentStepIndex = stepIndex;

            ShowCurrentStep();
            SaveCurrentStep();

            CheckIfFinished();
        }

        public void ShowCurrentStep () {
            if ( _lastStepIndex > -1 ) {
                var lastStep = _steps[_lastStepIndex];
                if ( lastStep.Teardown() ) {
                    _lastPerform = PerformStepMode.Teardown;
                }
                // Cleared right after teardown, so construct retries do not tear the old step down
                // a second time.
                _lastStepIndex = -1;
            }

            // Past the last step there is nothing to construct; ShowStep's CheckIfFinished then
            // logs completion.
            if ( _currentStepIndex >= _steps.Count ) {
                return;
            }

            var currentStep = _steps[_currentStepIndex];
            if ( currentStep.Construct() ) {
                _lastPerform = PerformStepMode.Construct;

                LogCurrentStep();
                Debug.Log ( this.GetType().Name + " Step Started: " + _currentStepIndex + " - " + currentStep.GetType().Name );
            }
            else {
                // Retries every 0.1 seconds, with no limit, until Construct returns true.
                StartCoroutine(RetryShowCurrentStep());
                Debug.Log ( this.GetType().Name + " Step Start Failed: " + _currentStepIndex + " - " + currentStep.GetType().Name );
            }
        }

        IEnumerator RetryShowCurrentStep () {
            yield return new WaitForSeconds(0.1f);
            ShowCurrentStep();
        }

        public void ShowPreviousStep (int offset = -1) {
            ShowStep( _currentStepIndex + offset );
        }

        public void ShowNextStep (int offset = 1) {
            ShowStep( _currentStepIndex + offset );
        }

        public void ValidateCurrentStep () {

            if ( _currentStepIndex == -1 || _currentStepIndex >= _steps.Count ) {
                return;
            }

            var currentStep = _steps[_currentStepIndex];
            // After a teardown with no successful construct since, Validate is not called; polling
            // continues until a construct succeeds.
            if ( _lastPerform == PerformStepMode.Teardown ) {
                StartCoroutine(RetryValidateCurrentStep());
            }
            else if ( ! currentStep.Validate() ) {
                // A false Validate schedules another attempt 0.1 seconds later, so polling
                // continues until it returns true or the guide ends.
                StartCoroutine(RetryValidateCurrentStep());
            }
        }

        IEnumerator RetryValidateCurrentStep () {
            yield return new WaitForSeconds(0.1f);
            ValidateCurrentStep();
        }

        public GuideStep CurrentStep () {
            // Valid only while a step is active: the index must be between 0 and the step count
            // minus one.
            return _steps[_currentStepIndex];
        }

        public int CurrentStepIndex () {
            return _currentStepIndex;
        }
    }
}
