/*
 * Sets each active child ClientPlace's timeScaleMultiplyer to the configured factor raised to the
 * upgrade level for key, so 0.9 at level 3 gives 0.729. A level of zero or below leaves them
 * unchanged.
 */
using game;
using UnityEngine;

public class WaitTimeUpgrade : MonoBehaviour, IUpgradable
{
    [SerializeField]
    private string key;

    private ClientPlace[] clientPlaces;

    [SerializeField]
    private float timeScaleMultiplyer = 0.9f;

    public void Upgrade()
    {
        var upgradeLevel = ProfileManager.GetProperty(key);
        if (upgradeLevel > 0)
        {
            clientPlaces = GetComponentsInChildren<ClientPlace>();
            foreach (var place in clientPlaces)
            {
                place.timeScaleMultiplyer = Mathf.Pow(  timeScaleMultiplyer, upgradeLevel);
            }
        }
    }
}
