/*
 * Runs one card of a matching game as a coroutine state machine, while the desk decides what each
 * click means. Instantiate sets the face sprite and starts AnimationCycle. After five seconds the
 * card turns face down and waits in Close until the desk opens it. It then turns face up and waits
 * in Open until the desk sets Closing or Drop. A partner passed as SincronizeCard receives this
 * card's next state, so both cards of a pair close or drop together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using game;

namespace MiniGame
{
    public class Card : MonoBehaviour
    {
        [SerializeField]
        AudioClip ClickClip;

        AudioSource ClickSource;
        
        Image AwersImage;
        Image FoodImage;
        Image ReversImage;

        private static Quaternion Open = Quaternion.Euler(0, 180, 0);
        private static Quaternion Close = Quaternion.Euler(0, 0, 0);

        Desk desk;
        CardState State = CardState.Open;

        float RotationTime = 0.5f;
        Card SincronizeCard;

        private void Awake()
        {
            var images = GetComponentsInChildren<Image>();
            // Relies on child order: the face background, the food picture and the back must be
            // the first three Images found.
            AwersImage = images[0];
            FoodImage = images[1];
            ReversImage = images[2];

            ClickSource = gameObject.AddComponent<AudioSource>();
        }

        public void Instantiate(Desk _desk, Sprite type)
        {
            FoodImage.sprite = type;
            FoodImage.SetNativeSize();
            desk = _desk;
            StartCoroutine(AnimationCycle());
            CloseCard();
        }

        private IEnumerator AnimationCycle()
        {
            yield return new WaitForSeconds(5f);
            while(State != CardState.Drop)
            {
                yield return Hide();
                if (State == CardState.Drop)
                    break;
                State = CardState.Close;
                // Clicks are only accepted during this wait; the desk's OpenCard sets Opening,
                // which ends it.
                while(State == CardState.Close)
                {
                    yield return null;
                }
                yield return Show();
                // Only Opening becomes Open. The second card of a pair is already Closing or Drop
                // by this point, so its Open wait is skipped.
                if (State == CardState.Opening)
                    State = CardState.Open;
                while(State == CardState.Open)
                {
                    yield return null;
                }
                // The first card of the pair is parked in its Open wait; copying Closing or Drop
                // into it releases it along with this one.
                if (SincronizeCard)
                {
                    SincronizeCard.State = this.State;
                }
                SincronizeCard = null;
            }
            yield return DropDown();
        }
        private IEnumerator Show()
        {
            yield return Rotate(Close, Open);
        }
        private IEnumerator Hide()
        {
            yield return Rotate(Open, Close);
        }

        private IEnumerator Rotate(Quaternion from, Quaternion to)
        {
            float t = 0;
            // The turn is split at t = 0.5 so CheckSide swaps faces at the edge-on midpoint; a
            // turn from Close shows the face. With RotationTime 0.5, each half takes about a
            // quarter second.
            while (t < 0.5f)
            {
                transform.rotation = Quaternion.Lerp(from, to, t);
                yield return null;
                t += Time.deltaTime / RotationTime;
            }
            CheckSide(from == Close);
            while (t < 1)
            {
                transform.rotation = Quaternion.Lerp(from, to, t);
                yield return null;
                t += Time.deltaTime / RotationTime;
            }
            transform.rotation = to;
        }

        private void CheckSide(bool isAwers)
        {
            AwersImage.enabled = isAwers;
            FoodImage.enabled = isAwers;
            ReversImage.enabled = !isAwers;
        }

        private IEnumerator DropDown()
        {
            transform.SetAsLastSibling();
            var startPosition = transform.position;
            var endPosition = startPosition + Vector3.down * 10f;
            // The card falls 10 world units over about two seconds.
            for (float t = 0; t < 1f; t += Time.deltaTime / 2f)
            {
                transform.position = Vector3.Lerp(startPosition, endPosition, t);
                yield return null;
            }
        }

        private void OnMouseUp()
        {
            if (State != CardState.Close)
                return;
            desk.CardClick(this);
        }
        
        public bool Equals(Card _card)
        {
            return FoodImage.sprite == _card.FoodImage.sprite;
        }

        internal void AnimateResult(bool isDrop, Card sincronizeCard)
        {
            SincronizeCard = sincronizeCard;
            if (isDrop)
                DropCard();
            else
                CloseCard();
        }

        public void OpenCard()
        {
            State = CardState.Opening;
            CSoundManager.StartSound(this, ClickSource, ClickClip);
        }

        public void CloseCard()
        {
            State = CardState.Closing;
        }

        public void DropCard()
        {
            State = CardState.Drop;
        }
    }
}
