/*
 * Builds the state list for a queue place where the client walks in to a place, shows an order,
 * eats, pays, waits and walks back out before the place is freed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace game
{
  public class MoveTableClientQueue : ClientQueue
  {
    [SerializeField]
    private float speed;
    [SerializeField]
    private float offset;

    protected override List<ClientPlace.State> GetClientPlaceStatesOrder()
    {
      List<ClientPlace.State> states = new List<ClientPlace.State>(10);

      states.Add(new ClientPlace.Reset(-1.0f));
      states.Add(new ClientPlace.AddAndWaitClient(AnimationSets));
      //moving state
      var moveState = new ClientPlace.MoveToPlace(this.speed, this.offset);
      // The MoveToPlace instance is kept in a variable so that its reverse can be taken from this
      // very instance for the walk out, using the same serialized speed and offset.
      states.Add(moveState);
      //show order
      states.Add(new ClientPlace.ShowOrder(GetOrderEnumerator(Queue, this.MenuResourses), WorkerType.CLICK));
      //eating state
      states.Add(new ClientPlace.Eat(3.0f));
      //payoff
      states.Add(new ClientPlace.HeroPayoff(isBonus, WorkerType.CLICK));
      //waiting state
      states.Add(new ClientPlace.Eat(0.0f));
      // movement of the client out of the queue
      states.Add(moveState.GetReverseState());
      //free state
      states.Add(new ClientPlace.Free());
      return states;
    }
  }
}
