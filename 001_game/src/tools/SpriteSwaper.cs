/*
 * Declares a MonoBehaviour that adds no fields or behavior of its own.
 */
using UnityEngine;

namespace tools
{
    public class SpriteSwaper : MonoBehaviour
    {
    }
}
