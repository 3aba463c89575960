/*
 * Holds an old and a new texture plus two flags, with no behaviour.
 */
using UnityEngine;

public class PrefabSpriteChanger : MonoBehaviour
{
    public Texture OldTexture;
    public Texture NewTexture;
    public bool Name;
    public bool Rect;
}
