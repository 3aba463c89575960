/*
 * After one frame, refills the UseCounter on the same object count times, adding deltaSize after
 * each DeltaTime seconds. With the defaults that is five refills of one use, 60 s apart.
 */
using UnityEngine;

namespace Interactable
{
    public class UseRegenerator : MonoBehaviour, IObjectComponent
    {
        [SerializeField] protected float DeltaTime = 60;
        [SerializeField] protected int count = 5;
        [SerializeField] protected int deltaSize = 1;

        protected UseCounter _useCounter;

        public void OnStartObject()
        {
            _useCounter = GetComponent<UseCounter>();
            if (_useCounter)
            {
                StartCoroutine(LiveCicle(count));
            }
        }

        protected virtual System.Collections.IEnumerator LiveCicle(int count)
        {
            yield return null;
            for (int i = 0; i < count; ++i)
            {
                yield return new WaitForSeconds(DeltaTime);
                _useCounter.AddUseCount(deltaSize); 

                // The next wait starts only after the counter has been used down to zero.
                while (_useCounter.UseCount > 0)
                {
                    yield return null;
                }
            }
        }
    }

}
