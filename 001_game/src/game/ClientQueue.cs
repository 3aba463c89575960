/*
 * Starts customers at seats on a timer. LevelStart tidies the serialized setup and launches the
 * LiveCicle coroutine. That coroutine filters the resource lists, builds one state sequence
 * through GetClientPlaceStatesOrder, then repeatedly asks TryStartClientPlase to hand that
 * sequence to a random free seat. When every seat is busy, the attempt passes to
 * OverflowClientQueue. Orders are produced on demand by enumerators that cycle through a queue
 * list and turn each OrderType into random sprites; subclasses change the client count and the
 * state sequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace game
{
    public class ClientQueue : MonoBehaviour
    {
        [SerializeField]
        protected bool isCycle = true;

        [SerializeField]
        protected bool isBonus = false;

        [SerializeField]
        protected List<Sprite> SimpleResourses = new List<Sprite>();
        [SerializeField]
        protected List<Sprite> HardResourses = new List<Sprite>();
        [SerializeField]
        protected float StartTime = 10f;
        [SerializeField]
        protected float DeltaTime = 20f;
        [SerializeField]
        protected List<OrderType> Queue = new List<OrderType>();
        /// <summary>
        /// When non-empty, each client gets a second order after eating the first; LevelStart pads
        /// this list with OrderType.None to at least the length of Queue.
        /// </summary>
        [SerializeField]
        protected List<OrderType> SecondQueue = new List<OrderType>();
        [SerializeField]
        protected List<ClientPlace> ClientPlases = new List<ClientPlace>();
        [SerializeField]
        protected List<ClientAnimationSet> AnimationSets = new List<ClientAnimationSet>();
        [SerializeField]
        protected Sprite[] MenuResourses;
        /// <summary>
        /// Used by TryStartClientPlase when all of this queue's seats are busy; a client started
        /// there uses that queue's seats and state sequence, but still counts against this queue's
        /// clientsLeft.
        /// </summary>
        [SerializeField]
        protected ClientQueue OverflowClientQueue;
      
        /// <summary>
        /// Built once in LiveCicle; every SetOrder call receives this same list with the same state
        /// instances, including the ShowOrder enumerators.
        /// </summary>
        protected List<ClientPlace.State> ClientPlaceStatesOrder;
        private bool isTryingOverflow;

        public void LevelStart()
        {
            // Nulls are dropped because TryStartClientPlase takes Max over every set and would
            // fail on a null entry; removing them also shifts the indices that subclasses use.
            AnimationSets.RemoveAll((ClientAnimationSet a) => a == null);
            if (SecondQueue.Count > 0)
            {
                while (SecondQueue.Count < Queue.Count)
                {
                    SecondQueue.Add(OrderType.None);
                }
            }
            if (OverflowClientQueue && !OverflowClientQueue.gameObject.activeInHierarchy)
            {
                OverflowClientQueue = null;
            }
            StartCoroutine(LiveCicle());
        }

        protected IEnumerator LiveCicle()
        {
            // Two frames pass before the resource lists are filtered, so resources registered with
            // LevelController during those frames are kept.
            yield return null;
            yield return null;

            int clientsLeft = GetClientCount();
       
            SimpleResourses.RemoveAll(r => !LevelController.Instance.IsExistResourse(r));
            HardResourses.RemoveAll(r => !LevelController.Instance.IsExistResourse(r));
            ClientPlaceStatesOrder = GetClientPlaceStatesOrder();
            // With DeltaTime at zero or below, the state sequence is still built but no client is
            // ever started.
            if (DeltaTime <= 0)
                yield break;
            if (StartTime > 0)
                yield return new WaitForSeconds(StartTime);
            while (clientsLeft > 0 && (!LevelController.Instance.IsEndLevel))
            {
                // clientsLeft only falls on success; a failed attempt is retried every 2 seconds
                // without using up a client.
                if (TryStartClientPlase())
                {
                    clientsLeft--;
                    yield return new WaitForSeconds(DeltaTime);
                }
                else
                {
                    yield return new WaitForSeconds(2f);
                }
            }
        }

        private bool TryStartClientPlase()
        {
            ClientPlace FreeClientPlase = GetRandomFreeClientPlase();
            if (FreeClientPlase == null)
            {
                // When every seat here is full, the overflow queue is tried instead. The
                // self-check, and the flag for queues that name each other, stop it from
                // recursing forever.
                if (isTryingOverflow)
                    return false;
                isTryingOverflow = true;
                bool started = (OverflowClientQueue != null) &&
                    (OverflowClientQueue != this) &&
                    (OverflowClientQueue.TryStartClientPlase());
                isTryingOverflow = false;
                return started;
            }
            else if (FreeClientPlase.GetClientCount() > AnimationSets.Max(s => s.GetFreeClientCount()))
            {
                return false;
            }
            else
            {
                FreeClientPlase.SetOrder(ClientPlaceStatesOrder);
                return true;
            }
        }

        protected virtual int GetClientCount()
        {
            if (!isCycle)
            {
                return Queue.Count;
            }
            return int.MaxValue;
        }

        protected Sprite[] GetRandomOrder(OrderType orderType)
        {
            // Example: an OrderType whose value is 10 gives hardCount 1 and simpleCount 2, so
            // three sprites; each slot draws independently, so picks may repeat.
            int hardCount = (int)orderType / 8;
            int simpleCount = ((int)orderType % 8);
            // Each count is zeroed when the list it draws from is empty.
            if (SimpleResourses.Count <= 0) simpleCount = 0;
            if (HardResourses.Count <= 0) hardCount = 0;
            int size = hardCount + simpleCount;
            Sprite[] result = new Sprite[size];
            for (int i = 0; i < size; i++)
            {
                // The first simpleCount slots come from SimpleResourses and the rest from
                // HardResourses.
                if (i < simpleCount)
                {
                    result[i] = SimpleResourses[Random.Range(0, SimpleResourses.Count)];
                }
                else
                {
                    result[i] = HardResourses[Random.Range(0, HardResourses.Count)];
                }
            }
            return result;
        }

        protected ClientPlace GetRandomFreeClientPlase()
        {
            int Count = ClientPlases.Count(p => p.IsFree());
            if (Count == 0) return null;
            foreach (ClientPlace p in ClientPlases)
            {
                if (p.IsFree())
                {
                    // Picks uniformly among the free seats in one pass. With 3 free, the first is
                    // taken with chance 1/3 and the second with 2/3 × 1/2 = 1/3. When Count
                    // reaches 1 the test always passes, so the last free seat is taken.
                    if (Random.value * Count <= 1)
                    {
                        return p;
                    }
                    Count--;
                }
            }
            return null;
        }

        /// <summary>
        /// An endless enumerator cycling through the queue. An order that produces no sprites
        /// yields fallbackSprites instead. Throws if the queue is empty.
        /// </summary>
        protected IEnumerator<Sprite[]> GetOrderEnumerator(List<OrderType> queue, Sprite[] fallbackSprites)
        {
            // As an iterator, this calls GetRandomOrder only when each order is requested, so
            // sprites are drawn per client from the lists as filtered in LiveCicle.
            int index = 0;
            while (true)
            {
                if (index >= queue.Count)
                {
                    index = 0;
                }
                Sprite[] sprites = GetRandomOrder(queue[index]);
                if (sprites.Length == 0)
                {
                    sprites = fallbackSprites;
                }
                yield return sprites;
                index++;
            }
        }

        protected virtual List<ClientPlace.State> GetClientPlaceStatesOrder()
        {
            // The first order falls back to MenuResourses when it yields no sprites, while the
            // optional second order falls back to an empty array.
            List<ClientPlace.State> ClientPlaceStatesOrder = new List<ClientPlace.State>(10)
            {
                new ClientPlace.Reset(-1),
                new ClientPlace.AddAndWaitClient(AnimationSets),
                new ClientPlace.Occupied(-1),
                new ClientPlace.ShowOrder(GetOrderEnumerator(Queue, MenuResourses), WorkerType.CLICK),
                new ClientPlace.Eat(-1),
            };
            if (SecondQueue.Count > 0)
            {
                ClientPlaceStatesOrder.Add(
                    new ClientPlace.ShowOrder(GetOrderEnumerator(SecondQueue, new Sprite[0]), WorkerType.CLICK));
                ClientPlaceStatesOrder.Add(new ClientPlace.Eat(-1));
            }
            ClientPlaceStatesOrder.Add(new ClientPlace.HeroPayoff(isBonus, WorkerType.CLICK));
            ClientPlaceStatesOrder.Add(new ClientPlace.Free());
            return ClientPlaceStatesOrder;
        }
    }
}
