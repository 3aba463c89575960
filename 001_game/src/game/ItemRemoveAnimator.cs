/*
 * Plays a short fly-away effect. Animate places this object, adds a sprite renderer on the UI
 * sorting layer and starts a coroutine that drifts the sprite up and right while changing its
 * colour toward zero alpha, then destroys the object.
 */
using System.Collections;
using UnityEngine;

namespace game
{
    public class ItemRemoveAnimator : MonoBehaviour
    {
        public void Animate(Sprite sprite, Vector2 position)
        {
            transform.position = position;
            SpriteRenderer image = gameObject.AddComponent<SpriteRenderer>();
            image.sortingLayerName = "UI";
            image.sortingOrder = 20;
            image.sprite = sprite;
            StartCoroutine(ItemFly(image));
        }

        private IEnumerator ItemFly(SpriteRenderer image)
        {
            Transform cachedTransform = transform;

            Vector3 startPosition = cachedTransform.position;
            Vector3 endPosition = startPosition + new Vector3(0.5f, 0.5f);
            Color startColor = Color.white * 3;
            Color endColor = new Color(1, -1, -1, 0);

            float allTime = 1;
            float time = allTime;
            float percent;
            // Time runs down from 1 at twice the frame time, so the effect lasts about half a
            // second; position follows time cubed, e.g. at time 0.5 the sprite is 87.5% of the way
            // to the end.
            while (time > 0)
            {
                percent = time;
                percent *= percent * percent;
                cachedTransform.position = Vector3.Lerp(endPosition, startPosition, percent);
                image.color = Color.Lerp(endColor, startColor, time);
                yield return null;
                time -= Time.deltaTime * 2;
            }
            // The whole GameObject is destroyed, so each object plays this effect once.
            Destroy(gameObject);
        }
    }
}
