/*
 * Keeps the child UseCounters mutually exclusive: while one has uses left, the others are locked
 * and lose their colliders, and once all are empty every one is unlocked and the BG child is
 * shown. Every counter needs a Collider2D.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Interactable
{
    public class IsotopControler : MonoBehaviour
    {
        List<UseCounter> Isotops = new List<UseCounter>();
        GameObject BgSpaceHolder;

        System.Collections.IEnumerator Start()
        {
            Isotops.AddRange(GetComponentsInChildren<UseCounter>(true));
            Isotops.ForEach(i => i.UseCountChange.Add(OnIsotopCountChange));

            BgSpaceHolder = transform.Find("BG")?.gameObject;
            yield return null;
            if (BgSpaceHolder != null)
            {
                BgSpaceHolder.SetActive(true);
            }
        }

        /// <summary>
        /// Guards against re-entry, so a count change raised while the updates below run is ignored
        /// instead of recursing.
        /// </summary>
        bool IsReact = false;
        void OnIsotopCountChange()
        {
            if (IsReact)
                return;

            IsReact = true;
            // Picks the first counter in child order that has uses left; for example, counts 0, 2,
            // 0 select the second one.
            var activeIsotop = Isotops.FirstOrDefault(i => i.UseCount > 0);

            if (BgSpaceHolder != null)
                BgSpaceHolder.SetActive(activeIsotop == null);
            Debug.Log(name + " isotop change " + (activeIsotop == null ? "empty" : activeIsotop.ToString()));

            if (activeIsotop == null)//open all
            {
                Isotops.ForEach(i => i.MaxUseCount = System.Math.Abs(i.MaxUseCount));
                Isotops.ForEach(i => i.GetComponent<Collider2D>().enabled = true);
            }
            else// disable all except activeIsotop
            {
                Isotops.ForEach(i =>
                {
                    if (i != activeIsotop)
                        i.MaxUseCount = -System.Math.Abs(i.MaxUseCount);
                });
                Isotops.ForEach(i => i.GetComponent<Collider2D>().enabled = i == activeIsotop);
            }
            IsReact = false;
        }
    }
}
