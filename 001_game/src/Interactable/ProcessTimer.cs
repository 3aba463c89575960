/*
 * Runs a timer through warming-up, steady and cool-down phases, mapping progress onto one value
 * from 0 to 3 that drives the sprite animation and the rotation bar. StartTimer launches the phase
 * coroutine, and UseCounter refuses new uses while State is not IDLE. At the end of the steady
 * phase the use counter is decreased and an optional overflow object gets a use before cool-down;
 * finishing cool-down stops the timer. A negative steady or cool-down time ends the coroutine
 * early, and State stays where it is until StopTimer is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Interactable
{
    /// <summary>
    /// Phases advance by incrementing State, so declaration order is run order; STEADY and
    /// COOL_DOWN are aliases with the same values.
    /// </summary>
    public enum ProcessTimerState
    {
        IDLE,
        WARMINGUP,
        STEADI,
        COOLDOWN,
        STEADY = STEADI,
        COOL_DOWN = COOLDOWN
    }

    public class ProcessTimer : MonoBehaviour, IObjectComponent
    {
        [SerializeField] AnimationClip AnimationClip;
        [SerializeField] private float WarmingUpTime = 5;
        [SerializeField] private float SteadiTime = 5;
        [SerializeField] private float CoolDownTime = 5;
        [SerializeField] private UseCounter OverflowObject;
        [SerializeField] private AudioClip EndCookingAudioClip;
        [SerializeField] private AudioClip StartCookingAudioClip;
        [SerializeField] private AudioClip FireCookingAudioClip;
        private AudioSource EndCookingAudioSource;
        private AudioSource StartCookingAudioSource;
        private AudioSource FireCookingAudioSource;
        public ProcessTimerState State { get; set; }
        private Coroutine _timerWork;
        private bool IsPause = false;
        private float timerTime;
       
        private game.SimpleAnimator ImageAnimator;
        /// <summary>
        /// Length of one phase on the 0-3 progress scale: warming up covers 0-1, steady 1-2 and
        /// cool-down 2-3.
        /// </summary>
        private static float StatesPart = 1;
        private UseCounter _useCounter;
        private RotationTimeBar _rotationTimeBar;

        public void OnStartObject()
        {
            _useCounter = GetComponent<UseCounter>();
            _rotationTimeBar = GetComponentInChildren<RotationTimeBar>();
            ImageAnimator = transform.Find("main_image").gameObject.AddComponent<game.SimpleAnimator>();
            ImageAnimator.Instance(AnimationClip);
            if (OverflowObject)
                _rotationTimeBar?.SetSecondStageLineColor(Color.yellow);
            // Sets the animation to its end (3), which also hides the rotation bar.
            StopTimer();

            EndCookingAudioSource = this.gameObject.AddComponent<AudioSource>();
            StartCookingAudioSource = this.gameObject.AddComponent<AudioSource>();
            FireCookingAudioSource = this.gameObject.AddComponent<AudioSource>();

            if (EndCookingAudioClip == null)
            {
                // Only the end clip has a fallback from the sound manager config.
                EndCookingAudioClip = game.CSoundManager.GetSoundManagerConfig().EndCookingFood;
            }

        }

        public void StartTimer()
        {
            // An early-ended coroutine also leaves _timerWork set, so repeat calls are ignored
            // until StopTimer.
            if (_timerWork != null) return;
            _timerWork = StartCoroutine(TimerWork());
        }

        public void PausePlayTimer()
        {
            // Pausing freezes progress inside the current phase; TimerWork clears it on each
            // start.
            IsPause = !IsPause;
        }

        public void StopTimer()
        {
            State = ProcessTimerState.IDLE;
            SetAnimation(StatesPart*3);
            // At start this is reached with _timerWork still null.
            if (_timerWork == null) return;
            StopCoroutine(_timerWork);
            _timerWork = null;
        }

        public void SetTimeToStates(float warm, float steady, float coolDown)
        {
            WarmingUpTime = warm;
            SteadiTime = steady;
            CoolDownTime = coolDown;
        }

        public void RestartTimer()
        {
            StopTimer();
            StartTimer();
        }

        private IEnumerator TimerWork()
        {
            IsPause = false;
            timerTime = 0;
            Debug.Log(name + " WarmingUpTime");
            game.CSoundManager.StartSound(this, StartCookingAudioSource, StartCookingAudioClip);
            SetAnimation(0);
            yield return NextStateCountDown(WarmingUpTime, 0);
            game.CSoundManager.StartSound(this, EndCookingAudioSource, EndCookingAudioClip);

            // A negative steady time stops here with State STEADI; the bar is set to 3, which
            // hides it.
            if (SteadiTime < 0)
            {
                State++;
                timerTime += 0.5f;
                _rotationTimeBar?.SetRotation(StatesPart * 3);
                yield break;
            }

            Debug.Log(name + " SteadiTime");
            yield return NextStateCountDown(SteadiTime, StatesPart);
            // A negative cool-down time stops after the steady phase without consuming a use.
            if (CoolDownTime < 0)
            {
                _rotationTimeBar?.SetRotation(StatesPart * 3);
                yield break;
            }

            // Running out the steady phase consumes the use and, if one is set, credits the
            // overflow object.
            _useCounter?.Decreas();
            if (OverflowObject)
                OverflowObject.AddUseCount(1);

            game.CSoundManager.StartSound(this, FireCookingAudioSource, FireCookingAudioClip);

            Debug.Log(name + " CoolDownTime");
            yield return NextStateCountDown(CoolDownTime, StatesPart * 2);
            Debug.Log(name + " StopTime");
            StopTimer();
        }

        /// <summary>
        /// Increments State, then advances timerTime by frame time until it reaches stateTime,
        /// reporting statteParts plus the fraction done. The overshoot is kept: with stateTime 5
        /// and a last frame reaching 5.02, the next phase starts at 0.02.
        /// </summary>
        private IEnumerator NextStateCountDown(float stateTime, float statteParts)
        {
            State++;
            while (timerTime < stateTime)
            {
                if (!IsPause)
                {
                    SetAnimation(statteParts + StatesPart * (timerTime / stateTime));
                    timerTime += Time.deltaTime;
                }

                yield return null;
            }

            SetAnimation(statteParts + StatesPart);
            timerTime -= stateTime;
        }

        private void SetAnimation(float t)
        {
            if (AnimationClip)
            {
                // Stretches the 0-3 scale over the clip: a 6-second clip gives scale 2, so
                // progress 1.5 plays at 3 seconds; clips of 3 seconds or less use scale 1.
                var TimeScale = Mathf.Max(AnimationClip.length / 3, 1);
                ImageAnimator.SetAnimationProgress(t * TimeScale);
            }

            _rotationTimeBar?.SetRotation(t);
        }
    }
}
