/*
 * Worker controller needing several resources, with one NeedResourses entry per unit, so a sprite
 * listed twice needs two in stock.
 */
using System.Linq;
using UnityEngine;

namespace Interactable
{
    public class MultyResourseWorkerController: WorkerController
    {
        [SerializeField]
        private Sprite[] NeedResourses = new Sprite[0];
        
        [HideInInspector]
        private Sprite NeedResourse;

        protected override bool ResourceCheck()
        {
            // Returns true when something is missing: [a, a, b] fails if the level holds one a. An
            // empty list never fails.
            foreach (var resList in NeedResourses.GroupBy(r => r))
            {
                if (game.LevelController.Instance.GetResourceCount(resList.Key) < resList.Count())
                    return true;
            }

            return false;
        }

        protected override void ResourseSpend()
        {
            foreach (var r in NeedResourses)
                game.LevelController.Instance.AddResource(r, -1);
        }
    }
}
