/*
 * Runs one work cycle on an interactable. TryStartWork checks the UseCounter and ProcessTimer and
 * pauses the timer, then either runs WorkInProgress directly when workerType is NONE or asks
 * Worker for one. AssignWorker sends the worker to PlacePos, and ArrivedWorker starts the work and
 * releases the worker when it ends. OnStartObject must run first, since it finds the components,
 * effects and waypoint the other methods use.
 */
using UnityEngine;
using UnityEngine.Events;
using game;

namespace Interactable
{
    public class WorkerController : MonoBehaviour, IObjectComponent, IWorkerInteraction
    {
        /// <summary>
        /// Raised when the pre-work phase begins, which happens only when PreWorkTime is above
        /// zero.
        /// </summary>
        [System.NonSerialized] public UnityEvent OnWorkStart = new UnityEvent();

        [SerializeField] WorkerType workerType = WorkerType.HERO;
        [SerializeField] float PreWorkTime;
        [SerializeField] float WorkTime = 1;
        [SerializeField] Sprite NeedResourse;

        [SerializeField] AnimationClip WorkClip; 
        [SerializeField] AudioClip WorkAudioClip;
        AudioSource AudioSource;

        [SerializeField] Checkmark Checkmark;

        public Point PlacePos;

        ProcessTimer _processTimer;
        UseCounter _useCounter;
        Output _output;

        SpriteRenderer _mainImage;
        SimpleAnimator ImageAnimator;

        ParticleSystem ClickFx;

        public void OnStartObject()
        {
            PlacePos = CWaypoints.Instance.GetNearPoint(transform.position);
            _processTimer = GetComponent<ProcessTimer>();
            _useCounter = GetComponent<UseCounter>();
            _output = GetComponent<Output>();

            // Requires a child named main_image with a SpriteRenderer under it; otherwise this
            // line throws.
            _mainImage = transform.Find("main_image").GetComponentInChildren<SpriteRenderer>();
            ClickFx = transform.Find("ClickFx")?.GetComponent<ParticleSystem>();
            if (ClickFx == null)
                ClickFx = Instantiate(LevelController.Instance.DefaultFx, transform, false);

            if (WorkClip != null)
            {
                ImageAnimator = transform.Find("main_image").gameObject.AddComponent<SimpleAnimator>();
                ImageAnimator.Instance(WorkClip);
                // Sampling at the clip's full length shows its last frame until the work plays the
                // clip.
                ImageAnimator.SetAnimationProgress(WorkClip.length);
            }

            AudioSource = gameObject.AddComponent<AudioSource>(); 
            if (WorkAudioClip == null)
                WorkAudioClip = CSoundManager.GetSoundManagerConfig().StartWorkingObject;

            if (Checkmark == null)
            {
                Checkmark = Instantiate(Resources.Load<Checkmark>("Prefab/Checkmark"), transform);
            }
            Checkmark.Init();
        }

        public void OnMouseDown()
        {
            if (TryStartWork())
            {
                ClickFx.Play();
                ClickFx.GetComponent<ClipPlayer>().Play();
            }
        }

        public bool TryStartWork()
        {
            // A counter that is not ready, or a timer that is not STEADY, refuses the start, so a
            // click during work returns false.
            if (_useCounter && !_useCounter.IsReady())
                return false;
            if (_processTimer && _processTimer.State != ProcessTimerState.STEADY)
                return false;

            _processTimer?.PausePlayTimer();
            
            if (workerType == WorkerType.NONE)
                StartCoroutine(WorkInProgress());
            else
                CallWorker();
            return true;
        }

        void CallWorker()
        {
            // This Checkmark.Add is matched by Checkmark.Remove when the worker arrives.
            Checkmark.Add();
            Worker.AddTarget(this, workerType, false);
        }

        public void AssignWorker(Worker w)
        {
            w.MoveWorkNearTo(PlacePos);
        }

        public void ArrivedWorker(Worker w)
        {
            // Vector3.back shifts the facing target one unit along negative z.
            w.NextDirection(transform.position + Vector3.back);
            w.SetWorkAnimation("Work");
            StartCoroutine(WorkerControling(w));
            Checkmark.Remove();
        }

        System.Collections.IEnumerator WorkerControling(Worker w)
        {
            yield return WorkInProgress();
            w?.StopWorking(this);
        }

        protected virtual System.Collections.IEnumerator WorkInProgress()
        {
            if (_useCounter && !_useCounter.IsReady())
                yield break;
            // ResourceCheck returns true when a needed resource is used up, which aborts before
            // any sound or spending.
            if (ResourceCheck())
                yield break;

            CSoundManager.StartSound(this, AudioSource, WorkAudioClip, 0f);
            if (PreWorkTime > 0)
            {
                // The output is checked before the resource is spent, so a failed check costs
                // nothing.
                if (ImageAnimator != null && !_output.Check())
                    yield break;
                ResourseSpend();
                if (ImageAnimator != null)
                {
                    // Playing at the clip length divided by PreWorkTime makes one pass last
                    // PreWorkTime seconds; for example, a 2 s clip over 4 s plays at 0.5.
                    ImageAnimator.PlayOnce(WorkClip.length / PreWorkTime);
                }
                OnWorkStart.Invoke();
                yield return new WaitForSeconds(PreWorkTime);
            }

            if (!_output.Activate())
                yield break;
            // Without a pre-work phase, the resource is spent only after Activate succeeds.
            if (PreWorkTime <= 0)
                ResourseSpend();
            _processTimer?.StopTimer();

            float t = 0f;
            while (t < 1f)
            {
                yield return null;
                // The loop lasts about WorkTime seconds. A WorkTime of zero gives an infinite
                // step, so the loop ends after one frame.
                t += Time.deltaTime / WorkTime;
            }
        }

        protected virtual bool ResourceCheck()
        {
            // With no NeedResourse assigned this returns false, and nothing blocks the work.
            return NeedResourse && LevelController.Instance.GetResourceCount(NeedResourse) <= 0;
        }
        protected virtual void ResourseSpend()
        {
            LevelController.Instance.AddResource(NeedResourse, -1);
        }

        public void SetWorkTime(float preWorkTime, float workTime)
        {
            PreWorkTime = preWorkTime;
            WorkTime = workTime;
        }
    }
}
