/*
 * Tracks which combination of ingredients sits on an object by treating the use count as a packed
 * set of per-digit counters decoded from sprite names. Awake parses the sprite names into
 * bit-field bases, sets MaxUseCount to the base of digit 9, and maps each reachable packed count
 * to the sprite whose name encodes it. AddUseCount accepts only increments that land on a mapped
 * count. Each change swaps the displayed sprite, optionally shows a raw-resource sprite, and
 * pushes the current sprite and count into the sibling Output. LevelStart drops finished sprites
 * whose ingredients the level lacks and registers the rest as existing resources.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Interactable
{
    public class FlagUseCounter : UseCounter
    {
        [SerializeField]
        protected Sprite[] Resourses;
        [SerializeField]
        protected Sprite[] CraftSprites;
        [SerializeField]
        protected Sprite[] EndCraftSprites;
        /// <summary>
        /// Maps a packed use count to the sprite whose name encodes it; key 0 maps to null, so an
        /// empty object shows no sprite.
        /// </summary>
        protected Dictionary<int, Sprite> CountToCraftSprites;
        /// <summary>
        /// Pairs each EndCraftSprites entry with the Resourses entry at the same index, for display
        /// on the second renderer.
        /// </summary>
        protected Dictionary<Sprite, Sprite> CraftSpritesToRawSprite;

        [SerializeField]
        protected SpriteRenderer AnimatedSpriteRenderer;
        [SerializeField]
        protected SpriteRenderer SecondAnimatedSpriteRenderer;
        private Output _output;

        private void Awake()
        {
            _output = GetComponent<Output>();
            // Handlers run in the order they are added: the sprite handler comes first, so the
            // output handler added below reads the sprite already chosen for the new count.
            if (SecondAnimatedSpriteRenderer == null)
                UseCountChange.Add(delegate
                {
                    // A count with no entry would throw here; positive adds in AddUseCount are
                    // accepted only for counts present in the map, and Decreas resets to 0, whose
                    // entry is always added.
                    AnimatedSpriteRenderer.sprite = CountToCraftSprites[UseCount];
                });
            else
            {
                CraftSpritesToRawSprite = new Dictionary<Sprite, Sprite>();
                // Resourses must be at least as long as EndCraftSprites, and a duplicate or null
                // entry in EndCraftSprites makes Dictionary.Add throw.
                for (var i = 0; i < EndCraftSprites.Length; i++)
                {
                    CraftSpritesToRawSprite.Add(EndCraftSprites[i], Resourses[i]);
                }

                UseCountChange.Add(delegate
                {
                    // At count 0 neither renderer is touched in this branch, so both keep their
                    // previous sprites.
                    if (UseCount > 0)
                    {
                        var craftSrite = AnimatedSpriteRenderer.sprite = CountToCraftSprites[UseCount];
                        // Only finished sprites have a raw counterpart; intermediate craft sprites
                        // leave the second renderer unchanged.
                        if (CraftSpritesToRawSprite.ContainsKey(craftSrite))
                        {
                            SecondAnimatedSpriteRenderer.sprite = CraftSpritesToRawSprite[craftSrite];
                        }
                    }
                });
            }

            //установка ресурса
            UseCountChange.Add(delegate { TrySetOutputResourse(AnimatedSpriteRenderer.sprite, UseCount); });

            // Runs after the handlers are registered; setting MaxUseCount inside it re-clamps the
            // current count.
            FillCountToCraftSprites();
            // Fires the handlers only if the serialized count was nonzero, since UseCountSet skips
            // unchanged values.
            UseCount = 0;
        }

        /// <summary>
        /// Writes the current sprite and packed count into the sibling Output, so its Count becomes
        /// the packed count rather than a quantity.
        /// </summary>
        protected virtual void TrySetOutputResourse(Sprite res, int count)
        {
            _output.SetResourse(res, count);
        }

        /// <summary>
        /// Returns true only on a first call when none of Resourses exists in the level yet;
        /// otherwise it prunes EndCraftSprites, registers the survivors and returns false.
        /// </summary>
        public bool LevelStart(bool isFirstTime)
        {
            if (isFirstTime)
                if (!Resourses.Any(r => game.LevelController.Instance.IsExistResourse(r)))
                    return true;
            FindExistResourses();
            AddExistResourse();

            return false;
        }

        /// <summary>
        /// Nulls, in place, every finished sprite whose name prefix before '_' contains the prefix
        /// of a resource missing from the level. Example: a missing "12_x" removes a finished
        /// "112_y", since "112" contains "12". The nulls persist, so TryToActivateTimer no longer
        /// matches those sprites.
        /// </summary>
        private void FindExistResourses()
        {
            for (var i = 0; i < Resourses.Length; i++)
            {
                if (!game.LevelController.Instance.IsExistResourse(Resourses[i]))
                {
                    var resName = Resourses[i].name.Split('_')[0];
                    for (var j = 0; j < EndCraftSprites.Length; j++)
                    {
                        if (EndCraftSprites[j] == null ||
                            !EndCraftSprites[j].name.Split('_')[0].Contains(resName)) continue;
                        EndCraftSprites[j] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Registers each finished sprite not nulled by FindExistResourses as a resource that
        /// exists in the level.
        /// </summary>
        protected virtual void AddExistResourse()
        {
            for (var i = 0; i < EndCraftSprites.Length; i++)
            {
                if (EndCraftSprites[i] == null) continue;
                game.LevelController.Instance.AddExistResourse(EndCraftSprites[i]);
            }
        }


        /// <summary>
        /// Builds the packed-count layout from sprite names. Each character before the first '_' is
        /// a digit. The highest count of each digit 1-9 across all sprites sets the width of that
        /// digit's bit field, and a name's index is the sum of its digits' field bases.
        /// </summary>
        private void FillCountToCraftSprites()
        {
            var maxSpriteSymbol = 10;
            var maxSpritecharacterCount = new int[maxSpriteSymbol];
            // Digit 0 always gets a field of width 2, even if no name uses it.
            maxSpritecharacterCount[0] = 1;
            foreach (var s in CraftSprites.Concat(EndCraftSprites))
            {
                if (!s) continue;
                for (var i = 1; i < maxSpriteSymbol; i++)
                {
                    var characterCount = GetCharacterCount(s.name, (char)(i + '0'));
                    maxSpritecharacterCount[i] = System.Math.Max(maxSpritecharacterCount[i], characterCount);
                }
            }

            var j = maxSpritecharacterCount.Length - 1;
            for (; j >= 0; j--)
            {
                if (maxSpritecharacterCount[j] > 0) break;
            }

            // Digits below the highest used one get at least count 1, and so a field of width 2;
            // digits above it keep 0 and get width 1.
            for (; j >= 0; j--)
            {
                if (maxSpritecharacterCount[j] <= 0)
                    maxSpritecharacterCount[j] = 1;
            }

            // Example: names "1", "12" and "122" give counts [1,1,2,0,...], widths [2,2,3,1,...]
            // and bases [1,4,16,128,256,...,8192]. "12" indexes as 4+16=20, "122" as 4+32=36, and
            // MaxUseCount becomes 8192.
            var charMask = GetResoursesAddMask(maxSpritecharacterCount);
            MaxUseCount = charMask[maxSpriteSymbol - 1];
            CountToCraftSprites = new Dictionary<int, Sprite>();
            CountToCraftSprites.Add(0, null);
            // Finished sprites are added first, so when a finished and an intermediate sprite
            // decode to the same index the finished one wins; later duplicates are ignored.
            foreach (var s in EndCraftSprites.Concat(CraftSprites))
            {
                if (!s) continue;
                var index = GetIndexByName(s.name, charMask);
                if (!CountToCraftSprites.ContainsKey(index))
                    CountToCraftSprites.Add(index, s);
            }
        }


        private int GetCharacterCount(string s, char c)
        {
            var count = 0;
            for (var i = 0; i < s.Length && s[i] != '_'; i++)
            {
                if (s[i] == c) count++;
            }

            return count;
        }

        private int[] GetResoursesAddMask(int[] maxCharcterCount)
        {
            var charWidth = new int[maxCharcterCount.Length];
            for (var i = 0; i < charWidth.Length; i++)
            {
                // One bit more than the maximum count needs, so repeated additions of one digit's
                // base stay inside its field. Example: a maximum count of 2 needs ceil(log2 3)=2
                // bits, giving width 3.
                charWidth[i] =
                    (int)System.Math.Ceiling(System.Math.Log(maxCharcterCount[i] + 1, 2)) + 1; //на 1 ячека больше на 
            }

            var charMask = new int[maxCharcterCount.Length];

            // Each base is the previous base shifted left by the previous digit's width.
            for (int i = 0, cur_mask = 1; i < charMask.Length; i++)
            {
                charMask[i] = cur_mask;
                cur_mask <<= charWidth[i];
            }

            return charMask;
        }

        private int GetIndexByName(string s, int[] charMask)
        {
            var index = 0;
            // Each character is used directly as an index into charMask, so characters before the
            // first '_' must be digits 0-9.
            for (var i = 0; i < s.Length && s[i] != '_'; i++)
                index += charMask[s[i] - '0'];
            return index;
        }

        /// <summary>
        /// Always ready, so UseCountSet keeps the click collider enabled even at count 0.
        /// </summary>
        public override bool IsReady()
        {
            return true;
        }

        /// <summary>
        /// Here add is a packed increment, such as one digit's base, not a plain amount.
        /// </summary>
        public override bool AddUseCount(int add)
        {
            if (TimerIsUnableToUse())
                return false;
            if (UseCount >= MaxUseCount)
                return false;
            if (add == 0)
                return false;
            // A negative add is a probe, as Output sends one: it changes nothing and reports
            // whether adding -add would reach a mapped combination.
            if (add < 0)
                return CountToCraftSprites.ContainsKey(UseCount - add);
            if (!CountToCraftSprites.ContainsKey(UseCount + add))
                return false;
            // Setting UseCount fires the handlers, so the sprite is already updated when
            // TryToActivateTimer reads it.
            UseCount += add;

            TryToActivateTimer();

            Debug.Log(name + " AddCountTo " + UseCount);
            return true;
        }

        protected virtual bool TimerIsUnableToUse()
        {
            return processTimer && processTimer.State != ProcessTimerState.IDLE;
        }

        protected virtual void TryToActivateTimer()
        {
            if (processTimer && EndCraftSprites.Contains(AnimatedSpriteRenderer.sprite))
                processTimer.StartTimer();
        }

        /// <summary>
        /// Clears the whole combination instead of stepping down by one.
        /// </summary>
        public override void Decreas()
        {
            UseCount = 0;
            Debug.Log(name + " DecreasCountTo " + UseCount);
        }
    }
}
