/*
 * Keeps one live instance per client prefab in a static pool and sends those instances to places
 * that accept clients. The AddTarget overloads pick prefabs, reuse or create their instances, mark
 * them busy, place them at a start point and pass them to the place with AssignClient. StartMove
 * records the target and sets running speed before moving, either at once or after a delay. When a
 * move ends, Arrived either reports to the target or, when there is none, marks the client free.
 * Speed and facing are mirrored into Animator parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace game
{
    public class Client : People
    {
        /// <summary>
        /// Maps a prefab to its one live instance; the instance's IsFree tells whether it can be
        /// handed out again.
        /// </summary>
        private static Dictionary<Client, Client> PrefabToClient = new Dictionary<Client, Client>();

        private Client clientPrefab;

        private IClientPlace _target;

        [SerializeField]
        private float RunSpeed = 2;

        private bool IsFree { get; set; }

        private Animator StateMachine;

        private AudioSource audioSorce;

        public static void AddTarget(Point StartPosition, IClientPlace target, int clientCount, IEnumerable<ClientAnimationSet> controllers) 
        {
             // Asks each set for clientCount random free characters, keeps only sets that supplied
             // the full count, shuffles those by random Guid and uses the first; First throws if
             // no set qualifies.
             AddTarget(StartPosition, target,  controllers.Select(c => c.GetRandomCharacters(clientCount)).Where(l=>l.Count() == clientCount).OrderBy(_=>Guid.NewGuid()).First() );
        }
        public static void AddTarget(Point StartPosition, IClientPlace target, List<Client> clients)
        {
            for (var i = 0; i < clients.Count; i++)
            { 
                 // Passing i lets the place tell each client's position within the group.
                 AddTarget(StartPosition, target, clients[i], i );
            }
        }

        public bool IsTypeFree()
        {
            Client cl;
            PrefabToClient.TryGetValue(this.GetPrefab(), out cl);
            // A prefab with no instance yet counts as free.
            return cl == null||cl.IsFree;
        }

        /// <summary>
        /// Creates or reuses the pooled instance and marks it busy, but gives it no position or
        /// target.
        /// </summary>
        public static void TryInstantiateClient(Client clientPrefab)
        {
            Client currentClient;
            PrefabToClient.TryGetValue(clientPrefab, out currentClient);
            if (currentClient == null)
            {
                currentClient = Instantiate(clientPrefab);
                currentClient.clientPrefab = clientPrefab;
                PrefabToClient.Add(clientPrefab, currentClient);
            }
            currentClient.IsFree = false;
        }
        public static void AddTarget(Point StartPosition, IClientPlace target, Client clientPrefab, int index = 0)
        {
            Client currentClient;
            PrefabToClient.TryGetValue(clientPrefab, out currentClient);
            if (currentClient == null)
            {
                currentClient = Instantiate(clientPrefab);
                currentClient.clientPrefab = clientPrefab;
                PrefabToClient.Add(clientPrefab, currentClient);
            }
            currentClient.IsFree = false;
            currentClient.SetCurrentPosition(StartPosition);
            target.AssignClient(currentClient, index);
        }   

        public AnimatorStateInfo GetCurrentStateInfo()
        {
            return StateMachine.GetCurrentAnimatorStateInfo(0);
        }

        public Client GetPrefab()
        {
            return clientPrefab ?? this;
        }

        public void SetStateTrigger(int t)
        {
            StateMachine.SetTrigger(t);
        }

        private void Awake()
        {
            // Instantiate runs Awake at once, so calling Start here sets up StateMachine before
            // AddTarget and the Speed setter use it.
            transform.GetChild(0).localPosition = Vector3.zero;
            base.Awake();
            Start();
        }

        public override float Speed
        {
            get { return base.Speed;  }
            set
            {
                base.Speed = value;
                // Pushes the new speed into the animator so the animation matches the movement.
                StateMachine.SetFloat(floatSpeed, Speed);
            }
        }

        protected new void Start()
        {
            // Start is reached both from Awake and from Unity; it carries on only while homePoint
            // is null.
            if (homePoint != null)
                return;

            StateMachine = GetComponentInChildren<Animator>();
            audioSorce = gameObject.AddComponent<AudioSource>();
            StartCoroutine(base.Start());
            
            // Direction (0,0,-1) ties on x and y, so the y branch runs, and Mathf.Sign(0) returns
            // 1, giving facing (0,1).
            NextDirection(transform.position + Vector3.back);
            // A tiny nonzero speed stands for standing still.
            Speed = 1e-7f;
            enabled = true;
        }
        public void MoveNearTo(IClientPlace target, Point clientPlase, float timeDelay)
        {
            StartMove(()=>MoveNearTo(clientPlase), target, timeDelay);
        }
        public void MoveTo(IClientPlace target, Point clientPlase, float timeDelay = 0)
        {
            StartMove(() => MoveTo(clientPlase), target, timeDelay);
        }
        private void StartMove(System.Action move, IClientPlace target, float timeDelay)
        {
            IsFree = false;
            _target = target;
            Speed = RunSpeed;
            if (timeDelay > 0)
            {
                // IsFree, the target and the speed are set right away; only the move itself waits
                // for the delay.
                StartCoroutine(CommonIncludes.DoAfterSeconds(timeDelay, move));
                return;
            }
            move();
        }

        public void MoveClientHome(Point home)
        {
            SetVisibility(true);
            // With no target, Arrived will mark this client free once it reaches home.
            _target = null;
            Speed = RunSpeed;
            MoveTo(home);
        }

        public void SetWorkAnimation(string animationName)
        {
            SetVisibility(false);
        }

        protected override void Arrived()
        {
            Speed = 1e-7f;
            if (_target != null)
            {
                _target.ArrivalClient(this);
            }
            else
            {
               IsFree = true;
            }
        }

        /// <summary>
        /// Picks the dominant axis of movement: direction (3,-5) gives facing (0,-1); equal
        /// magnitudes use the y axis.
        /// </summary>
        public override void NextDirection(Vector3 nextPosition)
        {
            var direction = nextPosition-transform.position;
            Vector2 facing = Vector2.zero;
            if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
                facing.x = Mathf.Sign(direction.x);
            else
                facing.y = Mathf.Sign(direction.y);
            StateMachine.SetFloat(floatDirectionX, facing.x);
            StateMachine.SetFloat(floatDirectionY, facing.y);
        }

        internal RuntimeAnimatorController GetAnimatorController()
        {
             return  StateMachine.runtimeAnimatorController;
        }

        private void OnDisable()
        {
            // Disabling any one client clears the whole shared pool.
            PrefabToClient.Clear();
        }
    }
}
