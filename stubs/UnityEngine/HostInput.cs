// The stand-in's own player-input calls (Unity has none; its input module and physics raycasts do this work):
// a click or tap on a GameObject, the pointer entering or leaving one, and typing into an InputField.
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class Host
    {
        // A click or tap on go. If go has an enabled Collider2D, its scripts get OnMouseDown and OnMouseUp (the
        // OnMouse* API needs a collider). Then the nearest object from go up through its parents that has an
        // active IPointerClickHandler (Button, Toggle, EventTrigger) gets OnPointerClick.
        public static void Click(GameObject go)
        {
            if (go == null || !go.activeInHierarchy)
            {
                return;
            }
            if (HasCollider(go))
            {
                SendMouseMessage(go, "OnMouseDown");
                SendMouseMessage(go, "OnMouseUp");
            }
            var eventData = new PointerEventData();
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                IPointerClickHandler[] handlers = Handlers<IPointerClickHandler>(t.gameObject);
                if (handlers.Length > 0)
                {
                    foreach (IPointerClickHandler handler in handlers)
                    {
                        handler.OnPointerClick(eventData);
                    }
                    break;
                }
            }
        }

        // The pointer moves onto go: OnMouseEnter and OnMouseOver (with an enabled Collider2D), and
        // IPointerEnterHandler.OnPointerEnter on go and its parents.
        public static void PointerEnter(GameObject go)
        {
            if (go == null || !go.activeInHierarchy)
            {
                return;
            }
            if (HasCollider(go))
            {
                SendMouseMessage(go, "OnMouseEnter");
                SendMouseMessage(go, "OnMouseOver");
            }
            var eventData = new PointerEventData();
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                foreach (IPointerEnterHandler handler in Handlers<IPointerEnterHandler>(t.gameObject))
                {
                    handler.OnPointerEnter(eventData);
                }
            }
        }

        // The pointer leaves go: OnMouseExit (with an enabled Collider2D) and IPointerExitHandler.OnPointerExit on
        // go and its parents.
        public static void PointerExit(GameObject go)
        {
            if (go == null || !go.activeInHierarchy)
            {
                return;
            }
            if (HasCollider(go))
            {
                SendMouseMessage(go, "OnMouseExit");
            }
            var eventData = new PointerEventData();
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                foreach (IPointerExitHandler handler in Handlers<IPointerExitHandler>(t.gameObject))
                {
                    handler.OnPointerExit(eventData);
                }
            }
        }

        // Types text into an active, interactable field one character at a time: each goes through
        // onValidateInput ('\0' drops it) and each kept one raises onValueChanged.
        public static void Type(InputField field, string text)
        {
            if (field == null || !field.IsActive() || !field.IsInteractable())
            {
                return;
            }
            foreach (char c in text)
            {
                field.Append(c);
            }
        }

        private static bool HasCollider(GameObject go)
        {
            return Array.Exists(go.GetComponents<Collider2D>(), c => c.enabled);
        }

        // OnMouse* messages go to every script on the object (disabled ones too, as in Unity).
        private static void SendMouseMessage(GameObject go, string method)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            foreach (MonoBehaviour script in go.GetComponents<MonoBehaviour>())
            {
                SendMessageTo(script, method);
            }
        }

        // The components of go that implement T and are active and enabled (as Unity's ExecuteEvents requires).
        private static T[] Handlers<T>(GameObject go)
        {
            return Array.FindAll(go.GetComponents<T>(), h => !(h is Behaviour b) || b.isActiveAndEnabled);
        }
    }
}
