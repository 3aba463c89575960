/*
 * Wraps one inventory slot made of a UI object, its icon image and its count text. setCount shows
 * the slot or empties it, and an emptied slot loses its icon and moves to the end of its parent's
 * children.
 */
using UnityEngine;
using UnityEngine.UI;

namespace game
{
  class InventoryObject 
  {
    private GameObject base_image;
    private Text count_text;
    private ParticleSystem flash;
    private Image icon_image;
    private int count;
    private Vector2 MaxImageSize;

    public bool IsThisImage(GameObject image) => image == this.base_image;

    public InventoryObject(GameObject _base_image, Vector2 maxImageSize)
    {
      this.base_image = _base_image;
      // Takes the second Image found under the base object as the icon, so the slot needs at least
      // two Images.
      this.icon_image = this.base_image.GetComponentsInChildren<Image>()[1];
      this.count_text = this.base_image.GetComponentInChildren<Text>();
      this.count = 0;
      this.MaxImageSize = maxImageSize;
      this.setIconSprite(null);
      this.base_image.SetActive(false);
    }

    public void setCount(int _count)
    {
      this.count = _count;
      if (this.count <= 0)
      {
        this.count = 0;
        this.base_image.SetActive(false);
        this.setIconSprite(null);
        // Making the emptied slot the last sibling keeps filled slots ahead of it in layout order.
        this.base_image.transform.SetAsLastSibling();
      }
      else
      {
        this.count_text.text = this.count.ToString();
        if (_count <= 0)
          return;
        this.base_image.SetActive(true);
      }
    }

    public Sprite getIconSprite() => this.icon_image.sprite == null ? null : this.icon_image.sprite;

    public void setIconSprite(Sprite _sprite)
    {
      this.icon_image.sprite = _sprite;
      this.icon_image.SetNativeSize();
      // The native size is clamped per axis, not scaled: a 120x40 sprite with a 64x64 limit
      // becomes 64x40.
      this.icon_image.rectTransform.sizeDelta = Vector2.Min(this.icon_image.rectTransform.sizeDelta, this.MaxImageSize);
    }

    public Vector2 getPosition() => this.base_image.transform.position;
  }
}
