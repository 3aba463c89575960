/*
 * A tutorial hint tied to an interactable object, which may cap the object's MaxUseCount while
 * shown. It finishes once the object has been used, or used exactly TargetCount times when that is
 * nonzero. It then restores the saved cap.
 */
using UnityEngine;

namespace game
{
	//Подсказка будет выключена,когда объект будет монтирован
	public class ObjectWatchingTutorialHint : CTutorialHint
	{
		[SerializeField]
		int MaxTargetCount = -1;

		[SerializeField]
		Interactable.UseCounter InteractableObject;
		[SerializeField]
		int TargetCount;

		int oldMaxTargetCount;


		protected override void ChainStart()
		{
			oldMaxTargetCount = InteractableObject.MaxUseCount;
			// A MaxTargetCount of zero or less leaves the object's cap unchanged.
			if(MaxTargetCount >0)
				InteractableObject.MaxUseCount = MaxTargetCount;
			base.ChainStart();
		}



		public override bool GoNextHint()
		{
			if (!isActive)
				return !NextHint || NextHint.GoNextHint();
			if (InteractableObject.UseCount <= 0)
				return false;
			if (TargetCount !=0 && InteractableObject.UseCount != TargetCount)
				return false;

			SelfShow(false);
			InteractableObject.MaxUseCount = oldMaxTargetCount;
			ChainStartNext();

			return true;
		}
	}
}
