/*
 * Scripted tutorial queue. It reports one client and builds a single state sequence of up to four
 * segments, one per non-empty list among Queue, SecondQueue, ThirdQueue and photoOrder. Each
 * segment interleaves TutorialMoover steps with the usual reset, arrival, order, eat, payoff and
 * free states. Unlike the base queue, its orders map each OrderType to fixed sprites by index
 * rather than random picks. GetClientsCount reports how many segments exist.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace game
{
    public class HardTutorialClientQueue : ClientQueue
    {
        [SerializeField]
        private List<OrderType> ThirdQueue;
        [SerializeField]
        private List<OrderType> photoOrder;

        /// <summary>
        /// Deactivates this queue's own game object and reports a single client, so LiveCicle
        /// starts at most one.
        /// </summary>
        protected override int GetClientCount()
        {
            gameObject.SetActive(false);
            return 1;
        }

        protected override List<ClientPlace.State> GetClientPlaceStatesOrder()
        {
            // Segments are appended in the order first, second, third, photo; an empty list skips
            // its segment.
            List<ClientPlace.State> ClientPlaceStatesOrder = new List<ClientPlace.State>(100);

            if (Queue.Count > 0)
            {
                ClientPlaceStatesOrder.Add(new ClientPlace.Reset(float.MaxValue));
                ClientPlaceStatesOrder.Add(new ClientPlace.TutorialMoover(1));
                // AnimationSets is indexed after LevelStart removed nulls, so each scripted
                // segment in use needs its own non-null set at indices 0, 1 and 2.
                ClientPlaceStatesOrder.Add(new ClientPlace.AddAndWaitClient(new List<ClientAnimationSet>() { AnimationSets[0] }));
                ClientPlaceStatesOrder.Add(new ClientPlace.Occupied(-1));
                ClientPlaceStatesOrder.Add(new ClientPlace.TutorialMoover(2));
                ClientPlaceStatesOrder.Add(new ClientPlace.ShowOrder(GetOrderSimpleEnumerator(Queue, MenuResourses), WorkerType.CLICK));
                ClientPlaceStatesOrder.Add(new ClientPlace.TutorialMoover(1));
                ClientPlaceStatesOrder.Add(new ClientPlace.Eat(-0.25f));
                ClientPlaceStatesOrder.Add(new ClientPlace.TutorialMoover(1));
                ClientPlaceStatesOrder.Add(new ClientPlace.HeroPayoff(false, WorkerType.CLICK));
                ClientPlaceStatesOrder.Add(new ClientPlace.Free());
                ClientPlaceStatesOrder.Add(new ClientPlace.TutorialMoover(1));
            }
            if (SecondQueue.Count > 0)
            {
                ClientPlaceStatesOrder.Add(new ClientPlace.Reset(float.MaxValue));
                ClientPlaceStatesOrder.Add(new ClientPlace.AddAndWaitClient(new List<ClientAnimationSet>() { AnimationSets[1] }));
                ClientPlaceStatesOrder.Add(new ClientPlace.Occupied(-1));
                ClientPlaceStatesOrder.Add(new ClientPlace.TutorialMoover(3));
                ClientPlaceStatesOrder.Add(new ClientPlace.ShowOrder(GetOrderSimpleEnumerator(SecondQueue, MenuResourses), WorkerType.CLICK));
                ClientPlaceStatesOrder.Add(new ClientPlace.TutorialMoover(3));
                ClientPlaceStatesOrder.Add(new ClientPlace.Eat(-1));
                ClientPlaceStatesOrder.Add(new ClientPlace.TutorialMoover(1));
                ClientPlaceStatesOrder.Add(new ClientPlace.HeroPayoff(false, WorkerType.CLICK));
                ClientPlaceStatesOrder.Add(new ClientPlace.Free());
                ClientPlaceStatesOrder.Add(new ClientPlace.TutorialMoover(2));
            }
            if (ThirdQueue.Count > 0)
            {
                ClientPlaceStatesOrder.Add(new ClientPlace.Reset(float.MaxValue));
                ClientPlaceStatesOrder.Add(new ClientPlace.AddAndWaitClient(new List<ClientAnimationSet>() { AnimationSets[2] }));
                ClientPlaceStatesOrder.Add(new ClientPlace.Occupied(-1));
                ClientPlaceStatesOrder.Add(new ClientPlace.TutorialMoover(3));
                ClientPlaceStatesOrder.Add(new ClientPlace.ShowOrder(GetOrderSimpleEnumerator(ThirdQueue, MenuResourses), WorkerType.CLICK));
                ClientPlaceStatesOrder.Add(new ClientPlace.TutorialMoover(4));
                ClientPlaceStatesOrder.Add(new ClientPlace.Eat(-1));
                ClientPlaceStatesOrder.Add(new ClientPlace.TutorialMoover(1));
                ClientPlaceStatesOrder.Add(new ClientPlace.HeroPayoff(false, WorkerType.CLICK));
                ClientPlaceStatesOrder.Add(new ClientPlace.Free());
            }
            if (photoOrder.Count > 0)
            {
                ClientPlaceStatesOrder.Add(new ClientPlace.Reset(-1));
                // Only the photo client may draw from every animation set and pays with isBonus;
                // the scripted clients pay with false.
                ClientPlaceStatesOrder.Add(new ClientPlace.AddAndWaitClient(AnimationSets));
                ClientPlaceStatesOrder.Add(new ClientPlace.Occupied(-1));
                ClientPlaceStatesOrder.Add(new ClientPlace.TutorialMoover(1));
                ClientPlaceStatesOrder.Add(new ClientPlace.TutorialMoover(1));
                ClientPlaceStatesOrder.Add(new ClientPlace.TutorialMoover(1));
                ClientPlaceStatesOrder.Add(new ClientPlace.TutorialMoover(1));
                ClientPlaceStatesOrder.Add(new ClientPlace.ShowOrder(GetOrderSimpleEnumerator(photoOrder, MenuResourses), WorkerType.CLICK));
                ClientPlaceStatesOrder.Add(new ClientPlace.Eat(-0.3f));
                ClientPlaceStatesOrder.Add(new ClientPlace.TutorialMoover(1));
                ClientPlaceStatesOrder.Add(new ClientPlace.ShowPhotoOrder());
                ClientPlaceStatesOrder.Add(new ClientPlace.TutorialMoover(1));
                ClientPlaceStatesOrder.Add(new ClientPlace.Eat(-0.5f));
                ClientPlaceStatesOrder.Add(new ClientPlace.TutorialMoover(1));
                ClientPlaceStatesOrder.Add(new ClientPlace.HeroPayoff(isBonus, WorkerType.CLICK));
                ClientPlaceStatesOrder.Add(new ClientPlace.TutorialMoover(1));
                ClientPlaceStatesOrder.Add(new ClientPlace.Free());
            }
            return ClientPlaceStatesOrder;
        }

        /// <summary>
        /// Same cycling as GetOrderEnumerator, but entries are mapped with GetSimpleOrder; every
        /// call site is inside a Count &gt; 0 check, so the list is never empty here.
        /// </summary>
        protected IEnumerator<Sprite[]> GetOrderSimpleEnumerator(List<OrderType> queue, Sprite[] fallbackSprites)
        {
            int index = 0;
            while (true)
            {
                if (index >= queue.Count)
                {
                    index = 0;
                }
                Sprite[] sprites = GetSimpleOrder(queue[index]);
                if (sprites.Length == 0)
                {
                    sprites = fallbackSprites;
                }
                yield return sprites;
                index++;
            }
        }

        protected Sprite[] GetSimpleOrder(OrderType orderType)
        {
            // Unlike GetRandomOrder, the two parts are 1-based indices, not counts. A value of 10
            // gives simpleIndex 1 and hardIndex 0, so [SimpleResourses[1], HardResourses[0]]; a
            // value of 3 gives just [SimpleResourses[2]].
            int hardIndex = (int)orderType / 8 - 1;
            int simpleIndex = ((int)orderType % 8) - 1;
            int size = (hardIndex < 0 ? 0 : 1) + (simpleIndex < 0 ? 0 : 1);
            Sprite[] result = new Sprite[size];
            Debug.Log(simpleIndex);
            Debug.Log(hardIndex);
            // Indices refer to the lists after LiveCicle removed resources unknown to
            // LevelController, because the enumerator runs only when an order is requested.
            Sprite simple = simpleIndex >= 0 ? SimpleResourses[simpleIndex] : null;
            Sprite hard = hardIndex >= 0 ? HardResourses[hardIndex] : null;
            // Both indices negative give the empty array, which the caller replaces.
            if (size == 0)
                return result;
            // The simple sprite comes first; with no simple part, the hard sprite takes slot 0.
            result[0] = simple;
            if (simple == null)
            {
                result[0] = hard;
            }
            else if (hard != null)
            {
                result[1] = hard;
            }
            return result;
        }

        /// <summary>
        /// Counts the non-empty lists, 0 to 4, matching the segments built in
        /// GetClientPlaceStatesOrder.
        /// </summary>
        public int GetClientsCount()
        {
            int result = 0;
            if (Queue.Count > 0)
            {
                result++;
            }
            if (SecondQueue.Count > 0)
            {
                result++;
            }
            if (ThirdQueue.Count > 0)
            {
                result++;
            }
            if (photoOrder.Count > 0)
            {
                result++;
            }
            return result;
        }
    }
}
