/*
 * Drives one table of two seated clients that repeatedly order a sprite from the desk. Init
 * creates both SitClients at the Clients children and starts LifeCycle. LifeCycle seats random
 * clients and waits StartTime. Then, for up to 100 rounds, it advances the clients and asks the
 * desk for a sprite based on the next order type. It waits for delivery, lets the clients eat for
 * EatTime and rests for DeltaTime. The desk deactivates the critic before flying a card to it, and
 * calls AddRes on arrival, which pays and clears the order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game;

namespace MiniGame2
{
    public class SitCritic : MonoBehaviour
    {
        [SerializeField]
        protected List<Sprite> SimpleResourses = new List<Sprite>();
        [SerializeField]
        protected List<Sprite> HardResourses = new List<Sprite>();

        [SerializeField]
        protected float StartTime = 10f;
        [SerializeField]
        protected float DeltaTime = 20f;
        [SerializeField]
        protected float EatTime = 10f;

        [SerializeField]
        protected List<OrderType> Queue = new List<OrderType>();

        [SerializeField]
        protected ClientAnimationSet clients;

        SitClient[] sitClients = new SitClient[2];
        ClientPlaceOrder OrderPanel;

        Sprite needRes;
        Desk _desk;
        bool isActive;

        public void Init(Desk desk)
        {
            _desk = desk;
            OrderPanel = GetComponentInChildren<ClientPlaceOrder>();
            for (int i = 0; i < sitClients.Length; i++)
            {
                var clientParent = this.transform.Find("Clients");
                clientParent.gameObject.SetActive(true);
                sitClients[i] = new GameObject("SitClient").AddComponent<SitClient>();
                sitClients[i].transform.parent = clientParent;
                sitClients[i].transform.position = clientParent.GetChild(i).position;
                sitClients[i].Instantiate(null, clientParent.GetChild(i).localScale.x);
            }
            StartCoroutine(LifeCycle());
        }

        IEnumerator LifeCycle()
        {
            ArrivalClient();
            // The order enumerator never ends, cycling through Queue from its start; an empty
            // Queue makes the first MoveNext throw.
            var Orders = GetOrderEnumerator(Queue);

            yield return new WaitForSeconds(StartTime);
            var waitForDeltaTime = new WaitForSeconds(DeltaTime);
            var waitForEatTime = new WaitForSeconds(EatTime);

            const int lifeCycleCount = 100;
            for (int i = 0; i < lifeCycleCount; i++)
            {
                SitClientsNext();

                Orders.MoveNext();
                yield return AwaiteCycle(_desk.GetNextTask(Orders.Current));

                SitClientsNext();
                yield return waitForEatTime;

                SitClientsReset();
                yield return waitForDeltaTime;
            }
        }
    
        void SitClientsNext()
        {
            for (int i = 0; i < sitClients.Length; i++)
                sitClients[i].Next();
        }

        void SitClientsReset()
        {
            for (int i = 0; i < sitClients.Length; i++)
                sitClients[i].ResetAnimator("Sit");
        }

        public void ArrivalClient()
        {
            for (int i = 0; i < sitClients.Length; i++)
            {
                var client = clients.GetRandomCharacters(1)[0];
                var animationType = "Sit";
                Client.TryInstantiateClient(client);
                sitClients[i].Play(client, animationType);
            }
        }

        private IEnumerator AwaiteCycle(Sprite res)
        {
            needRes = res;
            OrderPanel.ShowOrder(new List<Sprite> { res });
            isActive = true;

            // Checking at once lets an idle matching card already on the board fill the order.
            _desk.CheckTask(this);

            // Sprite's Unity truth test ends the wait once AddRes clears needRes.
            while (needRes)
            {
                yield return null;
            }
            OrderPanel.ShowOrder(null);
        }

        public Sprite GetRes()
        {
            // After Deactivate this returns null, so the desk neither sends a second card nor
            // matches merged cards to this critic until the next order.
            if (!isActive)
                return null;
            return needRes;
        }

        public void AddRes()
        {
            _desk.Pay(needRes);
            needRes = null;
        }

        protected IEnumerator<OrderType> GetOrderEnumerator(List<OrderType> queue)
        {
            int index = 0;
            while(true)
            {
                if (index >= queue.Count)
                    index = 0;
                yield return queue[index++];
            }
        }

        protected IEnumerator<Sprite> GetSpriteEnumerator(List<OrderType> queue)
        {
            int index = 0;
            while(true)
            {
                if (index >= queue.Count)
                    index = 0;
                yield return GetRandomOrder(queue[index++]);
            }
        }

        protected Sprite GetRandomOrder(OrderType orderType)
        {
            // Types are reduced modulo 8: 9 becomes 1 and picks a simple resource, while 0, 8, or
            // an empty simple list picks a hard one.
            int type = (int)orderType % 8;

            if (SimpleResourses.Count <= 0)
                type = 0;
            if (type >= 1)
            {
                return SimpleResourses[Random.Range(0, SimpleResourses.Count)];
            }

            return HardResourses[Random.Range(0, HardResourses.Count)];
        }

        internal void Deactivate()
        {
            isActive = false;
        }
    }

}
