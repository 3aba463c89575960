/*
 * Runs a timed merge game in which seated critics order sprites. Play initializes each SitCritic,
 * builds sprite chains from the sprite names, and derives the upgrade map and the final sprites
 * from them. It deals CardCount shuffled cards, then counts the timer down and finishes at zero. A
 * merged card is offered to the critic wanting its sprite through OnNewRes. A critic placing an
 * order pulls a matching idle card through CheckTask. Delivered sprites are paid into the money
 * bar.
 */
using game;
using drateNex;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MiniGame2
{
    public class Desk : MonoBehaviour
    {
        [SerializeField]
        Sprite[] CardType;
        [SerializeField]
        Card CardPrefab;
        [SerializeField]
        int CardCount = 24;
        [SerializeField]
        Text TimeText;
        [SerializeField]
        float time = 200;

        Dictionary<Sprite, Sprite> NextTypes = new Dictionary<Sprite, Sprite>();
        List<Sprite> FinalTypes = new List<Sprite>();
        List<List<Sprite>> CardSets;
        Sprite[] generatedSprites;

        Card FirstCard;
        float LastTime;

        Card[] _cards;
        SitCritic[] _critics;
        MoneyBar _moneyBar;

        private void Awake()
        {
            GameObject.Find("LevelPanel").GetComponentInChildren<Text>().text = TextReplaceController.GetLevelName(GameController.CurrentLevelNumber);
        }

        public void PlayGame()
        {
            StartCoroutine(Play());
        }

        IEnumerator Play()
        {
            _moneyBar = FindObjectOfType<MoneyBar>();
            _critics = FindObjectsOfType<SitCritic>();
            foreach (var item in _critics)
                item.Init(this);

            // Sprites are grouped by the second character of the second underscore-separated part
            // of their name and ordered by its third; for a_x13 the group is 1 and the position is
            // 3. Each list is one upgrade chain, lowest first.
            CardSets = CardType.GroupBy((c) => c.name.Split('_')[1][1]).Select((g) => g.OrderBy((c) => c.name.Split('_')[1][2]).ToList()).ToList();

            // Each chain gives four of its first sprite and one of its second, so every chain
            // needs at least two sprites.
            generatedSprites = CardSets.SelectMany<List<Sprite>, Sprite>((s) => new Sprite[] { s[0], s[0], s[0], s[0], s[1] }).ToArray();

            foreach (var item in CardSets)
            {
                for (int i = 0; i < item.Count - 1; i++)
                {
                    NextTypes.Add(item[i], item[i + 1]);
                }
                // A chain's last sprite has no upgrade, and CardClick refuses to select it.
                FinalTypes.Add(item[item.Count-1]);
            }

            StartUpgrade();
            GhController.LevelEventsIntreface.OnLevelStartEvent();

            _cards = Enumerable.Range(1, CardCount).Select(_ => Instantiate(this.CardPrefab, transform)).OrderBy((c) => UnityEngine.Random.Range(0,1f)).ToArray();
            for (int i = 0; i < CardCount; i++)
            {
                _cards[i].Instantiate(this, GetCardTypes(i));
            }
            yield return null;

            GetComponent<GridLayoutGroup>().enabled = false;

            while(time>0)
            {
                time -= Time.deltaTime;
                time = Mathf.Max(0, time);
                int timeInt = Mathf.FloorToInt(time);
                // With 125.4 s left, the value floors to 125 and shows 2:05.
                TimeText.text = string.Format("{0}:{1:00}", timeInt / 60, timeInt % 60);
                yield return null;
            }

            FinishGame();
        }

        private Sprite GetCardTypes(int i)
        {
            return generatedSprites[i % generatedSprites.Length];
        }

        public void CardClick(Card nextCard)
        {
            if (FirstCard == nextCard)
                return;
            if (FinalTypes.Contains(nextCard.GetType()))
                return;
            if (LastTime > Time.time)
                return;

            if (FirstCard == null)
            {
                FirstCard = nextCard;
                FirstCard.SelectCard();
                return;
            }

            nextCard.SelectCard();
            LastTime = Time.time + 0;
            // TryMerge returns null after a merge and the clicked card after a miss.
            FirstCard = nextCard.TryMerge(FirstCard);
        }

        internal Sprite GetNextTask(OrderType oder)
        {
            // A final sprite already on the board is requested first. Otherwise, order types below
            // 8 take a random chain's third sprite. Other types take its fourth if the chain has
            // at most five sprites, or a random sprite from the fourth to the second-last.
            var sprite = _cards.Select((c) => c.GetType()).Where((t) => FinalTypes.Contains(t)).OrderBy((_) => UnityEngine.Random.value).FirstOrDefault();
            if (sprite != null)
                return sprite;
            var set = CardSets[Random.Range(0, CardSets.Count)];
            sprite = (int)oder < 8 ? set[2] : (set.Count <= 5 ? set[3] : set[Random.Range(3, set.Count-1)]);
            return sprite;
        }

        public void StartUpgrade()
        {
            foreach (var item in this.gameObject.scene.GetRootGameObjects().SelectMany((r) => r.GetComponentsInChildren<IUpgradable>()))
            {
                item.Upgrade();
            }
        }

        public void Pay(Sprite res)
        {
            // A third name character of 4 pays (4 - 2) * 5 = 10.
            int reward = (res.name.Split('_')[1][2] - '2')*5;
            _moneyBar.AddMoney(reward);
        }

        public Sprite GetNextType(Sprite type)
        {
            return NextTypes[type];
        }

        internal void OnNewRes(Card card)
        {
            var res = card.GetType();
            var critic = _critics.FirstOrDefault((c) => c.GetRes() == res);

            TryTakeRes(card, critic);
        }

        private static void TryTakeRes(Card card, SitCritic critic)
        {
            if (critic == null)
                return;
            if (card == null)
                return;
            critic.Deactivate();
            card.ResGet(critic.transform.position, critic.AddRes);
        }

        public void CheckTask(SitCritic critic)
        {
            var res = critic.GetRes();
            // A selected card, or one in a merge, stays with the player.
            TryTakeRes(_cards.FirstOrDefault((c) => c.GetType() == res && c.State == CardState.No), critic);
        }

        public Sprite GetNewCardType()
        {
            return generatedSprites[UnityEngine.Random.Range(0, generatedSprites.Count())];
        }

        public void FinishGame()
        {
            var moneyBar = FindObjectOfType<MoneyBar>();
            int[] result = moneyBar.GetStarsProgres();

            int starsCount = result.Sum() / 100;
            result[3] = -1;

            transform.parent.parent.GetComponentInChildren<MiniGameResult>(true).Show(result);
            // Zero time scale freezes the timer, WaitForSeconds waits and every deltaTime-driven
            // loop.
            Time.timeScale = 0;
        }
    }
}
