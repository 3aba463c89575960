/*
 * Runs one seat group where clients sit, order, eat and pay. Another component hands SetOrder a
 * sequence of State objects, and LiveCycle executes them one by one as coroutines while
 * CurrentState tracks which one is running. Clicks and worker arrivals are passed to CurrentState,
 * so what a click requests and what an arriving worker does depend on the stage in progress.
 * AngryTime is the shared patience value: AwaiteCycle drains it while an order is open, Reset
 * states refill it, the order panel mirrors it as hearts, and most states skip their work once it
 * is negative. Money and award progress come from the order and payoff states, based on how much
 * patience is left.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace game
{
    public class ClientPlace : MonoBehaviour, IWorkerInteraction, IClientPlace
    {
        /// <summary>
        /// Waypoint read from the first child of ClientPositions. Clients are sent out from here
        /// and walk back to it when the place frees.
        /// </summary>
        Point ClientStartPoint;
        /// <summary>
        /// Items still to deliver for the open order. It is the same list that AwaiteCycle polls,
        /// so removing entries in GetNeedResourses is what ends the wait.
        /// </summary>
        List<Sprite> NeedRes;

        Transform SitClientsHolder;
        GameObject Dish;
        ClientPlaceOrder OrderPanel;
        float _angryTime;
        /// <summary>
        /// Setting this value also redraws the hearts. OrderPanel is found in Start, so it must
        /// exist before anything assigns AngryTime.
        /// </summary>
        public float AngryTime {
            get {
                return _angryTime;
            }
            set {
                _angryTime = value;
                OrderPanel.SetAngryTime(value);
            }
        }

        /// <summary>
        /// Shared by every place. Each cleared order item that appears here earns 3 money in
        /// GetNeedResourses.
        /// </summary>
        public static List<Sprite> BonusRes = new List<Sprite>();

        [SerializeField]
        int ClientCount = 1;
        /// <summary>
        /// Clients that reached their seats during the current visit. AddAndWaitClient clears it
        /// and then waits until it holds ClientCount entries.
        /// </summary>
        List<Client> ArrivedClient = new List<Client>();

        public int GetClientCount()
        {
            return ClientCount;
        }


        /// <summary>
        /// Maps each seat waypoint, and every neighbour of it, to its seated figure. A client
        /// stopping on any of those points therefore finds its seat.
        /// </summary>
        Dictionary<Point, SitClient> _positionToSitClients = new Dictionary<Point, SitClient>();
        List<SitClient> _sitClients = new List<SitClient>();

        /// <summary>
        /// Starts as Free, so a new place reports free until SetOrder runs. After that it holds the
        /// state whose Execute is running.
        /// </summary>
        private State CurrentState = new Free();
        /// <summary>
        /// Patience restored by Reset and NotEndLevelReset. The fast-service check in ShowOrder
        /// measures against it.
        /// </summary>
        private float FullAngryTime = 100;
        [HideInInspector]
        public int bonusTips;

        [HideInInspector]
        public float timeScaleMultiplyer = 1f;

        [SerializeField]
        float TimeDelay = 1f;

        [SerializeField]
        string ArrivedAnimation = "Sit";
        [SerializeField]
        WorkerType HeroType = WorkerType.WAITER;
        [SerializeField] WorkerType PayoffHeroType = WorkerType.WAITER;
        [SerializeField] WorkerType DirtyHeroType = WorkerType.WAITER;

        [SerializeField]
        public float FoodTime = 5f;
        [SerializeField]
        public float ThinkTime = 5f;

        [SerializeField]
        string PayOffWorkerAnimation = "Work";


        void Start()
        {
            // Reuses a ClickFx child when one exists; otherwise it clones the level's shared click
            // effect under this place.
            ClickFx = transform.Find("ClickFx")?.GetComponent<ParticleSystem>();
            if (ClickFx == null)
            {
                ClickFx = Instantiate(LevelController.Instance.ClientClickFX, transform, false);
            }
            ClickFx.transform.localPosition += new Vector3(0, 0.5f, -1.5f);

            // Clicks stay disabled until LiveCycle starts an order.
            GetComponent<Collider2D>().enabled = false;
            PlacePos = CWaypoints.Instance.GetNearPoint(transform.position);
            SitClientsHolder = transform.Find("Clients");
            SitClientsHolder.gameObject.SetActive(true);
            OrderPanel = GetComponentInChildren<ClientPlaceOrder>(true);

            Dish = transform.Find("Dish")?.gameObject;
            Dish?.SetActive(false);

            Transform ClientStartTrans = transform.Find("ClientPositions");

            // Child 0 of ClientPositions is the entry point and children 1..n are seat waypoints,
            // so seat i reads child i + 1.
            ClientStartPoint = CWaypoints.Instance.GetNearPoint(ClientStartTrans.GetChild(0).position);
            // There are never more clients than seat markers under Clients. For example,
            // ClientCount 3 with two markers becomes 2.
            ClientCount = Mathf.Min(SitClientsHolder.childCount, ClientCount);

            for (int i = 0; i < ClientCount; i++)
            {
                Point pos = CWaypoints.Instance.GetNearPoint(ClientStartTrans.GetChild(i + 1).position);
                // Each seat marker gets a new SitClient at its position, and the marker's x scale
                // is passed along with the seat waypoint.
                var c = new GameObject("SitClient").AddComponent<SitClient>();
                c.transform.parent = SitClientsHolder;
                c.transform.position = SitClientsHolder.GetChild(i).position;
                c.Instantiate(pos, SitClientsHolder.GetChild(i).localScale.x);

                _sitClients.Add(c);

                // Dictionary.Add throws on a duplicate key, so no two seats may share a waypoint
                // or a neighbour waypoint.
                pos.neighbours.ForEach(n =>
                {
                    _positionToSitClients.Add(n, c);
                });
                _positionToSitClients.Add(pos, c);
            }
            SitClientsHolder.gameObject.SetActive(false);

            // Removes the original markers. They are children 0..ClientCount-1 because the new
            // SitClients were appended after them, and Destroy only takes effect at frame end, so
            // the indices stay valid during the loop.
            for (int i = ClientCount - 1; i >= 0; i--)
            {
                Destroy(SitClientsHolder.GetChild(i).gameObject);
            }

            // The checkmark sits offset by (50, -50) world units from the place. It tracks worker
            // calls that are still pending.
            Checkmark = Instantiate(Resources.Load<Checkmark>("Prefab/Checkmark"),
                transform.position + new Vector3(0.5f, -0.5f, 0) * 100, Quaternion.identity, transform);
            Checkmark.Init();
        }

        public bool IsFree()
        {
            // An inactive place is never free, whatever its state.
            return gameObject.activeInHierarchy && CurrentState.IsFree;
        }

        public void SetOrder(IEnumerable<State> clientPlaceStates)
        {
            StartCoroutine(LiveCycle(clientPlaceStates));
        }

        /// <summary>
        /// Every state's Start runs before the first Execute. Set-up such as placing the clients
        /// holder at its offset or choosing golden hearts is therefore in effect from the
        /// beginning. Each Execute coroutine then finishes before the next state becomes current.
        /// </summary>
        IEnumerator LiveCycle(IEnumerable<State> clientPlaceStates)
        {
            GetComponent<Collider2D>().enabled = true;
            SitClientsHolder.gameObject.SetActive(true);
            foreach (State st in clientPlaceStates)
                st.Start(this);
            foreach (State st in clientPlaceStates)
            {
                CurrentState = st;
                yield return st.Execute(this);
            }
        }

        /// <summary>
        /// Waits on an order. A null res waits only on patience. Otherwise the wait ends when
        /// GetNeedResourses has emptied res, which is the same list as NeedRes, or when AngryTime
        /// reaches 0. Example: AngryTime 30, timeScaleMultiplyer 1 and no delivery ends the wait
        /// after about 30 seconds.
        /// </summary>
        IEnumerator AwaiteCycle(List<Sprite> res)
        {
            // Counts deliveries for this order. ShowOrder pays the FullOrder bonus when one
            // delivery was enough.
            _workerArrivedCount = 0;
            ClientNextAnimation();
            NeedRes = res;
            if (res != null)
                OrderPanel.ShowOrder(res);
            while ((res == null || res.Count > 0) && AngryTime > 0)
            {
                AngryTime -= Time.deltaTime * timeScaleMultiplyer;
                yield return null;
            }
            OrderPanel.ShowOrder(null);

        }

        void FreePlace()
        {
            FreeClients();
            NeedRes = null;
            OrderPanel.ShowOrder(NeedRes);
        }

        /// <summary>
        /// Stops the seated figures and walks every arrived client back to the entry point.
        /// ArrivedClient itself is only cleared when the next group is requested.
        /// </summary>
        void FreeClients()
        {
            foreach (var v in _sitClients)
            {
                v.Stop();
            }
            ArrivedClient.ForEach(c =>
            {
                c.MoveClientHome(ClientStartPoint);
            });
        }


        public void AssignClient(Client client, int index)
        {
            // Starts each client later by TimeDelay per index. For example, index 2 with TimeDelay
            // 1 leaves 2 seconds after index 0.
            client.MoveNearTo(this, _sitClients[index].Position, TimeDelay * index);
        }


        Point PlacePos;

        Checkmark Checkmark;

        ParticleSystem ClickFx;

        /// <summary>
        /// A click plays the effect and its sound, then asks the current state to call a worker.
        /// Only states that accept the call add a checkmark.
        /// </summary>
        public void OnMouseDown()
        {
            ClickFx.Play();
            ClickFx.GetComponent<ClipPlayer>().Play();
            if (CurrentState.CallWorker(this))
                Checkmark.Add();
        }

        public void AssignWorker(Worker worker)
        {
            worker.MoveWorkNearTo(PlacePos);
        }

        /// <summary>
        /// Turns the worker toward the place, lets the current state decide the work, and removes
        /// one pending checkmark.
        /// </summary>
        public void ArrivedWorker(Worker worker)
        {
            worker.NextDirection(transform.position + (Vector3.back));
            CurrentState.WorkerArrived(this, worker);
            Checkmark.Remove();
        }

        int _workerArrivedCount = 0;
        /// <summary>
        /// Applies one delivery to NeedRes and returns how many entries it cleared. Items for which
        /// IsExistResourse is false are dropped, then items that AddResource(r, -1) accepts are
        /// consumed. bonusRes starts as a copy and loses each still-needed item, leaving only the
        /// cleared ones. Each cleared item also in BonusRes pays 3. Example: NeedRes [A, B, C] with
        /// B absent, A taken and C refused gives result 2, leaves NeedRes [C], and pays 3 if A is a
        /// bonus item.
        /// </summary>
        int GetNeedResourses()
        {
            _workerArrivedCount++;
            int result = 0;
            var bonusRes = new List<Sprite>(NeedRes);
            result += NeedRes.RemoveAll(r => !LevelController.Instance.IsExistResourse(r));
            result += NeedRes.RemoveAll(r => LevelController.Instance.AddResource(r, -1));
            for (int i = 0; i < NeedRes.Count; i++)
            {
                bonusRes.Remove(NeedRes[i]);
            }
            int countBonused = bonusRes.Count(r => BonusRes.Contains(r));
            if (countBonused > 0)
            {
                LevelController.Instance.AddMoney("Bonus", countBonused * 3, transform.position + Vector3.up);
            }
            OrderPanel.ShowOrder(NeedRes);
            return result;
        }

        /// <summary>
        /// Hides the client's own sprite and has the seated figure at its stop point play
        /// ArrivedAnimation. client.nextRoadPoint must be a key of _positionToSitClients.
        /// </summary>
        public void ArrivalClient(Client client)
        {
            client.SetWorkAnimation("Invisible");
            ArrivedClient.Add(client);
            _positionToSitClients[client.nextRoadPoint].Play(client, ArrivedAnimation);
        }

        /// <summary>
        /// Called when an order opens and when eating starts, so the seated figures step through
        /// their animations in time with the visit.
        /// </summary>
        protected void ClientNextAnimation()
        {
            foreach (var v in _sitClients)
            {
                v.Next();
            }
        }

        /// <summary>
        /// t is progress from 0 to 1 over workTime seconds. The worker is released through
        /// StopWorking only after that time has passed.
        /// </summary>
        protected virtual IEnumerator WorkingPlace(Worker worker, string animation, float workTime = 0.4f)
        {
            worker.SetWorkAnimation(animation);
            float t = 0f;
            while (t < 1f)
            {
                yield return null;
                t += Time.deltaTime / workTime;
            }
            Debug.Log(name + " StopWorking");
            worker.StopWorking(this);
        }

        #region State

        /// <summary>
        /// A stage of a visit. By default a state has no set-up, is not free, finishes at once,
        /// refuses clicks, and releases an arriving worker without any work.
        /// </summary>
        public abstract class State
        {
            public virtual void Start(ClientPlace clientPlace) { }
            public virtual bool IsFree => false;
            public virtual IEnumerator Execute(ClientPlace clientPlace)
            { yield break; }
            public virtual bool CallWorker(ClientPlace clientPlace)
            { return false; }
            public virtual void WorkerArrived(ClientPlace clientPlace, Worker w)
            {
                w.StopWorking(clientPlace);
            }
        }

        /// <summary>
        /// A state that can also run backwards. GetReverseState wraps it so the reverse run can be
        /// placed in a state sequence like any other state.
        /// </summary>
        public abstract class ReversableState : State
        {
            abstract public IEnumerator ReverseExecute(ClientPlace clientPlace);

            public State GetReverseState()
            {
                return new StateReverser(this);
            }

            private class StateReverser : State
            {
                ReversableState state;
                public StateReverser(ReversableState _state)
                {
                    state = _state;
                }

                public override IEnumerator Execute(ClientPlace clientPlace)
                {
                    return state.ReverseExecute(clientPlace);
                }
            }
        }

        public class Reset : State
        {
            float FullAngryTime;
            /// <summary>
            /// A negative value, which is the default, restores the place's FullAngryTime. Any
            /// other value is used exactly.
            /// </summary>
            public Reset(float _fullAngryTime = -1)
            {
                FullAngryTime = _fullAngryTime;
            }
            public override IEnumerator Execute(ClientPlace clientPlace)
            {
                clientPlace.AngryTime = (FullAngryTime < 0 ? clientPlace.FullAngryTime : FullAngryTime);
                yield break;
            }
        }

        public class NotEndLevelReset : State
        {
            public override IEnumerator Execute(ClientPlace clientPlace)
            {
                // At level end, patience is set to -1, which makes the following states that check
                // AngryTime < 0 skip their work.
                clientPlace.AngryTime = (LevelController.Instance.IsEndLevel ? -1f : clientPlace.FullAngryTime);
                yield break;
            }
        }

        public class AddAndWaitClient : State
        {
            IEnumerable<ClientAnimationSet> clientAnimationSets;
            public AddAndWaitClient(IEnumerable<ClientAnimationSet> _ClientAnimationSets)
            {
                clientAnimationSets = _ClientAnimationSets;
            }
            /// <summary>
            /// Counts the visit in the level totals and requests ClientCount clients for this
            /// place. It finishes only when ArrivalClient has registered all of them.
            /// </summary>
            public override IEnumerator Execute(ClientPlace clientPlace)
            {
                LevelController.Instance.AllClientCount++;
                LevelController.Instance.InGameClientCount++;
                Debug.Log($"InGameClientCount = {LevelController.Instance.InGameClientCount}");
                Client.AddTarget(clientPlace.ClientStartPoint, clientPlace, clientPlace.ClientCount, clientAnimationSets);
                clientPlace.ArrivedClient.Clear();
                while (clientPlace.ArrivedClient.Count < clientPlace.ClientCount)
                    yield return null;
            }
        }

        public class Occupied : State
        {
            float ThinkTime;
            public Occupied(float _thinkTime = -1)
            {
                ThinkTime = _thinkTime;
            }
            public override IEnumerator Execute(ClientPlace clientPlace)
            {
                if (clientPlace.AngryTime < 0)
                    yield break;
                // A negative ThinkTime, which is the default, falls back to the place's ThinkTime.
                yield return new WaitForSeconds(ThinkTime >= 0 ? ThinkTime : clientPlace.ThinkTime);
            }
        }

        public class ShowOrder : State
        {
            IEnumerator<Sprite[]> GetOrder;
            WorkerType HeroType;
            public ShowOrder(IEnumerator<Sprite[]> _GetOrder, WorkerType _heroType = WorkerType.CLICK)
            {
                GetOrder = _GetOrder;
                HeroType = _heroType;
            }
            public override IEnumerator Execute(ClientPlace clientPlace)
            {
                // The order sequence advances on every run, even when the state then skips, so
                // each run consumes exactly one order. A null or empty order skips the wait.
                GetOrder.MoveNext();
                if (clientPlace.AngryTime < 0)
                    yield break;
                Sprite[] s = GetOrder.Current;
                if (s == null || s.Length == 0)
                    yield break;
                yield return clientPlace.AwaiteCycle(new List<Sprite>(s));
                if (clientPlace.AngryTime < 0)
                    yield break;

                // Fast bonus when fewer than 10 patience units were spent. For example,
                // FullAngryTime 100 with 93 left qualifies.
                if (clientPlace.FullAngryTime - clientPlace.AngryTime < 10)
                {
                    LevelController.Instance.AddMoney("Fast", 10, clientPlace.transform.position + Vector3.up);
                    AwardController.Instance.AddProgress("watches", 1);
                }

                // One delivery or fewer means the whole order was served in a single trip.
                if (clientPlace._workerArrivedCount <= 1)
                {
                    LevelController.Instance.AddMoney("FullOrder", 5, clientPlace.transform.position + Vector3.up);
                    AwardController.Instance.AddProgress("full_order", 1);
                }
            }
            public override bool CallWorker(ClientPlace clientPlace)
            {
                // A stored type equal to the enum's default value falls back to the place's
                // HeroType.
                Worker.AddTarget(clientPlace, HeroType == default(WorkerType) ? clientPlace.HeroType : HeroType, true);
                return true;
            }
            public override void WorkerArrived(ClientPlace clientPlace, Worker w)
            {
                if (clientPlace.GetNeedResourses() > 0)
                {
                    LevelController.Instance.CheckFoodBonus("PayoffStack", clientPlace.transform.position + Vector3.up);
                }

                clientPlace.StartCoroutine(clientPlace.WorkingPlace(w, "Work"));
            }
        }

        /// <summary>
        /// Same order cycle as ShowOrder, without the fast and full-order rewards.
        /// </summary>
        public class ShowOrderBox : State
        {
            IEnumerator<Sprite[]> GetOrder;
            WorkerType HeroType;
            public ShowOrderBox(IEnumerator<Sprite[]> _GetOrder, WorkerType _heroType = WorkerType.CLICK)
            {
                GetOrder = _GetOrder;
                HeroType = _heroType;
            }
            public override IEnumerator Execute(ClientPlace clientPlace)
            {
                GetOrder.MoveNext();
                if (clientPlace.AngryTime < 0)
                    yield break;
                Sprite[] s = GetOrder.Current;
                if (s == null || s.Length == 0)
                    yield break;
                yield return clientPlace.AwaiteCycle(new List<Sprite>(s));
                if (clientPlace.AngryTime < 0)
                    yield break;
            }
            public override bool CallWorker(ClientPlace clientPlace)
            {
                Worker.AddTarget(clientPlace, HeroType == default(WorkerType) ? clientPlace.HeroType : HeroType, true);
                return true;
            }
            public override void WorkerArrived(ClientPlace clientPlace, Worker w)
            {
                if (clientPlace.GetNeedResourses() > 0)
                {
                    LevelController.Instance.CheckFoodBonus("PayoffStack", clientPlace.transform.position + Vector3.up);
                }

                clientPlace.StartCoroutine(clientPlace.WorkingPlace(w, "Work"));
            }
        }

        public class Eat : State
        {
            float FoodTime;
            /// <summary>
            /// A negative value multiplies the place's FoodTime: -1, the default, waits FoodTime
            /// seconds and -2 waits twice that. Zero or positive values are taken as seconds.
            /// </summary>
            public Eat(float _foodTime = -1)
            {
                FoodTime = _foodTime;
            }
            public override IEnumerator Execute(ClientPlace clientPlace)
            {
                // Seated animations advance unless the level has ended and patience is also below
                // zero.
                if (!LevelController.Instance.IsEndLevel || clientPlace.AngryTime >= 0)
                    clientPlace.ClientNextAnimation();
                if (clientPlace.AngryTime < 0)
                    yield break;

                clientPlace.Dish?.SetActive(true);
                yield return new WaitForSeconds(FoodTime >= 0 ? FoodTime : -FoodTime * clientPlace.FoodTime);
            }
        }

        public class Payoff : State
        {
            bool isBonus;
            public Payoff(bool _isBonus)
            {
                isBonus = _isBonus;
            }
            /// <summary>
            /// Marks one golden heart when this payoff carries a bonus. SetGoldenHeartsCount gives
            /// it to the last heart, which stays filled only above the first two spans.
            /// </summary>
            public override void Start(ClientPlace clientPlace)
            {
                clientPlace.OrderPanel.SetGoldenHeartsCount(isBonus ? 1 : 0);
            }
            public override IEnumerator Execute(ClientPlace clientPlace)
            {
                if (clientPlace.AngryTime < 0)
                    yield break;

                int tips = 30;
                if (clientPlace.bonusTips > 0)
                    tips += clientPlace.bonusTips;
                // Base tip 30, plus bonusTips, plus 10 above the first heart span and 10 more
                // above the first two spans. With spans 40 and 25, AngryTime 70 pays 50 and, when
                // isBonus is set, also a bonus.
                if (clientPlace.AngryTime > clientPlace.OrderPanel.HeartsTimeScales[0])
                    tips += 10;
                if (clientPlace.AngryTime > clientPlace.OrderPanel.HeartsTimeScales[0] + clientPlace.OrderPanel.HeartsTimeScales[1])
                {
                    tips += 10;
                    if (isBonus)
                        LevelController.Instance.AddBonus("FromClient", clientPlace.transform.position + Vector3.up);
                }

                LevelController.Instance.AddMoney("Order", tips
                                                            , clientPlace.transform.position + Vector3.up);
                yield break;
            }
        }

        public class PayoffBox : State
        {
            bool isBonus;
            public PayoffBox(bool _isBonus)
            {
                isBonus = _isBonus;
            }
            public override void Start(ClientPlace clientPlace)
            {
                clientPlace.OrderPanel.SetGoldenHeartsCount(isBonus ? 1 : 0);
            }
            public override IEnumerator Execute(ClientPlace clientPlace)
            {
                // Pays no money. It only grants the bonus when patience exceeds the first two
                // heart spans and isBonus is set.
                if (clientPlace.AngryTime < 0)
                    yield break;

                if ((clientPlace.AngryTime > clientPlace.OrderPanel.HeartsTimeScales[0] + clientPlace.OrderPanel.HeartsTimeScales[1]
                    && isBonus))
                {
                    LevelController.Instance.AddBonus("FromClient", clientPlace.transform.position + Vector3.up);
                }
            }
        }

        public class HeroPayoff : Payoff
        {
            bool isBonus;
            WorkerType HeroType;
            public HeroPayoff(bool _isBonus, WorkerType _heroType = WorkerType.CLICK) : base(_isBonus)
            {
                HeroType = _heroType;
            }
            /// <summary>
            /// Needs a worker to collect the bill. It waits until the payoff sprite is cleared,
            /// hides the dish, then pays like Payoff.
            /// </summary>
            public override IEnumerator Execute(ClientPlace clientPlace)
            {
                if (clientPlace.AngryTime < 0)
                    yield break;

                AwardController.Instance.AddProgress("guests", 1);
                yield return clientPlace.AwaiteCycle(new List<Sprite>() { LevelController.Instance.PayoffSprite });
                clientPlace.Dish?.SetActive(false);
                yield return base.Execute(clientPlace);
            }

            public override bool CallWorker(ClientPlace clientPlace)
            {
                Worker.AddTarget(clientPlace, HeroType == default(WorkerType) ? clientPlace.PayoffHeroType : HeroType, false);
                return true;
            }

            public override void WorkerArrived(ClientPlace clientPlace, Worker w)
            {
                // Clears the payoff sprite from NeedRes when the level accepts it, which ends the
                // wait in Execute.
                clientPlace.GetNeedResourses();
                LevelController.Instance.CheckMoneyBonus("OrderStack", clientPlace.transform.position + Vector3.up);
                clientPlace.StartCoroutine(clientPlace.WorkingPlace(w, clientPlace.PayOffWorkerAnimation));
            }

        }

        public class Free : State
        {
            public override bool IsFree => true;
            /// <summary>
            /// Undoes the InGameClientCount increment made by AddAndWaitClient and sends the
            /// clients home. While Free is current, IsFree is true again.
            /// </summary>
            public override IEnumerator Execute(ClientPlace clientPlace)
            {
                LevelController.Instance.InGameClientCount--;

                clientPlace.FreePlace();
                yield break;
            }
        }

        public class GetDishOff : State
        {
            public override IEnumerator Execute(ClientPlace clientPlace)
            {
                clientPlace.Dish?.SetActive(false);
                yield break;
            }
        }

        public class TutorialMoover : State
        {
            int count;
            public TutorialMoover(int count = 1)
            {
                // A count below 1 leaves the field at 0, so no hint is shown. Otherwise one hint
                // is shown per frame.
                if (count >= 1)
                    this.count = count;
            }
            public override IEnumerator Execute(ClientPlace clientPlace)
            {
                for (int i = 0; i < this.count; i++)
                {
                    GameObject.FindObjectOfType<CTutorialControl>().ShowNextHint();
                    yield return null;
                }
            }
        }

        public class ShowPhotoOrder : State
        {
            /// <summary>
            /// Temporarily replaces patience with a 20-unit window shown as one golden span; the
            /// first span is set to 0 and so its heart is hidden. After the photo, the default
            /// spans and the saved patience are restored.
            /// </summary>
            public override IEnumerator Execute(ClientPlace clientPlace)
            {
                if (clientPlace.AngryTime < 0)
                    yield break;
                float savedAngryTime = clientPlace.AngryTime;
                clientPlace.AngryTime = 20;
                clientPlace.OrderPanel.HeartsTimeScales[0] = 0;
                clientPlace.OrderPanel.HeartsTimeScales[1] = clientPlace.AngryTime;
                clientPlace.OrderPanel.SetGoldenHeartsCount(3);
                yield return clientPlace.AwaiteCycle(new List<Sprite>() { LevelController.Instance.PhotoSprite });

                // Covers the 3.1-second Photo work started in WorkerArrived before the reward
                // check runs.
                yield return new WaitForSeconds(3);
                // Patience left means the photo was taken in time; only then is it rewarded.
                if (clientPlace.AngryTime > 0)
                {
                    LevelController.Instance.AddBonus("FromPhoto", clientPlace.transform.position + Vector3.up);
                    AwardController.Instance.AddProgress("photo", 1);
                }
                clientPlace.OrderPanel.ResetHeartsTimeScales();
                clientPlace.OrderPanel.SetGoldenHeartsCount(0);
                clientPlace.AngryTime = savedAngryTime;
            }
            public override bool CallWorker(ClientPlace clientPlace)
            {
                Worker.AddTarget(clientPlace, WorkerType.BROTHER, true);
                return true;
            }
            public override void WorkerArrived(ClientPlace clientPlace, Worker w)
            {
                clientPlace.GetNeedResourses();
                clientPlace.StartCoroutine(clientPlace.WorkingPlace(w, "Photo", 3.1f));
            }
        }

        /// <summary>
        /// Slides the clients holder along local x. Start puts it at the offset, Execute moves it
        /// to 0, and the reverse moves it on to -offset. The move lasts |offset / speed| seconds,
        /// for example 3 seconds for offset 6 and speed 2. A speed of 0 or less becomes 2.
        /// </summary>
        public class MoveToPlace : ReversableState
        {
            protected float speed;
            protected float startOffset;
            protected float endOffset;
            protected float time;
            public MoveToPlace(float _speed, float _offset)
            {
                speed = _speed <= 0 ? 2 : _speed;
                startOffset = _offset;
                endOffset = 0;
                time = Mathf.Abs(startOffset / speed);
            }

            public override void Start(ClientPlace clientPlace)
            {
                SetPosition(clientPlace, startOffset);

            }
            public override IEnumerator Execute(ClientPlace clientPlace)
            {
                return Move(clientPlace, startOffset, endOffset);
            }

            public override IEnumerator ReverseExecute(ClientPlace clientPlace)
            {
                return Move(clientPlace, endOffset, -startOffset);
            }


            private IEnumerator Move(ClientPlace clientPlace, float from, float to)
            {
                var t = 0f;
                while (t < 1f)
                {
                    SetPosition(clientPlace, Mathf.Lerp(from, to, t));
                    yield return null;
                    t += Time.deltaTime / time;
                }
                // The last frame inside the loop used a t below 1, so the exact end position is
                // set here.
                SetPosition(clientPlace, to);
            }

            protected void SetPosition(ClientPlace clientPlace, float x)
            {
                var pos = clientPlace.SitClientsHolder.localPosition;
                pos.x = x;
                clientPlace.SitClientsHolder.localPosition = pos;
            }

        }
        #endregion
    }
}
