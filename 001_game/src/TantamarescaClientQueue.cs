/*
 * Supplies the client place state sequence: reset, add and wait for a client, occupied, show photo
 * order, eat, then free.
 */
using System.Collections.Generic;
using game;

public class TantamarescaClientQueue : ClientQueue
{
    protected override List<ClientPlace.State> GetClientPlaceStatesOrder()
    {

        // Capacity 50 only preallocates; six states are added.
        List<ClientPlace.State> states = new List<ClientPlace.State>(50);
        states.Add(new ClientPlace.Reset(-1f));
        states.Add(new ClientPlace.AddAndWaitClient(AnimationSets));
        states.Add(new ClientPlace.Occupied(-1f));
        states.Add(new ClientPlace.ShowPhotoOrder());
        states.Add(new ClientPlace.Eat(-0.5f));
        states.Add(new ClientPlace.Free());
        return states;
    }
}
