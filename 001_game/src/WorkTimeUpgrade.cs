/*
 * When the profile value for key is positive, passes both configured times to the
 * WorkerController, which must be on this same GameObject.
 */
using game;
using UnityEngine;

public class WorkTimeUpgrade : MonoBehaviour, IUpgradable
{
    [SerializeField]
    private string key;
    [SerializeField]
    private float preWorkTime;
    [SerializeField]
    private float workTime;

    public void Upgrade()
    {
        if (ProfileManager.GetProperty(key) > 0)
        {
            GetComponent<Interactable.WorkerController>().SetWorkTime(preWorkTime, workTime);
        }
    }
}
