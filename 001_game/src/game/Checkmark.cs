/*
 * Shows a counter as a row of child objects: Init collects the children once, and Add or Remove
 * move the count, which activates exactly the first count children in their order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace game
{
  public class Checkmark : MonoBehaviour
  {
    private List<GameObject> childs = new List<GameObject>();
    private int count;

    public void Init()
    {
      if (childs.Count > 0) return;
      for (int i = 0; i < this.gameObject.transform.childCount; i++)
      {
        this.childs.Add(transform.GetChild(i).gameObject);
      }
      ChangeCount(0);
    }

    /// <summary>
    /// The count is clamped at zero but not above, so with three children a count of 5 shows all
    /// three and takes three Removes before one hides.
    /// </summary>
    private void ChangeCount(int delta)
    {
      count += delta;
      count = Mathf.Max(0, count);
      for (int i = 0; i < childs.Count; i++)
      {
        childs[i].SetActive(count > i);
      }
    }

    public void Add()
    {
      ChangeCount(1);
    }

    public void Remove()
    {
      ChangeCount(-1);
    }
  }
}
