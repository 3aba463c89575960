/*
 * Adds one delta of uses at once, then runs the base cycle with one fewer round.
 */
using System.Collections;

public class InstantUseRegenerator : Interactable.UseRegenerator
{
    protected override IEnumerator LiveCicle(int count)
    {
        _useCounter.AddUseCount(deltaSize);
        count--;
        return base.LiveCicle(count);
    }
}
