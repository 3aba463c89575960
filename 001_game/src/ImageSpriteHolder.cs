/*
 * Shows one sprite from a fixed list on the Image, with the index clamped into range: -3 gives 0,
 * and 9 with five sprites gives 4.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageSpriteHolder : MonoBehaviour
{
    private Image self;

    [SerializeField]
    private Sprite[] Sprites;

    void Awake()
    {
        self = GetComponent<Image>();
    }

    public void SetImage(int index)
    {
        if(index < 0)
        {
            index = 0;
        }
        if(index >= Sprites.Length)
        {
            index = Sprites.Length - 1;
        }
        self.sprite = Sprites[index];
    }
}
