/*
 * Passes Unity's application focus callback to one of two events set in the inspector: OnSetFocus
 * when focus is gained and OnLoseFocus when it is lost.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnFocusChangeEventHolder : MonoBehaviour
{
    [SerializeField]
    private UnityEvent OnLoseFocus = new UnityEvent();

    [SerializeField]
    private UnityEvent OnSetFocus = new UnityEvent();

    private void OnApplicationFocus(bool focus)
    {
        (focus ? OnSetFocus : OnLoseFocus).Invoke();
    }
}
