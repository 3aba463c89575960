/*
 * When the profile value for key is positive, appends the sprites to the shared
 * ClientPlace.BonusRes list, and does so again on every call.
 */
using System.Collections.Generic;
using game;
using UnityEngine;

public class FoodUpgrade : MonoBehaviour, IUpgradable
{
    [SerializeField]
    private string key;
    [SerializeField]
    private Sprite[] sprites;

    public void Upgrade()
    {
        if (ProfileManager.GetProperty(key) > 0)
        {
            ClientPlace.BonusRes.AddRange(sprites);
        }
    }
}
