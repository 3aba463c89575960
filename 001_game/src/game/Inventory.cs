/*
 * Holds a fixed number of single-item slots and the crafting table built from every CraftHolder.
 * Static calls go through the last enabled instance. ChangeInventoryObject either crafts a
 * combinable sprite onto a slot, clears a slot, or puts a plain sprite into the first empty slot;
 * with a count of zero it only tests the action. Cleared slots move to the end of the slot list,
 * which sets the order for later scans.
 */
using System.Collections.Generic;
using UnityEngine;

namespace game
{
    public class Inventory : MonoBehaviour
    {
        private Vector2 MaxImageSize = new Vector2(150f, 100f);

        [SerializeField]
        private int InventorySlots = 5;

        /// <summary>
        /// Recipes keyed by (slot sprite, added sprite); a null slot sprite marks a base craft that
        /// fills an empty slot.
        /// </summary>
        private Dictionary<SpritePairs, Sprite> Crafts =
            new Dictionary<SpritePairs, Sprite>(40);
        /// <summary>
        /// Used as a set of sprites that combine with slot contents; key and value are the same
        /// sprite.
        /// </summary>
        private Dictionary<Sprite, Sprite> AditionalSprites =
            new Dictionary<Sprite, Sprite>(40);

        private List<InventoryObject> inventoryObjects;
        [SerializeField]
        private GameObject InventoryPanel;
        [SerializeField]
        private GameObject SecondInventoryPanel;

        private static Inventory Instance;

        public void LevelStart()
        {
            CraftHolder[] holders = FindObjectsOfType<CraftHolder>();
            foreach (CraftHolder h in holders)
            {
                List<Sprite[]> triplets = h.GetAllCraftsTriplets();
                foreach (Sprite[] triplet in triplets)
                {
                    // Dictionary.Add throws if two triplets give the same pair.
                    Crafts.Add(new SpritePairs(triplet[0], triplet[1]), triplet[2]);
                    if (!AditionalSprites.ContainsKey(triplet[1]))
                    {
                        AditionalSprites.Add(triplet[1], triplet[1]);
                    }
                }
            }
        }

        private void OnEnable()
        {
            Instance = this;
            // With the big UI, the second panel replaces the first; only its first InventorySlots
            // children become slots and the rest are hidden.
            if (GameController.isBigUi)
            {
                InventoryPanel = SecondInventoryPanel;
            }
            inventoryObjects = new List<InventoryObject>(InventorySlots);
            for (int i = 0; i < InventoryPanel.transform.childCount; i++)
            {
                GameObject image = InventoryPanel.transform.GetChild(i).gameObject;
                if (i < InventorySlots)
                {
                    inventoryObjects.Add(new InventoryObject(image, MaxImageSize));
                }
                else
                {
                    image.SetActive(false);
                }
            }
        }

        internal static int GetResourceCount(Sprite resourse)
        {
            if (Instance == null)
                return 0;
            if (resourse == null)
            {
                return 0;
            }
            // Returns 1 if any slot shows the sprite, so the result never exceeds 1.
            for (int i = 0; i < Instance.inventoryObjects.Count; i++)
            {
                if (Instance.inventoryObjects[i].getIconSprite() == resourse)
                {
                    return 1;
                }
            }
            return 0;
        }

        public static bool ChangeInventoryObject(Sprite resourse, int _count)
        {
            if (Instance == null)
                return false;
            if (resourse == null)
            {
                return false;
            }
            // Combinable sprites never go into a free slot directly: the first slot, in list
            // order, whose sprite pairs with the resource becomes the craft result, and an empty
            // slot matches a base recipe through its null sprite. A _count of 0 only reports
            // whether this would succeed.
            if (_count >= 0 &&
                Instance.AditionalSprites.ContainsKey(resourse))
            {
                for (int i = 0; i < Instance.inventoryObjects.Count; i++)
                {
                    InventoryObject iO = Instance.inventoryObjects[i];
                    SpritePairs pairs = new SpritePairs(iO.getIconSprite(), resourse);
                    if (Instance.Crafts.ContainsKey(pairs))
                    {
                        if (_count > 0)
                        {
                            iO.setCount(1);
                            iO.setIconSprite(Instance.Crafts[pairs]);
                            AwardController.Instance.AddProgress(iO.getIconSprite());
                        }
                        return true;
                    }
                }
                return false;
            }
            // Clears the first slot holding the sprite and moves it to the end of the list, so the
            // remaining filled slots are scanned first.
            if (_count < 0)
            {
                for (int i = 0; i < Instance.inventoryObjects.Count; i++)
                {
                    InventoryObject iO = Instance.inventoryObjects[i];
                    if (iO.getIconSprite() == resourse)
                    {
                        iO.setCount(0);
                        Instance.inventoryObjects.Remove(iO);
                        Instance.inventoryObjects.Add(iO);
                        return true;
                    }
                }
                return false;
            }
            // Plain resources fill the first empty slot; false means every slot is occupied.
            for (int i = 0; i < Instance.inventoryObjects.Count; i++)
            {
                InventoryObject iO = Instance.inventoryObjects[i];
                if (iO.getIconSprite() == null)
                {
                    if (_count > 0)
                    {
                        iO.setIconSprite(resourse);
                        iO.setCount(1);
                        AwardController.Instance.AddProgress(iO.getIconSprite());
                    }
                    return true;
                }
            }
            return false;
        }

        public static bool IsRemovable = false;
        public void RemoveIUResource(GameObject image)
        {
            if (!IsRemovable)
            {
                return;
            }
            // Works only while IsRemovable is set; the slot is cleared and moved to the end, as
            // with a negative change.
            InventoryObject iO = inventoryObjects.Find(o => o.IsThisImage(image));
            if (iO == null)
            {
                return;
            }
            CSoundManager.ButtonClick();
            GameObject gO = new GameObject("ItemRemoveAnimator_" + iO.getIconSprite().name);
            gO.AddComponent<ItemRemoveAnimator>().Animate(iO.getIconSprite(), iO.getPosition());
            iO.setCount(0);
            Instance.inventoryObjects.Remove(iO);
            Instance.inventoryObjects.Add(iO);
        }
    }
        
    /// <summary>
    /// Default struct equality compares both fields, so (A, B) and (B, A) are different keys.
    /// </summary>
    struct SpritePairs
    {
        public Sprite Current;
        public Sprite Aditional;

        public SpritePairs(Sprite _current, Sprite _aditional)
        {
            this.Current = _current;
            this.Aditional = _aditional;
        }
    }
}
