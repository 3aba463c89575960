/*
 * Holds a display name and four public delegate lists that other components fill and read. On
 * level start it calls OnStartObject on every IObjectComponent on this object and on its direct
 * children.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Interactable
{
    public class InteractableObject : MonoBehaviour
    {
        public string Name;


        public readonly List<BoolDelegate> InteractionAllowedChecks = new List<BoolDelegate>();
        public readonly List<VoidDelegate> HandleInteractionDelegates = new List<VoidDelegate>();
        public readonly List<VoidDelegate> CancelInteractionDelegates = new List<VoidDelegate>();
        public readonly List<FloatDelegate> StageProgress = new List<FloatDelegate>();

        void Start()
        {

        }

        public void OnLevelStart()
        {
            System.Array.ForEach(GetComponents<IObjectComponent>(), c => c.OnStartObject());
            // Only immediate children are visited, so components on grandchildren are never
            // started by this loop.
            for (int i = 0; i < transform.childCount; ++i)
            {
                System.Array.ForEach(transform.GetChild(i).GetComponents<IObjectComponent>(), (c) => c.OnStartObject());
            }
        }
    }
}
