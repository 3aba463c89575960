/*
 * UI panels arranged through Parent links. A panel is current when it is active and none of its
 * children is open. Opening a child moves button interactivity from parent to child, and closing
 * it moves interactivity back. Panels without a Parent are roots, which neither Close nor Esc ever
 * closes.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace game
{
	public class Panel : MonoBehaviour
	{
		public bool IsIgnoreEsc;
		public GameObject ButtonHolder;
		public	bool	IsActive;

		bool _isChildActive;

		static float escIgnoreTime;

		[SerializeField]
		Panel Parent;

		[HideInInspector]
		public UnityEvent SetCustomButtonInteraction = new UnityEvent();
		
		Button[] _selfButtons;

		public bool DisableOnClose = true;
		
		public bool IsCurrent
		{
			get { return IsActive && !_isChildActive; }
		}

		void Awake()
		{
			// A panel that stays visible when closed (DisableOnClose false) starts out not counted
			// as active.
			IsActive = gameObject.activeSelf && DisableOnClose;
			_isChildActive = false;
			_selfButtons = ButtonHolder ? ButtonHolder.GetComponentsInChildren<Button>() : gameObject.GetComponentsInChildren<Button>();
			
			if (_selfButtons == null)
				_selfButtons = new Button[0];
		}

		void Update()
		{
			if (Parent == null || !IsCurrent || IsIgnoreEsc)
				return;
				
			// This static timestamp is shared by all panels. When Esc closes a child, its parent
			// becomes current in the same frame, and this check stops that key press from closing
			// the parent too.
			if (escIgnoreTime == Time.unscaledTime)
				return;
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				escIgnoreTime = Time.unscaledTime;
				Close();
			}
		}
		public void Open()
		{
			if (Parent != null && !Parent.IsCurrent)
				return;

			if (Parent != null)
			{
				Parent._isChildActive = true;
				Parent.SetSelfButtonInteraction(false);
			}

			SetSelfButtonInteraction(true);
			gameObject.SetActive(true);
			IsActive = true;

		}

		public void Close()
		{
			if(!IsCurrent || (Parent==null))return;

			IsActive = false;
			gameObject.SetActive(!DisableOnClose);
			SetSelfButtonInteraction(false);
			if (Parent != null)
			{
				Parent._isChildActive = false;
				Parent.SetSelfButtonInteraction(true);
				Parent.IsActive = true;
				Parent.gameObject.SetActive(Parent.IsActive);
			}

		}

		void SetSelfButtonInteraction(bool isOn)
		{
			// Open can reach here on an inactive panel whose Awake hasn't run, so Awake is called
			// to fill the button list.
			if (_selfButtons == null)
				Awake();

			// Buttons destroyed since Awake compare as false and are skipped.
			foreach (var selfButton in _selfButtons.Where(b => b))
			{
				selfButton.interactable = isOn;
			}

			if (isOn)
				SetCustomButtonInteraction.Invoke();
		}
	}


}
