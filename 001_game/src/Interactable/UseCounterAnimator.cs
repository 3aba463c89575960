/*
 * Drives an animation clip from the parent's UseCounter, sampling it at a time equal to the
 * current use count, either at once or eased over about 1/Speed seconds. OnStartObject must run
 * before any count change, since it subscribes the handlers and samples the starting pose.
 */
using UnityEngine;

namespace Interactable
{
    public class UseCounterAnimator : MonoBehaviour, IObjectComponent
    {
        [SerializeField] AnimationClip AnimationClip;
        [SerializeField] float Speed;
        [SerializeField] WorkerController Filler;

        float LastProgress = 0f;
        UseCounter _useCounter;
        Coroutine LastAnimation;

        public void OnStartObject()
        {
            _useCounter = transform.parent.GetComponent<UseCounter>();
            // With a Speed of zero or less, each new count is shown at once. The optional Filler
            // hides this object when work starts, and the next count change shows it again.
            if (Speed <= 0f)
            {
                if (Filler)
                {
                    Filler.OnWorkStart.AddListener(Disable);
                }
                
                _useCounter.UseCountChange.Add(() => { SetAninationProgress(_useCounter.UseCount); });
            }
            else
            {
                _useCounter.UseCountChange.Add(() => { StartAnimationProgressTo(_useCounter.UseCount); });
            }

            SetAninationProgress(_useCounter.UseCount);
        }

        void Disable()
        {
            gameObject.SetActive(false);
        }

        void SetAninationProgress(float progress)
        {
            gameObject.SetActive(true);
            LastProgress = progress;
            // The count is used directly as clip time in seconds, so a count of 3 samples the clip
            // at 3 s.
            AnimationClip.SampleAnimation(transform.gameObject, progress);
        }

        void StartAnimationProgressTo(float destination)
        {
            // Restarting from LastProgress carries on from the pose already shown instead of
            // jumping.
            if (LastAnimation != null)
            {
                StopCoroutine(LastAnimation);
            }

            LastAnimation = StartCoroutine(Animation(destination));
        }

        System.Collections.IEnumerator Animation(float destination)
        {
            float startProgress = LastProgress;
            float t = 0;

            while (t < 1f)
            {
                SetAninationProgress(Mathf.Lerp(startProgress, destination, t));
                yield return null; 
                // With Speed 2, t reaches 1 after about half a second, and the last sample lands
                // exactly on destination.
                t += Time.deltaTime * Speed;
            }
            SetAninationProgress(destination);
        }
    }
}
