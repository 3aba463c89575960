/*
 * Counts pending uses of an object, clamped to 0..MaxUseCount, and notifies registered handlers
 * only when the value actually changes. OnStartObject must run before counts change, since every
 * change updates the click collider it caches. AddUseCount refuses while a sibling ProcessTimer is
 * running and starts that timer for each accepted positive add.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Interactable
{
    public class UseCounter : MonoBehaviour, IObjectComponent
    {
        [SerializeField]
        private int _maxUseCount = 1;

        [HideInInspector] public readonly List<VoidDelegate> UseCountChange = new List<VoidDelegate>();

        [SerializeField] protected int _useCount = 0;

        protected ProcessTimer processTimer;
        protected Collider2D ClickCollider;

        public int UseCount
        {
            get => _useCount;
            set
            {
                UseCountSet(value);
            }
        }

        public int MaxUseCount
        {
            get => _maxUseCount;
            set
            {
                _maxUseCount = value;
                // Re-applies the current count so it is clamped to the new maximum.
                UseCount = UseCount;
                
            }
        }

        public void OnStartObject()
        {
            processTimer = GetComponent<ProcessTimer>();
            ClickCollider = GetComponent<Collider2D>();
            // Re-clamps the serialized count; handlers fire only if clamping changes it.
            UseCountSet(_useCount);
            ClickCollider.enabled = IsReady();
        }

        protected virtual void UseCountSet(int count)
        {
            var prevUseCount = _useCount;
            // Example: with max 3, count 2 plus 5 gives 3, and Decreas at 0 stays at 0.
            _useCount = Math.Max(0, Math.Min(count, MaxUseCount));
            if (_useCount != prevUseCount)
            {
                UseCountChange.ForEach(c => c());
                ClickCollider.enabled = IsReady();

            
            }
        }

        public virtual bool IsReady()
        {
            return UseCount > 0;
        }

        public virtual bool AddUseCount(int add)
        {
            if (processTimer && processTimer.State != ProcessTimerState.IDLE)
                return false;
            if (UseCount >= MaxUseCount)
            {
                // Needs a ParticleSystem on this object or a child whenever a full counter is
                // offered more.
                GetComponentInChildren<ParticleSystem>().Play();
                return false;
            }
            // Zero or negative adds are probes: they report acceptance without changing the count.
            if (add <= 0)
                return true;
            if (processTimer)
            {
                processTimer.StartTimer();
            }

            UseCount += add;

            Debug.Log(name + " AddCountTo " + UseCount);
            return true;
        }

        public virtual void Decreas()
        {
            UseCount--;
            Debug.Log(name + " DecreasCountTo " + UseCount);
        }
    }
}
