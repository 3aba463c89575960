/*
 * Holds the head of a tutorial hint chain. ShowNextHint queues a request, and each frame Update
 * spends queued requests on the chain. It stops when the current hint's condition doesn't hold
 * yet.
 */
using UnityEngine;

namespace game
{
	// Управление показом подсказок на игровом уровне
	public class CTutorialControl : MonoBehaviour
	{
		Canvas _canvas;
		Panel InterfacePanel;

		
		CTutorialHint FirstHint;
		private int ActivateNextHint;
		public bool isPanelTutorial
		{
			get;
			set;
		}

		void OnValidate()
		{
			this.GetComponent<Canvas>().worldCamera = GameObject.FindGameObjectsWithTag("MainCamera")[0].GetComponent<Camera>();
		}
		
		private void Awake()
		{
			FirstHint = GetComponentInChildren<CTutorialHint>();
			
		}

		void Start()
		{
			if(ProfileManager.GetCommonProperty("isShowHint")==0)
			{
				FirstHint.SetChainParent();
				// This large negative count keeps ShowNextHint's increments from ever making it
				// positive, so the chain never advances while hints are off.
				ActivateNextHint = int.MinValue/2;
				transform.GetChild(0).gameObject.SetActive(false);
			}
			_canvas = gameObject.GetComponent<Canvas>();
			InterfacePanel = LevelController.Instance.transform.Find("InterfacePanel").GetComponent<Panel>();
		}

		void Update()
		{
			// The hint canvas uses sorting order 2 only while the interface panel is current,
			// meaning it has no child panel open.
			_canvas.sortingOrder = InterfacePanel.IsCurrent ? 2 : 0;

			while (ActivateNextHint > 0 )
				if (FirstHint.GoNextHint())
					ActivateNextHint--;
				else
					break;
		}

		public void ShowNextHint()
		{
			ActivateNextHint++;
		}
	}
}
