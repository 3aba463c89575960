/*
 * On Start, sets the logo image by platform. Desktop players and editors read a PNG from
 * StreamingAssets, iOS and Android load a sprite from Resources, and any other platform keeps the
 * existing sprite.
 */
using drateNex;
using UnityEngine;
using UnityEngine.UI;

namespace game
{
	public class CLogoChange : MonoBehaviour
	{
		void Start()
		{
			switch (Application.platform)
			{
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsEditor:
					LoadFromStreamingAssets();
					break;
				case RuntimePlatform.IPhonePlayer:
				case RuntimePlatform.Android:
					LoadFromResources();
					break;
			}

		}
		void LoadFromResources()
		{
			string s = TextReplaceController.GetLastOrDefaultLanguage();

			var thisImage = GetComponent<Image>();

			// For example, language "de" in a collection build asks for "Logos/logo_de_ce", and if
			// that sprite is missing the English logo is used.
			if (GameController.IsTypeActive(BUILDS_TYPE.COLLECTION))
				s += "_ce";

			thisImage.sprite = Resources.Load<Sprite>("Logos/logo_" + s) ??
								Resources.Load<Sprite>("Logos/logo_en");

			thisImage.SetNativeSize();
				
		}
		void LoadFromStreamingAssets()
		{
			var path = Application.streamingAssetsPath + "/Logos/logo.png";
			var thisImage = GetComponent<Image>();
			thisImage.sprite = CommonIncludes.LoadNewSprite(path,thisImage.sprite,100f,false);
			thisImage.SetNativeSize();
		}
	}
}
