/*
 * Drives a visiting client for an object with a use counter. After each delay a client is summoned
 * to the object's start waypoint, a use is added once it arrives, and the client is sent home
 * after the counter has been emptied. The first cycle swaps the scene's placeholder client for a
 * SitClient helper, which plays the arrived client under StartAnimation. With IsMove the client
 * leaves after every use. Without it, one client stays for all uses, and Helper.Next is called
 * around each use and on each work start.
 */
using System.Collections;
using UnityEngine;

namespace Interactable
{
    public class PeopleUseRegenerator : UseRegenerator, game.IClientPlace
    {
        [SerializeField]
        private bool IsMove = true;

        protected virtual string StartAnimation
        {
            get { return "Work"; }
        }


        /// <summary>
        /// Set by ArrivalClient and cleared by FreeClient; the coroutines poll it every frame.
        /// </summary>
        private game.Client ArrivedClient;
        private game.SitClient Helper;
        [SerializeField] protected Transform ClientPrefab;
        private game.Point ClientStartPoint;

        /// <summary>
        /// Needs child objects "ClientPositions", with at least two points, and "Client". The
        /// placeholder client is replaced by a SitClient helper, and a frame is waited so the
        /// destroy takes effect. A later cycle keeps that helper, since the placeholder is gone.
        /// </summary>
        protected override IEnumerator LiveCicle(int count)
        {
            if (Helper != null)
            {
                yield return IsMove ? LiveMove(count) : LiveStand(count);
                yield break;
            }
            var pointPoses = transform.Find("ClientPositions");
            // Child 0 is the client's start and return point, and child 1 is the helper's start
            // point.
            ClientStartPoint = game.CWaypoints.Instance.GetNearPoint(pointPoses.GetChild(0).position);
            var helperStartPoint = game.CWaypoints.Instance.GetNearPoint(pointPoses.GetChild(1).position);
            var Client = transform.Find("Client");
            Helper = new GameObject("SitClient").AddComponent<game.SitClient>();
            Helper.transform.parent = transform;
            Helper.transform.position = Client.position;
            Helper.Instantiate(helperStartPoint, Helper.transform.localScale.x);
            Destroy(Client.gameObject);
            yield return null;
            if (!IsMove)
                GetComponent<WorkerController>().OnWorkStart.AddListener(Helper.Next);
            yield return IsMove ? LiveMove(count) : LiveStand(count);
        }


        private IEnumerator LiveMove(int count)
        {
            for (var i = 0; i < count; i++)
            {
                yield return new WaitForSeconds(DeltaTime);
                // The client is taken from ClientPrefab, so a subclass can swap it between visits.
                game.Client.AddTarget(ClientStartPoint, this, ClientPrefab.GetComponentInChildren<game.Client>(), 0);
                while (ArrivedClient == null)
                    yield return null;
                _useCounter.AddUseCount(1);

                // Waits until the added use, and any others, has been consumed down to zero.
                while (_useCounter.UseCount > 0)
                    yield return null;
                FreeClient();
            }
        }


        private IEnumerator LiveStand(int count)
        {
            game.Client.AddTarget(ClientStartPoint, this, ClientPrefab.GetComponentInChildren<game.Client>(), 0);
            while (ArrivedClient == null)
                yield return null;

            for (var i = 0; i < count; i++)
            {
                yield return new WaitForSeconds(DeltaTime);
                // Helper.Next is called before the use is offered and again after it is consumed.
                Helper.Next();
                _useCounter.AddUseCount(1);
                while (_useCounter.UseCount > 0)
                    yield return null;
                Helper.Next();
            }

            FreeClient();
        }

        protected virtual void FreeClient()
        {
            Helper.Stop();
            ArrivedClient.MoveClientHome(ClientStartPoint);
            // A next cycle waits for its own client.
            ArrivedClient = null;
        }

        public void ArrivalClient(game.Client _client)
        {
            _client.SetWorkAnimation("Invisible");
            ArrivedClient = _client;
            // The client itself is made invisible, and the helper plays it with StartAnimation.
            Helper.Play(ArrivedClient, StartAnimation);
        }

        /// <summary>
        /// count is ignored; the client is sent to the helper's position.
        /// </summary>
        public void AssignClient(game.Client client, int count)
        {
            client.MoveTo(this, Helper.Position);
        }
    }
}
