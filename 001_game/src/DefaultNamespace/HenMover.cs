/*
 * Walks an object in an endless loop through points given as offsets from its starting local
 * position. It waits ten seconds each time it comes back to the first point, and it sets the
 * Animator's Direction and Speed parameters to match the movement.
 */
using System.Collections;
using System.Linq;
using Spine.Unity;
using UnityEngine;

namespace DefaultNamespace
{
    public class HenMover : MonoBehaviour
    {
        [SerializeField] private float Speed = 1f;

        [SerializeField] private Vector3[] PointsOffset;

        private Animator animator;
        private string directionkey = "Direction";

        private void Start()
        {
            animator = GetComponentInChildren<Animator>();
            animator.SetFloat("Speed", Speed);

            PointsOffset = PointsOffset.Select(p => p + transform.localPosition).ToArray();
            StartCoroutine(LifeCycle());
        }

        private IEnumerator LifeCycle()
        {
            var index = 0;

            while (true)
            {
                index++;
                // The index is wrapped after it is incremented, so the first move goes to point 1,
                // and PointsOffset needs at least one entry.
                index %= PointsOffset.Length;
                yield return Move(transform, PointsOffset[index], Speed);

                if (index == 0)
                {
                    yield return Stop(10f);
                }
            }
        }

        public WaitForSeconds Stop(float time)
        {
            animator.SetInteger(directionkey, 0);
            return new WaitForSeconds(time);
        }

        public IEnumerator Move(Transform transform, Vector3 endPosition, float speed)
        {
            var startPosition = transform.localPosition;

            // Direction gets -1, 0 or 1 from the sign of the change in x.
            animator.SetInteger(directionkey, System.Math.Sign(endPosition.x - startPosition.x));

            // The duration uses only the x and y distance, so a distance of 3 at speed 1 takes 3
            // seconds.
            var forTime = ((Vector2) (startPosition - endPosition)).magnitude / speed;

            for (var t = 0f; t < 1; t += Time.deltaTime / forTime)
            {
                transform.localPosition = Vector3.Lerp(startPosition, endPosition, t);
                yield return null;
            }

            transform.localPosition = endPosition;
        }
    }
}
