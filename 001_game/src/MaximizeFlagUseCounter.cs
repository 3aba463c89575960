/*
 * Keeps only the last non-null end-of-craft sprite as MaxSprite and clears the entries before it.
 * Any output resource other than MaxSprite is passed on as null.
 */
using UnityEngine;

class MaximizeFlagUseCounter : Interactable.FlagUseCounter
{
    private Sprite MaxSprite;
   
        protected override void AddExistResourse()
    {
        int i = EndCraftSprites.Length - 1;
        for (; i >= 0; i--)
        {
            if (EndCraftSprites[i] != null)
            {
                MaxSprite = EndCraftSprites[i];
                break;
            }
        }

        // Starts one slot below MaxSprite. With [A, null, B], MaxSprite is B and A is cleared; if
        // every entry is null, i is -1 and nothing runs.
        for (i--; i >= 0; i--)
        {
            EndCraftSprites[i] = null;
        }
        base.AddExistResourse();
    }

    protected override void TrySetOutputResourse(Sprite res, int count)
    {
        if(MaxSprite != res)
        {
            res = null;
        }
        base.TrySetOutputResourse(res, count);
    }
}
