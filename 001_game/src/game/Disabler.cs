/*
 * Deactivates the object when the flag's active state equals IsFlagActive. With IsFlagActive
 * false, the object survives only where the flag is active.
 */
using UnityEngine;

namespace game
{
	public class Disabler : MonoBehaviour
	{
		[SerializeField]
		protected bool IsFlagActive;

		protected void TryDisable(BUILDS_TYPE flag)
		{
			if (GameController.IsTypeActive(flag) == IsFlagActive) 
				gameObject.SetActive(false);
		}
	}
}
