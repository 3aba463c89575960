/*
 * Sets up and referees the matching game. Start runs Upgrade on every IUpgradable in the scene,
 * reports the level start, creates CardCount cards and deals them as shuffled pairs. After one
 * frame it disables the grid layout so the layout stops positioning the cards. CardClick opens the
 * first card. On the second card it compares sprites and passes the outcome to the second card,
 * with the first as its partner. It finishes the game when no cards remain.
 */
using game;
using drateNex;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MiniGame
{
    public class Desk : MonoBehaviour
    {
        [SerializeField]
        Sprite[] CardTypes;
        [SerializeField]
        Card CardPrefab;
        int CardCount = 42;
        
        int CardLeft;
        Card FirstCard;
        float LastTime = 0;

        private IEnumerator Start()
        {
            StartUpgrade();
            GhController.LevelEventsIntreface.OnLevelStartEvent();

            CardLeft = CardCount;
            var cards = new Card[CardCount];
            for (int i = 0; i < CardCount; i++)
            {
                cards[i] = Instantiate(this.CardPrefab, transform);
            }
            // Ordering by a random key shuffles the cards. Each two consecutive cards get the same
            // index i, so 42 cards make 21 pairs, and sprites repeat once i passes
            // CardTypes.Length.
            var shuffledCards = cards.OrderBy((c) => UnityEngine.Random.Range(0, 1f)).GetEnumerator();
            for (int i = 0; i < CardCount / 2; i++)
            {
                shuffledCards.MoveNext();
                shuffledCards.Current.Instantiate(this, GetCardTypes(i));
                shuffledCards.MoveNext();
                shuffledCards.Current.Instantiate(this, GetCardTypes(i));
            }
            yield return null;
            GetComponent<GridLayoutGroup>().enabled = false;
        }

        private Sprite GetCardTypes(int i)
        {
            return CardTypes[i%CardTypes.Length];
        }

        public void CardClick(Card nextCard)
        {
            if (FirstCard == nextCard)
                return;
            if (LastTime > Time.time)
                return;

            if (FirstCard==null)
            {
                FirstCard = nextCard;
                FirstCard.OpenCard();
                return;
            }

            nextCard.OpenCard();
            bool isDrop = FirstCard.Equals(nextCard);
            // Further clicks are blocked for 0.4 s after a match or 0.7 s after a miss while the
            // cards animate.
            LastTime = Time.time + (isDrop ? 0.4f : 0.7f);
            nextCard.AnimateResult(isDrop, FirstCard);
            if (isDrop)
                CardLeft -= 2;
            if(CardLeft <= 0)
            {
                FinishGame();
            }
            FirstCard = null;
        }

        public void StartUpgrade()
        {
            foreach (var item in this.gameObject.scene.GetRootGameObjects().SelectMany((r) => r.GetComponentsInChildren<IUpgradable>()))
            {
                item.Upgrade();
            }
        }

        public void FinishGame()
        {
            var timebar = FindObjectOfType<TimeBar>();
            float[] result = timebar.GetStarsProgres();

            timebar.enabled = false;
            
            int score = Mathf.FloorToInt(result.Sum());
            // The score sums every entry before the fourth is replaced with -1 for the result
            // panel.
            result[3] = -1;

            transform.parent.parent.GetComponentInChildren<MiniGameResult>(true).Show(result);
            GhController.LevelEventsIntreface.OnEndLevelEvent(false, score, timebar.GetScore());
        }
    }

}
