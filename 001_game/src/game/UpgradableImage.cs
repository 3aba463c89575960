/*
 * Sets a SpriteRenderer's sprite from an upgrade level read from the profile property named by
 * UpgradeName. Slot 0 falls back to the renderer's own sprite, and non-simple renderers keep their
 * captured size. It can also shift the "main_image" ancestor 1000 units along z and back.
 */
using UnityEngine;

namespace game
{
	public class UpgradableImage : MonoBehaviour
	{
		[SerializeField]
		string UpgradeName;

		[SerializeField]
		Sprite[] Sprites;

		SpriteRenderer spriteRenderer;
		Vector2 SpriteSize;

		void OnEnable()
		{
			spriteRenderer = GetComponent<SpriteRenderer>();

			// Size is captured only on the first enable, so later swaps keep the original
			// dimensions.
			if (SpriteSize == Vector2.zero)
			{
				SpriteSize = spriteRenderer.size;
			}

			if (Sprites[0] == null)
			{
				Sprites[0] = spriteRenderer.sprite;
			}

			SetCurrentSprite();
		}

		private void SetCurrentSprite()
		{
			if (spriteRenderer == null)
				return;
			int level = ProfileManager.GetProperty(UpgradeName);
			// An out-of-range level is logged and shows the last sprite.
			if (level >= Sprites.Length)
			{
				Debug.LogError(string.Format("UpgradableImage {0} {1}", name, level));
				level = Sprites.Length - 1;
			}
			spriteRenderer.sprite = Sprites[level];
			// Only sliced and tiled modes use size, so simple renderers are left alone.
			if (spriteRenderer.drawMode != SpriteDrawMode.Simple)
			{
				spriteRenderer.size = SpriteSize;
			}
		}


		public void OffSprite()
		{
			if (Sprites.Length == 0)
				return;
			spriteRenderer = GetComponent<SpriteRenderer>();
			if (Sprites[0] == null)
			{
				Sprites[0] = spriteRenderer.sprite;
			}
			// Unlike OnEnable, this re-captures the size on every call.
			SpriteSize = spriteRenderer.size;

			SetCurrentSprite();
		}

		/// <summary>
		/// Only notifications for this object's own upgrade name change the sprite.
		/// </summary>
		public void OnSprite(string name)
		{
			if (Sprites.Length == 0)
				return;

			if (name != UpgradeName)
				return;

			SetCurrentSprite();
		}

		/// <summary>
		/// Walks up the parents to the first one named "main_image", falling back to this object's
		/// own transform at the root.
		/// </summary>
		private Transform GetMainImage ()
		{
			Transform check = transform;
			while (check.name != "main_image")
			{
				if (check.parent == null)
					return transform;

				check = check.parent;
			}
			return check;
		}

		internal void MoveToCamera()
		{

			Transform mainImage = GetMainImage();
			// Only a world z at or below -500 is shifted, e.g. -800 becomes 200.
			if (mainImage.position.z > -500)
				return;

			mainImage.position +=  Vector3.forward * 1000;

		}

		internal void MoveRevert()
		{
			Transform mainImage = GetMainImage();
			// The revert tests local z but shifts world position.
			if (mainImage.localPosition.z < 500)
				return;

			mainImage.position -= Vector3.forward * 1000;

		}
	}
}
