using UnityEngine;

namespace game
{
	public class TutorialOffDestroy:MonoBehaviour
	{	void Start()
		{	
			// With hints switched off, the whole object is removed rather than only this
			// component.
			if(ProfileManager.GetCommonProperty("isShowHint")==0) // если выключено отображение подсказок, убираем иконку   
			{
				Destroy(this.gameObject);
				return;
			}
		}
	}
}
