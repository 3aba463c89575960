// Stand-in for Unity UI (UnityEngine.UI and UIBehaviour): the widgets keep their values and raise their events as
// Unity's do (Toggle and ToggleGroup, Slider, InputField validation, Dropdown, Button clicks); nothing is drawn and
// layout groups do not arrange their children.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField]
        private Color m_Color = Color.white;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        // Would size the rect to the sprite's pixels; nothing is drawn here, so the rect stays as it is.
        public virtual void SetNativeSize()
        {
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        [SerializeField]
        private string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }

        [field: SerializeField]
        public Font font { get; set; }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField]
        private float m_FillAmount = 1f;

        [field: SerializeField]
        public Sprite sprite { get; set; }

        [field: SerializeField]
        public bool useSpriteMesh { get; set; }

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField]
        private bool m_Interactable = true;

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        /// <summary>
        /// Only the component's own flag counts here. Unity also reports false when a parent
        /// CanvasGroup disallows interaction.
        /// </summary>
        public virtual bool IsInteractable() => m_Interactable;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField]
        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick;
            set => m_OnClick = value;
        }

        /// <summary>
        /// The pointer button in eventData is ignored, so any button clicks. Unity reacts only to
        /// the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                m_OnClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField]
        private ToggleGroup m_Group;

        [SerializeField]
        private bool m_IsOn;

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                m_Group = value;
                if (m_Group != null && m_IsOn && IsActive())
                {
                    m_Group.NotifyToggleOn(this);
                }
            }
        }

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }
                m_IsOn = value;
                // In an active group, turning on turns the others off; the last one on stays on unless the group
                // allows switching off.
                if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
                {
                    if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                    {
                        m_IsOn = true;
                        m_Group.NotifyToggleOn(this);
                    }
                }
                onValueChanged.Invoke(m_IsOn);
            }
        }

        /// <summary>
        /// As with Button, eventData is ignored here, while Unity toggles only on a left click.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [field: SerializeField]
        public bool allowSwitchOff { get; set; }

        // The active and enabled toggles that name this group.
        private List<Toggle> Members()
        {
            var members = new List<Toggle>();
            foreach (Toggle toggle in FindObjectsOfType<Toggle>())
            {
                if (toggle.group == this && toggle.IsActive())
                {
                    members.Add(toggle);
                }
            }
            return members;
        }

        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle other in Members())
            {
                if (other != toggle)
                {
                    other.isOn = false;
                }
            }
        }

        public bool AnyTogglesOn() => Members().Exists(t => t.isOn);
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        private float m_Value;

        [field: SerializeField]
        public float minValue { get; set; }

        [field: SerializeField]
        public float maxValue { get; set; } = 1f;

        [field: SerializeField]
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == m_Value)
                {
                    return;
                }
                m_Value = v;
                onValueChanged.Invoke(m_Value);
            }
        }
    }

    public class InputField : Selectable
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        private string m_Text = "";

        public OnValidateInput onValidateInput { get; set; }

        [field: SerializeField]
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        // As in Unity, a text set from code also goes char by char through onValidateInput.
        public string text
        {
            get => m_Text;
            // There is no character limit, line type or built-in character validation here, so a
            // value without onValidateInput is stored whole. Unity also strips null characters
            // and, for a single line, newlines and tabs, and truncates to the limit.
            set
            {
                if (m_Text == value)
                {
                    return;
                }
                value ??= "";
                if (onValidateInput != null)
                {
                    m_Text = "";
                    foreach (char input in value)
                    {
                        char c = onValidateInput(m_Text, m_Text.Length, input);
                        if (c != '\0')
                        {
                            m_Text += c;
                        }
                    }
                }
                else
                {
                    m_Text = value;
                }
                onValueChanged.Invoke(m_Text);
            }
        }

        // Focus for typing; there is no keyboard here, Host.Type types.
        public void ActivateInputField()
        {
        }

        // One typed character: validated, then appended.
        internal void Append(char input)
        {
            char c = onValidateInput != null ? onValidateInput(m_Text, m_Text.Length, input) : input;
            if (c == '\0')
            {
                return;
            }
            m_Text += c;
            onValueChanged.Invoke(m_Text);
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [Serializable]
        public class OptionData
        {
            public string text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        [SerializeField]
        private int m_Value;

        [field: SerializeField]
        public List<OptionData> options { get; set; } = new List<OptionData>();

        [field: SerializeField]
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                this.options.Add(new OptionData(option));
            }
        }

        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || options.Count == 0)
                {
                    return;
                }
                m_Value = Mathf.Clamp(value, 0, options.Count - 1);
                onValueChanged.Invoke(m_Value);
            }
        }
    }

    public class LayoutElement : UIBehaviour
    {
        [field: SerializeField]
        public float minWidth { get; set; } = -1f;

        [field: SerializeField]
        public float minHeight { get; set; } = -1f;
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [field: SerializeField]
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public class GridLayoutGroup : LayoutGroup
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
