/*
 * When the profile value for key is positive, gives every ProcessTimer among the active children
 * the same warming-up, steady and cool-down durations, each ten by default.
 */
using game;
using Interactable;
using UnityEngine;

public class WorkingTimerUpgrade : MonoBehaviour, IUpgradable
{
    [SerializeField]
    private float warmingUpTime = 10f;
    [SerializeField]
    private float steadyTime = 10f;
    [SerializeField]
    private float coolDownTime = 10f;

    [SerializeField]
    private string key;

    private ProcessTimer[] processTimers;

    public void Upgrade()
    {
        processTimers = GetComponentsInChildren<ProcessTimer>();
        if (ProfileManager.GetProperty(key) > 0)
        {
            foreach (var timer in processTimers)
            {
                timer.SetTimeToStates(warmingUpTime, steadyTime, coolDownTime);
            }
        }
    }
}
