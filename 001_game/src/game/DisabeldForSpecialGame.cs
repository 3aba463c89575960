/*
 * Awake-time switches that hide their object depending on the build. The Disabler subclasses share
 * the rule in TryDisable, each with its own BUILDS_TYPE, while DisableIfCE checks collector mode
 * directly.
 */
using UnityEngine;

namespace game
{
	// если это CE, убиваем объект
	public class DisableIfCE : MonoBehaviour
	{
		void Awake()
		{
			if(GameController.isCollectorMode)
				this.gameObject.SetActive(false);
		}
	}

	public class DisableIfNotBuy : Disabler
	{
		void Awake()
		{
			TryDisable(BUILDS_TYPE.NEED_TO_BUY);
		}
	}
	
    public class DisableIfNotCE : Disabler
    {
        void Awake()
        {
            TryDisable(BUILDS_TYPE.COLLECTION);
        }
    }
    public class DisableIfNotGH : Disabler
    {   
        void Awake()
        {
            TryDisable(BUILDS_TYPE.PELLANO);
        }
    }
}
