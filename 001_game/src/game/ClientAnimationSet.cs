/*
 * A ScriptableObject asset that holds animator controllers and character transforms. It supplies
 * lists of controllers and random picks of characters whose pooled client is free, for
 * Client.AddTarget to choose from.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace game
{
    [CreateAssetMenu(fileName = "Data", menuName = "ScriptableObjects/SpawnClientAnimationSet", order = 1)]
    public class ClientAnimationSet : ScriptableObject
    {
        [SerializeField]
        protected List<RuntimeAnimatorController> CharacterAnimationControllers = new List<RuntimeAnimatorController>();
        [SerializeField]
        protected List<Transform> Characters = new List<Transform>();

        protected List<Client> Clients;

        public List<RuntimeAnimatorController> GetRandomAnimationControllers(int count)
        {
            List<RuntimeAnimatorController> l = new List<RuntimeAnimatorController>(count);
            // Adds whole copies while count covers the list, then a random distinct remainder: 5
            // controllers and count 12 give two full copies plus 2 random ones. An empty list
            // yields an empty result.
            for (; CharacterAnimationControllers.Count > 0 && count >= CharacterAnimationControllers.Count; count -= CharacterAnimationControllers.Count)
            {
                l.AddRange(CharacterAnimationControllers);
            }
            if (count > 0)
            {
                l.AddRange((CharacterAnimationControllers.OrderBy(x => Random.Range(0f, 1f)).Take(count)));
            }
            return l;
        }

        public int GetFreeClientCount()
        {
            return GetFreeClient().Count();
        }

        IEnumerable<Client> GetFreeClient()
        {
            // Searches each character's children, including inactive ones, skips those without a
            // Client, keeps free types and drops duplicate components.
            return Characters
                .Select(t => t.GetComponentInChildren<Client>(true))
                .Where(c => c && c.IsTypeFree()).Distinct();
        }

        public List<Client> GetRandomCharacters(int count)
        {
            this.Clients = GetFreeClient().ToList();
            Debug.Log($"Count {Clients.Count}");
            // An empty list tells Client.AddTarget to skip this set, since it keeps only sets that
            // returned the full count.
            if (count <= 0 || Clients.Count < count)
            {
                return new List<Client>();
            }

            // Sorting on a random key shuffles the list, so count distinct clients are picked at
            // random.
            return Clients.OrderBy(x => Random.Range(0f, 1f)).Take(count).ToList();
        }

        internal void Add(RuntimeAnimatorController clientAnimator)
        {
            CharacterAnimationControllers.Add(clientAnimator);
        }
    }
}
