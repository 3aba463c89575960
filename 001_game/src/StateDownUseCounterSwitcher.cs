/*
 * Shows only the child state whose index equals the parent UseCounter's count and hides the
 * others. OnStartObject subscribes to the counter's change list, and Reset fills the list with
 * direct children.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class StateDownUseCounterSwitcher : MonoBehaviour, Interactable.IObjectComponent
{
    [SerializeField]
    private List<Transform> states = new List<Transform>();

    private Interactable.UseCounter useCounter;

    public void OnStartObject()
    {
        useCounter = transform.parent.GetComponent<Interactable.UseCounter>();
        useCounter.UseCountChange.Add(() => { SetStateTo(useCounter.UseCount); });
    }

    private void SetStateTo(int state)
    {
        for(int i = 0; i < states.Count; i++)
        {
            // A count of 2 shows states[2]; a count outside the list hides every state.
            if(i == state)
            {
                states[i].gameObject.SetActive(true);
            } else
            {
                states[i].gameObject.SetActive(false);
            }
        }
    }


    private void Reset()
    {
       // Direct children only, inactive ones included.
       states = gameObject.GetComponentsInChildren<Transform>(true).Where(child => child.parent == transform).ToList();
    }
}
