/*
 * Editor-creatable asset describing one award by its key, resource name, needed count and sprite.
 */
using UnityEngine;

namespace game
{
    [CreateAssetMenu(fileName = "AwardItem", menuName = "AwardItem", order = 58)]
    public class AwardItem : ScriptableObject
    {
        [SerializeField] public string Key;
        [SerializeField] public string Resource;
        [SerializeField] public int NeedCount;
        [SerializeField] public Sprite Image;
    }
}
