using UnityEngine;

namespace tools
{
    /// <summary>
    /// Has no members in this file.
    /// </summary>
    public class SpriteSwaper : MonoBehaviour
    {
    }
}
