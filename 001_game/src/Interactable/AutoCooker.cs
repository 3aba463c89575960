/*
 * Cycles through a list of states, each of which needs all of its activators used before its work
 * animation runs. Start skips a frame, hides every activator, waits until the game is unpaused,
 * and then starts the first state. Positive calls to AddUseCount count activator uses. When the
 * count equals the state's activator count, the activators are hidden and the animation starts.
 * The next positive call during the animation advances to the following state, wrapping back to
 * the first.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

namespace Interactable
{
    public class AutoCooker : UseCounter
    {
        [SerializeField]
        public State[] states;
        int stateIndex;

        private bool isAnimationInProgress;

        State currentState { get { return states[stateIndex]; } }

        IEnumerator Start()
        {
            yield return null;
            ShutoffAllActivators();

            MaxUseCount = 10000;

            while (Time.timeScale <= 0)
            {
                yield return null;
            }
            yield return null;
            StartState();
        }

        private void ShutoffAllActivators()
        {
            foreach (var activator in states.SelectMany(s => s.Activators))
            {
                activator.gameObject.SetActive(false);
            }
        }

        private void StartState()
        {
            UseCount = 0;
            isAnimationInProgress = false;
            // A state with no activators goes straight to its animation, so the next positive
            // AddUseCount ends it.
            if (currentState.Activators.Length > 0)
            {
                foreach (var activator in currentState.Activators)
                {
                    activator.gameObject.SetActive(true);
                    activator.UseCount = 1;
                }
            }
            else
                StartAnimation();
        }

        private void StartAnimation()
        {
            UseCount = 0;
            isAnimationInProgress = true;
            currentState.WorkAnimator.TryStartWork();
        }

        public override bool AddUseCount(int add)
        {
            if (add < 0)
                return true;

            if (isAnimationInProgress)
            {
                // The modulo wraps the index: with 3 states, index 2 moves back to 0.
                stateIndex = (stateIndex + 1) % states.Length;
                StartState();
                return true;
            }
            else
            {
                UseCount += add;
                if (UseCount == currentState.Activators.Length)
                {
                    foreach (var activator in currentState.Activators)
                        activator.gameObject.SetActive(false);
                    StartAnimation();
                }
                return true;
            }
        }

        public override void Decreas() { }// do nothing
    }

}
