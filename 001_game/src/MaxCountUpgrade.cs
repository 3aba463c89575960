/*
 * When the profile value for key is positive, sets the same MaxUseCount on every UseCounter among
 * the active children, which replaces their old limit instead of adding to it.
 */
using game;
using UnityEngine;
using Interactable;

public class MaxCountUpgrade : MonoBehaviour, IUpgradable
{
    [SerializeField]
    private string key;
    [SerializeField]
    private int maxUseCount;

    public void Upgrade()
    {
        var useCounters = GetComponentsInChildren<UseCounter>();
        if (ProfileManager.GetProperty(key) > 0)
        {
            foreach (var place in useCounters)
            {
                place.MaxUseCount = maxUseCount;
            }
        }
    }

}
