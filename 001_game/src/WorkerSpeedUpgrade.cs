/*
 * When the profile value for key is positive, sets the speed through the Worker type itself and
 * not through any single instance.
 */
using game;
using UnityEngine;

public class WorkerSpeedUpgrade : MonoBehaviour, IUpgradable
{
    [SerializeField]
    private string key;

    [SerializeField]
    private float speed = 10f;
    public void Upgrade()
    {
        if (ProfileManager.GetProperty(key) > 0)
        {
            Worker.SetSpeed(speed);
        }
    }

}
