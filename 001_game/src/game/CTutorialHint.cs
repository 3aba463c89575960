/*
 * Hints form a linked chain through NextHint. Awake marks each successor as inactive, so only
 * hints that no other hint points to show themselves in Start. GoNextHint is called on the head
 * and walks past inactive hints to the shown one, which hides and shows its successor once its
 * condition holds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace game
{
	// Для оптимизации здесь происходит обновление состояния в порядке перебора в цепочке
	public class CTutorialHint : MonoBehaviour
	{
		private delegate void SimpleDelegate();
		[SerializeField]
		protected CTutorialHint NextHint;
		[SerializeField]
		Sprite NeedToEnd;

		protected bool isActive = true;

		void Awake()
		{
			if (NextHint)
				NextHint.SetChainParent();
		}

		public void SetChainParent()
		{
			isActive = false;
		}

		void Start()
		{
			SelfShow(isActive);
		}

		protected void ChainStartNext()
		{
			if (NextHint)
				NextHint.ChainStart();
		}
		protected virtual void ChainStart()
		{
			SelfShow(true);

			if (NextHint == null )
				StartCoroutine(AutoSelfHide());
		}
		IEnumerator AutoSelfHide()
		{
			// The last hint hides itself after ten seconds even if nothing else advances the
			// chain.
			yield return new WaitForSeconds(10);
			GoNextHint();
		}
		protected void SelfShow(bool isOn)
		{
			gameObject.SetActive(isOn);
			isActive = isOn;
		}
		

		public virtual bool GoNextHint()
		{
			if (!isActive)
				return !NextHint || NextHint.GoNextHint();

			// A hint with NeedToEnd stays up until the level has at least one of that resource.
			if (NeedToEnd != null && LevelController.Instance.GetResourceCount(NeedToEnd) <= 0)
				return false;
			SelfShow(false);
			ChainStartNext();
			
			return true;
		}
	}
}
