/*
 * Editor-creatable asset holding a sprite array, listed in the menu as LevelDescription.
 */
using UnityEngine;

namespace game
{
    [CreateAssetMenu(fileName = "LevelDescription", menuName = "LevelDescription", order = 59)]
    public class LevelTask : ScriptableObject
    {
        [SerializeField] public Sprite[] Images;
    }
}
