/*
 * Shows a seated client at a fixed point. Instantiate sets the point and sit direction once and
 * removes the object's own Animator; Play clones the animator of a client's prefab under this
 * object and drives it with triggers, and Stop hides the object and destroys that clone.
 */
using UnityEngine;

namespace game
{
    public class SitClient : MonoBehaviour
    {
        private const string TriggerNextAnimation = "Next";
        private const string FloatSitDirection = "SitDirection";
        private const string ResetAnimation = "ResetAnimation";

        private Animator ClientAnimator;
        private float SitDirection;

        public Point Position { get; private set; }

        public void Instantiate(Point position, float xDirection)
        {
            // Once a position is set, later calls are ignored, so the first point and direction
            // stay.
            if (Position != null)
            {
                return;
            }

            Position = position;

            ClientAnimator = GetComponent<Animator>();
            SitDirection = xDirection;
            transform.localScale = Vector3.one;

            Destroy(ClientAnimator);
        }

        public void Play(Client client, string arrivedAnimation)
        {
            // Each Play creates a new child animator, and Stop destroys only the one held in
            // ClientAnimator.
            ClientAnimator = Instantiate(client.GetPrefab().GetComponentInChildren<Animator>(), transform);
            ClientAnimator.transform.localPosition = Vector3.zero;
            gameObject.SetActive(true);
            ResetAnimator(arrivedAnimation);
            ClientAnimator.SetFloat(FloatSitDirection, SitDirection);
        }

        internal void ResetAnimator(string arrivedAnimation)
        {
            ClientAnimator.SetTrigger(arrivedAnimation);
        }

        internal void Next()
        {
            ClientAnimator.SetTrigger(TriggerNextAnimation);
        }

        internal void Stop()
        {
            gameObject.SetActive(false);
            Destroy(ClientAnimator.gameObject);
        }
    }
}
