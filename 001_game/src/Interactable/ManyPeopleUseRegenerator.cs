/*
 * Runs client visits from a queue of prefabs: each time a client is freed, the next prefab in
 * clientPrefabs is taken and another LiveCicle is started, until the list is empty.
 */
using System.Collections.Generic;
using game;
using UnityEngine;

namespace Interactable
{
    public class ManyPeopleUseRegenerator : PeopleUseRegenerator
    {
        [SerializeField]
        private List<Transform> clientPrefabs;

        protected override string StartAnimation
        {
            get { return "Stand"; }
        }

        protected override void FreeClient()
        {
            base.FreeClient();
            if (clientPrefabs.Count > 0)
            {
                ClientPrefab = clientPrefabs[0];
                clientPrefabs.RemoveAt(0);
                StartCoroutine(LiveCicle(count));
            }
        }
    }
}
