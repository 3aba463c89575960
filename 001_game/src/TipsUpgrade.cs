/*
 * When the profile value for key is positive, gives every ClientPlace among the active children
 * the fixed bonusTips amount, whatever the level above zero.
 */
using game;
using UnityEngine;

public class TipsUpgrade : MonoBehaviour, IUpgradable
{
    [SerializeField]
    int bonusTip = 5;

    [SerializeField]
    private string key;

    private ClientPlace[] clientPlaces;

    public void Upgrade()
    {
        clientPlaces = GetComponentsInChildren<ClientPlace>();
        if (ProfileManager.GetProperty(key) > 0)
        {
            foreach (var place in clientPlaces)
            {
                place.bonusTips = bonusTip;
            }
        }
    }
}
