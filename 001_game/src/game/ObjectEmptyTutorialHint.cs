/*
 * A tutorial hint that waits until its interactable object's use count is exactly zero, then hides
 * and starts the next hint.
 */
using UnityEngine;

namespace game
{
	public class ObjectEmptyTutorialHint : CTutorialHint {

		[SerializeField]
		Interactable.UseCounter InteractableObject;

		public override bool GoNextHint()
		{
			if (!isActive)
				return !NextHint || NextHint.GoNextHint();
			if (InteractableObject.UseCount != 0)
				return false;

			SelfShow(false);
			ChainStartNext();

			return true;
		}
	}
}
