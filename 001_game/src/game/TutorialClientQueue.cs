/*
 * Builds the tutorial's client place states: the usual arrive, occupy, order, eat, pay and free
 * sequence, with a TutorialMoover step between each pair of stages that gets its own fixed number,
 * as they stand in the list.
 */
using System.Collections.Generic;

namespace game
{
    public class TutorialClientQueue : ClientQueue
    {
        protected override List<ClientPlace.State> GetClientPlaceStatesOrder()
        {
            List<ClientPlace.State> states = new List<ClientPlace.State>(50);

            states.Add(new ClientPlace.Reset());
            states.Add(new ClientPlace.AddAndWaitClient(AnimationSets));
            states.Add(new ClientPlace.TutorialMoover(2));
            states.Add(new ClientPlace.Occupied());
            states.Add(new ClientPlace.TutorialMoover(6));
            states.Add(new ClientPlace.ShowOrder(GetOrderEnumerator(Queue, MenuResourses), WorkerType.CLICK));
            states.Add(new ClientPlace.TutorialMoover(7));
            states.Add(new ClientPlace.Eat());
            states.Add(new ClientPlace.TutorialMoover(1));
            states.Add(new ClientPlace.HeroPayoff(isBonus, WorkerType.CLICK));
            states.Add(new ClientPlace.TutorialMoover(2));      
            states.Add(new ClientPlace.Free());
            return states;
        }
    }
}
