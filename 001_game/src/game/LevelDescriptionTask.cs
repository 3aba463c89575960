/*
 * One task icon in a level description. SetSprite stores the localized text keyed by the sprite's
 * name. Mouse enter shows the bubble's parent with that text, and mouse exit or disabling hides
 * it, so no bubble stays open when the panel closes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace game
{
    public class LevelDescriptionTask : MonoBehaviour
    {
        [SerializeField]
        Text Bubble;

        string text;

        public void SetActive(bool isActive)
        {
            gameObject.SetActive(isActive);
        }

        public void SetSprite(Sprite sprite)
        {
            GetComponent<Image>().sprite = sprite;
            text = TextReplaceController.GetTextByKey(sprite.name);
        }

        void OnMouseEnter()
        {
            if (Bubble)
            {
                Bubble.transform.parent.gameObject.SetActive(true);
            }

            if (Bubble) Bubble.text = text;
        }

        private void OnMouseExit()
        {
            if (Bubble) Bubble.transform.parent.gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            OnMouseExit();
        }
    }
}
