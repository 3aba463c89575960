/*
 * Stands in as GhController's level-event handler before Initialize. Tracking and promotion calls
 * do nothing, while callbacks the game waits on still run: a rewarded video grants its reward at
 * once, moving to the next scene continues immediately, and the between-levels check ends without
 * yielding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using obrario;
using UnityEngine;
using Object = UnityEngine.Object;

namespace drateNex
{
    internal class VoidLevelEventsIntreface : ILevelEventsIntreface
    {
        public void OnLevelStartEvent()
        {
        }

        public void OnEndLevelEvent(bool isHeartCollected, int starCount, int score)
        {
        }

        public void ShowRewardedVideo(int levelNumber, System.Action revardCallback)
        {
            revardCallback();
        }

        public void OnMoveToNextScene(Action OnEnd)
        {
            OnEnd();
        }

        public IEnumerator BetweenLevelsCheck()
        {
            yield break;
        }

        public void PromotionMapSceneEnforce()
        {
        }

        public void PromotionMainMenuEnforce()
        {
        }
    }
}
