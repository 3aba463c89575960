/*
 * Configures a queue with a single client place. Its one client is added, takes the place and then
 * shows an order, pays and eats once per entry in Queue, before the dish is taken off and the
 * place freed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace game
{
    public class OneClientQueue : ClientQueue
    {
        override protected int GetClientCount()
        {
            return 1;
        }

        override protected List<ClientPlace.State> GetClientPlaceStatesOrder()
        {
            List<ClientPlace.State> states = new List<ClientPlace.State>(50);

            states.Add(new ClientPlace.AddAndWaitClient(this.AnimationSets));
            {
                states.Add(new ClientPlace.Occupied());
                // One enumerator is created and shared by every ShowOrder state below, rather than
                // each getting its own.
                var enumerator = GetOrderEnumerator(Queue, MenuResourses);
                for (int i = 0; i < Queue.Count; i++)
                {
                    states.Add(new ClientPlace.NotEndLevelReset());
                    states.Add(new ClientPlace.ShowOrder(enumerator, WorkerType.CLICK));
                    states.Add(new ClientPlace.Payoff(isBonus));
                    states.Add(new ClientPlace.Eat());
                }
                states.Add(new ClientPlace.GetDishOff());
            }
            states.Add(new ClientPlace.Free());
            return states;
        }
    }
}
