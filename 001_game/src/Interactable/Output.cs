/*
 * Turns an object's use into a resource: Check tests whether activation can proceed and Activate
 * carries it out. With dependent use counters, the resource flies as a sprite to the first counter
 * that accepts it and is credited there as uses. Without them, one unit goes into the level's
 * stock. In both cases the object's own use counter is decreased. At start, objects without a use
 * counter register their resource, and recursively those of their dependents' outputs, as existing
 * in the level.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Interactable
{
    public class Output : MonoBehaviour, IObjectComponent
    {
        [SerializeField] private Sprite Resourse;
        [SerializeField] protected int Count = 1;
        /// <summary>
        /// Defaults to one null slot, which is why Check and Activate test the first element before
        /// taking the dependent path.
        /// </summary>
        [SerializeField] protected UseCounter[] DependedObjects = new UseCounter[1];
         protected UseCounter _useCounter;
        private GameObject resourseAnimation;

        public virtual void OnStartObject()
        {
            _useCounter = GetComponent<UseCounter>();
            // A hidden child sprite reused by every fly animation; each flight starts it at the
            // object's origin.
            resourseAnimation = new GameObject("res");
            resourseAnimation.AddComponent<SpriteRenderer>().sprite = Resourse;
            resourseAnimation.SetActive(false);
            resourseAnimation.transform.parent = transform;


            if (_useCounter == null)
            {
                AddExistResourse();
            }
        }

        private void AddExistResourse()
        {
            // Inactive objects, and dependents reached only through them, are not registered.
            if (!gameObject.activeInHierarchy) return;

            game.LevelController.Instance.AddExistResourse(Resourse);
            foreach (var o in DependedObjects)
            {
                AddExistResourseFrom(o);
            }
        }

        private void AddExistResourseFrom(MonoBehaviour behaviour)
        {
            if (behaviour == null) return;
            var output = behaviour.GetComponent<Output>();
            if (output == null) return;
            output.AddExistResourse();
        }


        public void SetResourse(Sprite res, int count)
        {
            Resourse = res;
            Count = count;
        }

        /// <summary>
        /// A negative AddUseCount is a probe: UseCounter returns true without changing anything
        /// when idle and not full, and FlagUseCounter checks the target combination.
        /// </summary>
        public virtual bool Check()
        {
            if (DependedObjects.Length != 0 && DependedObjects[0] != null)
                return DependedObjects.Any(o => o.AddUseCount(-Count));

            if (_useCounter && _useCounter.UseCount <= 0)
                return false;
            // The zero-amount AddResource is used only for its result.
            return game.LevelController.Instance.AddResource(Resourse, 0);
        }

        public virtual bool Activate()
        {
            if (DependedObjects.Length != 0 && DependedObjects[0] != null)
            {
                var acceptedObject = DependedObjects.FirstOrDefault(o => o.AddUseCount(-Count));
                if (acceptedObject == null) return false;
                // Copied before Decreas, because the decrease can fire handlers that rewrite
                // Resourse and Count through SetResourse.
                var resourse = Resourse;
                var count = Count;
                _useCounter?.Decreas();
                StartCoroutine(StartFlyAnimation(acceptedObject, resourse, count));
                return true;
            }

            if (_useCounter && _useCounter.UseCount <= 0)
                return false;
            if (!game.LevelController.Instance.AddResource(Resourse, 0))
                return false;
            Debug.Log(name + " AddResource " + Resourse.name);
            // Adds one unit regardless of Count.
            game.LevelController.Instance.AddResource(Resourse, 1);
            _useCounter?.Decreas();
            return true;
        }

        private IEnumerator StartFlyAnimation(UseCounter AcceptedObject, Sprite res, int _count)
        {
            resourseAnimation.transform.localPosition = Vector3.zero;
            var target = AcceptedObject.transform.position + Vector3.back * 0.1f;
            var resourseAnimationPosition = resourseAnimation.transform.position;
            if (res)
                resourseAnimation.GetComponent<SpriteRenderer>().sprite = res;
            // The flight is skipped when there is no sprite or the target lies within about 0.32
            // units (squared distance 0.1).
            if (res)
                if ((resourseAnimationPosition - target).sqrMagnitude > 0.1f)
                {
                    resourseAnimation.SetActive(true);
                    yield return game.MoveCurves.Parabola(resourseAnimation.transform, target, 0.4f);
                    resourseAnimation.SetActive(false);
                }

            // The real credit happens only after the flight, since the earlier negative call was
            // only a probe; this result is ignored.
            AcceptedObject.AddUseCount(_count);
        }
    }
}
