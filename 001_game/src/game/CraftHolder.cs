/*
 * Builds crafting recipes from sprite names. The part of a craft sprite's name before '_' is a
 * string of resource digits. A recipe pairs a first-slot craft whose name lacks one digit with the
 * resource for that digit, or pairs an empty slot with a single resource. The result is a list of
 * triplets {first slot, added resource, result}. Craft sprites that match no recipe are nulled in
 * AllCraftSprites, and matched ones are registered with LevelController; Inventory.LevelStart
 * turns the triplets into its recipe table.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace game
{
    public class CraftHolder : MonoBehaviour
    {
        [SerializeField]
        private Sprite[] StartResourses = new Sprite[1];
        [SerializeField]
        private Sprite[] CommonResourses = new Sprite[3];
        [SerializeField]
        private Sprite[] EndResourses = new Sprite[0];

        [SerializeField]
        private Sprite[] AllCraftSprites;

        public List<Sprite[]> GetAllCraftsTriplets()
        {
            CheckExistResourses(StartResourses);
            CheckExistResourses(CommonResourses);
            CheckExistResourses(EndResourses);
            // Highest resource digit as a char: with 1 start, 3 common and 0 end resources it is
            // '4'. Candidates below begin at '1' + StartResourses.Length, and digit d maps to
            // GetResourse(d − 1).
            char MaxResourseIndex = (char)(StartResourses.Length + CommonResourses.Length + EndResourses.Length + (int)'0');
            List<Sprite[]> triplets = new List<Sprite[]>();
            StringBuilder nameBuilder = new StringBuilder();
            for (int i = 0; i < AllCraftSprites.Length; i++)
            {
                Sprite sprite = AllCraftSprites[i];
                bool isChange = false;
                // A single character before '_' marks a base craft with no first slot: a name
                // starting "2_" uses GetResourse(1).
                if (sprite.name[1] == '_')
                {
                    char pairSpriteIndex = sprite.name[0];
                    Sprite pair = GetResourse(pairSpriteIndex - 49);
                    if (pair != null)
                    {
                        triplets.Add(new Sprite[] { null, pair, sprite });
                        isChange = true;
                    }
                }
                else
                {
                    char startResourceIndex = (char)(StartResourses.Length + 49);
                    int FirstResourceIndex = sprite.name[sprite.name.IndexOf('_') - 1] - 49;
                    // Candidates start at the first common resource, or at the last digit before
                    // '_' when that digit names an end resource.
                    if (FirstResourceIndex >= StartResourses.Length + CommonResourses.Length)
                    {
                        startResourceIndex = (char)(FirstResourceIndex + 49);
                    }
                    while (startResourceIndex <= MaxResourseIndex)
                    {
                        nameBuilder.Clear();
                        nameBuilder.Append(sprite.name.Split('_')[0]);
                        // Trace for "12_x" with 1 start and 3 common resources: candidate '2'
                        // leaves "1", so a sprite named "1_…" becomes the first slot and
                        // GetResourse(1) the second; '3' and '4' are absent from "12".
                        int index = FindFirst(nameBuilder, startResourceIndex);
                        if (index >= 0)
                        {
                            nameBuilder.Remove(index, 1);
                            string resName = nameBuilder.ToString();
                            // Sprites nulled earlier in this loop can no longer serve as a first
                            // slot, so array order decides which recipes survive.
                            Sprite FirstSlot = AllCraftSprites.FirstOrDefault(s => 
                            (s != null) && 
                            (s.name.Split('_')[0] == resName));
                            if (FirstSlot != null)
                            {
                                Sprite SecondSlot = GetResourse(startResourceIndex - 49);
                                if (SecondSlot != null)
                                {
                                    triplets.Add(new Sprite[] { FirstSlot, SecondSlot, sprite });
                                    isChange = true;
                                }
                            }
                        }
                        startResourceIndex++;
                    }
                }
                // Kept sprites are registered so that later IsExistResourse checks accept them.
                if (!isChange)
                {
                    AllCraftSprites[i] = null;
                }
                else
                {
                    LevelController.Instance.AddExistResourse(AllCraftSprites[i]);
                }
            }
            return triplets;
        }

        private int FindFirst(StringBuilder nameBuilder, char c)
        {
            for (int i = 0; i < nameBuilder.Length; i++)
            {
                if (nameBuilder[i] == c)
                {
                    return i;
                }
            }
            return -1;
        }

        private Sprite GetResourse(int index)
        {
            if (StartResourses.Length > index) return StartResourses[index];
            index -= StartResourses.Length;
            if (CommonResourses.Length > index) return CommonResourses[index];
            index -= CommonResourses.Length;
            if (EndResourses.Length > index) return EndResourses[index];
            return null;
        }

        /// <summary>
        /// Unknown resources are nulled in place, so GetResourse returns null for them and recipes
        /// using them are skipped.
        /// </summary>
        private void CheckExistResourses(Sprite[] Resourses)
        {
            for (int i = 0; i < Resourses.Length; i++)
            {
                if (!LevelController.Instance.IsExistResourse(Resourses[i]))
                {
                    Resourses[i] = null;
                }
            }
        }
    }
}
