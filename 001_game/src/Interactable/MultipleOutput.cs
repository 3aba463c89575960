/*
 * Output that sends its resource to the first dependent that accepts it and adds Count uses
 * directly to every other dependent.
 */
using System.Linq;
using UnityEngine;

namespace Interactable
{
    public class MultipleOutput : Output
    {
        public override bool Activate()
        {
            // Read before base.Activate, because its use-counter decrease can fire handlers that
            // overwrite Count through SetResourse.
            var count = Count;
            var acceptedObject =
                DependedObjects.FirstOrDefault(o =>
                    o.AddUseCount(-Count));
            base.Activate();
            foreach (var o in DependedObjects)
            {
                if (o != acceptedObject)
                    o.AddUseCount(count);
            }

            return true;
        }
    }
}
