/*
 * Shows one achievement tile. ParentStart must run first, because it picks the icon Image that the
 * other methods tint. SetFullTipText fills the named text children and turns the icon white when
 * the result is empty. The hover handlers leave a white icon alone and otherwise swap between two
 * tints.
 */
using UnityEngine;
using UnityEngine.UI;


namespace game
{
	public class Achivment : MonoBehaviour
	{
		Image self;
		Color startAlphaColor = new Color(0f, 0f, 0f, 40 / 255f);
		Color shadowColor = new Color(.6f, .6f, .6f);
		
		public void ParentStart(Sprite mainSprite)
		{
			// Index 1 is the second Image found in this object and its children, with index 0
			// being the first.
			self = gameObject.GetComponentsInChildren<Image>()[1];
			self.sprite = mainSprite;
			self.color = shadowColor;
		}

		internal void SetFullTipText(string tipText, string tipResult)
		{
			FindTextAndFill("text", tipText);
			FindTextAndFill("result", tipResult);
			if (string.IsNullOrEmpty(tipResult))
				self.color = Color.white;
		}

		void FindTextAndFill(string textName, string text)
		{

			var textObj = transform.Find(textName);
			if (!textObj)
				return;

			var CurrText = textObj.GetComponent<Text>();
			if (!CurrText)
				return;

			CurrText.text = text;
		}

		public void MouseOver()
		{
			if (self.color == Color.white)
				return;
			self.color = startAlphaColor;
			
		}

		public void MouseExit()
		{
			if (self.color == Color.white)
				return;

			self.color = shadowColor;
			
		}
	}

}
