/*
 * Output variant that awards a bonus text and award progress instead of producing a resource,
 * consumes one use, and after Count seconds adds one use to the first dependent counter.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Interactable
{
    public class HeartOutput : Output
    {
        [SerializeField] protected string HeartText;
        protected InteractableObject _interactableObject;

        public override void OnStartObject()
        {
            base.OnStartObject();
            _interactableObject = GetComponent<InteractableObject>();
        }

        /// <summary>
        /// Returns true whatever the dependent does later.
        /// </summary>
        public override bool Activate()
        {
            game.LevelController.Instance.AddBonus(HeartText, transform.position);
            game.AwardController.Instance.AddProgress(_interactableObject.Name, 1);
            _useCounter?.Decreas();

            if (DependedObjects.Length != 0 && DependedObjects[0] != null)
                StartCoroutine(ActivateNextObject(DependedObjects[0], Count));

            return true;
        }

        protected IEnumerator ActivateNextObject(UseCounter nextObject, int count)
        {
            // The count argument is a delay in seconds, not a number of uses; the result of
            // AddUseCount is ignored.
            yield return new WaitForSeconds(count);
            nextObject.AddUseCount(1);
        }

        /// <summary>
        /// Unlike Output.Check, skips the level resource check, since Activate adds nothing to the
        /// level.
        /// </summary>
        public override bool Check()
        {
            if (DependedObjects.Length != 0 && DependedObjects[0] != null)
                return DependedObjects.Any(o => o.AddUseCount(-Count));

            if (_useCounter && _useCounter.UseCount <= 0)
                return false;
            return true;
        }
    }
}
