/*
 * Use counter whose click collider follows the end-of-craft sprite and whose timer restarts on
 * every activation attempt. The collider is re-evaluated both when the count is set and before
 * uses are added.
 */
using System;
using System.Linq;
using UnityEngine;

public class ContinualFlagUseCounter : Interactable.FlagUseCounter
{
    /// <summary>
    /// исправляет костыль родителя
    /// </summary>
    protected override void UseCountSet(int count)
    {
        int oldUseCount = _useCount;
        // Clamps to 0..MaxUseCount, e.g. 7 with a maximum of 5 gives 5, and listeners run only
        // when the stored value actually changes.
        _useCount = Math.Max(0, Math.Min(count, MaxUseCount));
        if (_useCount != oldUseCount)
        {
            UseCountChange.ForEach(c => c());
        }

        // The collider is touched only while an end-of-craft sprite is shown.
        if (EndCraftSprites.Contains(AnimatedSpriteRenderer.sprite))
        {
            ClickCollider.enabled = IsReady();
        }
    }

    public override bool AddUseCount(int add)
    {
        // Set before the base add, from the sprite shown at that moment.
        ClickCollider.enabled = EndCraftSprites.Contains(AnimatedSpriteRenderer.sprite);

        return base.AddUseCount(add);
    }

    protected override void TryToActivateTimer()
    {
        if (processTimer)
        {
            processTimer.RestartTimer();
        }
    }

    protected override bool TimerIsUnableToUse()
    {
        // Blocks use only during cool-down; with no timer it never blocks.
        return processTimer && processTimer.State == Interactable.ProcessTimerState.COOL_DOWN;
    }
}
