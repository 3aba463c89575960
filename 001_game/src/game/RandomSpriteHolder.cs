/*
 * On Start, shows one sprite picked at random from the list; the integer Random.Range excludes
 * Count, so the list must not be empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace game
{
    public class RandomSpriteHolder : MonoBehaviour
    {
        [SerializeField] private List<Sprite> sprites;

        private SpriteRenderer render;

        void Start()
        {
            render = GetComponent<SpriteRenderer>();
            render.sprite = sprites[Random.Range(0, sprites.Count)];
        }
    }
}
