using System;

namespace Interactable
{
    public delegate void VoidDelegate();
    public delegate bool BoolDelegate();
    public delegate float FloatDelegate();

    /// <summary>
    /// A part of an InteractableObject, started with it.
    /// </summary>
    public interface IObjectComponent
    {
        void OnStartObject();
    }

    /// <summary>
    /// One AutoCooker step: the counters that start it and the worker that does it.
    /// </summary>
    [Serializable]
    public class State
    {
        public UseCounter[] Activators;
        public WorkerController WorkAnimator;
    }
}
