/*
 * Builds the state list for a photo place: the client arrives, takes the place and shows an order,
 * then a photo order between two Eat states, and pays with the bonus flag always false before the
 * place is freed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace game
{
    public class PhotoClientQueue : ClientQueue
    {
        protected override List<ClientPlace.State> GetClientPlaceStatesOrder()
        {
            List<ClientPlace.State> states = new List<ClientPlace.State>(50);

            states.Add(new ClientPlace.Reset());
            states.Add(new ClientPlace.AddAndWaitClient(AnimationSets));
            states.Add(new ClientPlace.Occupied());
            states.Add(new ClientPlace.ShowOrder(GetOrderEnumerator(Queue, MenuResourses), WorkerType.CLICK));
            states.Add(new ClientPlace.Eat(-0.5f));
            states.Add(new ClientPlace.ShowPhotoOrder());
            states.Add(new ClientPlace.Eat(-0.5f));
            states.Add(new ClientPlace.HeroPayoff(false, WorkerType.CLICK));
            states.Add(new ClientPlace.Free());
            return states;
        }
    }
}
