/*
 * Runs one card of a merge game, where two selected cards with the same sprite combine. A click in
 * state No goes to the desk. TryMerge is called on the second card with the first. On a mismatch
 * it deselects the first and returns this card as the new selection. On a match it flies a copy of
 * the first card's image onto this one, upgrades this card to the next sprite in its chain and
 * refills the first card. Creating fades a sprite in and ends in state No.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using game;

namespace MiniGame2
{
    public class Card : MonoBehaviour
    {
        [SerializeField]
        AudioClip ClickClip;
        [SerializeField]
        ParticleSystem Select;
        [SerializeField]
        ParticleSystem Merge;

        AudioSource ClickSource;

        Image AwersImage;
        Image FoodImage;
        Image ReversImage;

        Desk desk;

        Color Transparent = new Color(1, 1, 1, 0);

        internal CardState State = CardState.Select;

        private void Awake()
        {
            var images = GetComponentsInChildren<Image>();
            AwersImage = images[0];
            FoodImage = images[1];
            ReversImage = images[2];

            ClickSource = gameObject.AddComponent<AudioSource>();
            Select.gameObject.SetActive(false);
            Merge.Stop();
        }

        public void Instantiate(Desk _desk, Sprite type)
        {
            FoodImage.SetNativeSize();
            desk = _desk;
            StartCoroutine(Creating(type));
        }

        private IEnumerator Creating(Sprite type = null)
        {
            // With no sprite given, the desk picks a random one; alpha rises from 0 to 1 over
            // about a second.
            FoodImage.sprite = type ?? desk.GetNewCardType();
            FoodImage.SetNativeSize();
            for (float t = 0; t < 1f; t += Time.deltaTime)
            {
                FoodImage.color = Color.Lerp(Transparent, Color.white, t);
                yield return null;
            }
            FoodImage.color = Color.white;
            Select.gameObject.SetActive(false);
            State = CardState.No;
        }

        private IEnumerator Tranfforming(Card first)
        {
            Select.gameObject.SetActive(false);
            yield return first.AnimateFlying(transform.position);
            Merge.Stop();
            Merge.Play();
            // The upgrade is set after the copy lands. The desk then offers the card to a critic
            // wanting that sprite.
            FoodImage.sprite = desk.GetNextType(FoodImage.sprite);
            State = CardState.No;
            desk.OnNewRes(this);
        }

        public void ResGet(Vector3 to, System.Action OnEnd)
        {
            StartCoroutine(DoAfter(AnimateFlying(to), OnEnd));
            // The card refills with a random sprite while a copy of its image flies to the critic;
            // onEnd runs when the flight completes.
            StartCoroutine(Creating());
        }

        IEnumerator DoAfter(IEnumerator process, System.Action onEnd)
        {
            yield return process;
            onEnd();
        }

        private IEnumerator AnimateFlying(Vector3 to)
        {
            var animatedImage = Instantiate<Image>(FoodImage, transform.parent).transform;
            animatedImage.SetAsLastSibling();
            float distance = ((Vector2)(transform.position - to)).magnitude;
            // Speed is constant per distance: a 100-unit flight takes 100 / 20 = 5 seconds.
            for (float t = 0; t < 1f; t += Time.deltaTime * 20 / distance)
            {
                animatedImage.position = Vector3.Lerp(transform.position, to, t);
                yield return null;
            }
            Destroy(animatedImage.gameObject);
        }

        private void CheckSide(bool isAwers)
        {
            AwersImage.enabled = isAwers;
            FoodImage.enabled = isAwers;
            ReversImage.enabled = !isAwers;
        }

        private void OnMouseUp()
        {
            if (State != CardState.No)
                return;
            desk.CardClick(this);
        }

        public bool Equals(Card _card)
        {
            // This uses the Sprite-returning GetType below, which hides object.GetType.
            return GetType() == _card.GetType();
        }

        public Sprite GetType()
        {
            return FoodImage.sprite;
        }

        internal Card TryMerge(Card first)
        {
            if (!Equals(first))
            {
                first.DeselectCard();
                // On a mismatch this card stays selected and becomes the desk's new first card.
                return this;
            }
            StartCoroutine(Tranfforming(first));
            first.Create();
            return null;
        }

        private void Create()
        {
            Select.gameObject.SetActive(false);
            StartCoroutine(Creating());
        }

        private void DeselectCard()
        {
            Select.gameObject.SetActive(false);
            State = CardState.No;
        }

        public void SelectCard()
        {
            Select.gameObject.SetActive(true);
            State = CardState.Select;
            CSoundManager.StartSound(this, ClickSource, ClickClip);
        }
    }
}
