/*
 * A queue that starts one seated client who handles every Queue entry in turn. Seat time scaling
 * is set to zero, and the sequence repeats reset, box order, payoff and eat once per entry, all
 * drawing from one order enumerator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace game
{
    public class DeliveryBoxQueue : ClientQueue
    {
        protected override int GetClientCount()
        {
            return 1;
        }

        protected override List<ClientPlace.State> GetClientPlaceStatesOrder()
        {
            foreach (var p in ClientPlases)
                p.timeScaleMultiplyer = 0;
            var ClientPlaceStatesOrder = new List<ClientPlace.State>(50);
            ClientPlaceStatesOrder.Add(new ClientPlace.Occupied(-1));
            IEnumerator<Sprite[]> orderEnumerator = GetOrderEnumerator(Queue, MenuResourses);
            for (int j = 0; j < Queue.Count; j++)
            {
                ClientPlaceStatesOrder.Add(new ClientPlace.NotEndLevelReset());
                ClientPlaceStatesOrder.Add(new ClientPlace.ShowOrderBox(orderEnumerator, WorkerType.CLICK));
                ClientPlaceStatesOrder.Add(new ClientPlace.PayoffBox(isBonus));
                ClientPlaceStatesOrder.Add(new ClientPlace.Eat(-1));
            }
            return ClientPlaceStatesOrder;
        }
    }
}
