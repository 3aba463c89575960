/*
 * Runs typed workers that serve queued interaction targets. Each worker registers itself by type
 * in a static dictionary when it starts, then hides until ShowAllWorkers reveals them all. The
 * head of a worker's queue is assigned the worker and told when it arrives. StopWorking removes
 * that head and assigns the next target; with none left, the worker walks home after two idle
 * seconds. The animator gets the speed and a four-way facing taken from the movement delta.
 */
using System.Collections;
using System.Collections.Generic;
using game;
using UnityEngine;

namespace game
{
	public enum WorkerType {
		CLICK,
		HERO,
		KAZAK,
		KING,
		MECH,
		ROBO,
		MAGICIAN,
		NONE,
		WAITER,
		BROTHER
	}

	public class Worker : People {

		[SerializeField]
		float RunSpeed = 4;

		[SerializeField]
		public WorkerType workerType = WorkerType.HERO;
		/// <summary>
		/// One worker per type; Dictionary.Add in Start throws on a second worker of the same type.
		/// </summary>
		private static Dictionary<WorkerType, Worker> Workers = new Dictionary<WorkerType, Worker>(5);

		[SerializeField]
		private Interactable.WorkerController ReloadPlace;

		List<IWorkerInteraction> targets = new List<IWorkerInteraction>(20);
		Animator StateMachine;
		AudioSource audioSorce;

		/// <summary>
		/// Types with no registered worker go to the HERO worker, which must then be registered.
		/// </summary>
		public static void AddTarget(IWorkerInteraction target, WorkerType workerType, bool isReload = false)
		{
			if (Workers.ContainsKey(workerType))
			{
				Workers[workerType].AddTarget(target, isReload);
			}
			else
			{
				Workers[WorkerType.HERO].AddTarget(target, isReload);
			}
		}

		public static void ShowAllWorkers()
		{
			foreach (var worker in Workers.Values)
			{
				worker.gameObject.SetActive(true);
				worker.SetWorkAnimation("Idle");
				HatsSetter[] hats = worker.GetComponentsInChildren<HatsSetter>();
				foreach (var hat in hats)
				{
					hat.SetHat();
				}
			}
		}

		private void Awake()
		{
			base.Awake();
			// Each worker's Awake empties the registry; the Start calls then add the workers
			// again.
			Workers.Clear();
		}

		public override float Speed
		{
			get { return base.Speed; }
			set
			{
				// The setter also passes speed to the animator, so it needs the Animator found in
				// Start.
				base.Speed = value;
				StateMachine.SetFloat(floatSpeed, Speed);
			}
		}

		protected new IEnumerator Start() {
			StateMachine = GetComponentInChildren<Animator>();
			audioSorce = gameObject.AddComponent<AudioSource>();
			StateMachine.enabled = true;
			base.StartCoroutine(base.Start());
			NextDirection(transform.position + Vector3.back);
			Speed = 0.0000001f;
			Workers.Add(Type, this);

			gameObject.SetActive(false);

			yield break;
		}

		public void AddTarget(IWorkerInteraction _target, bool isReload)
		{
			// The reload place is queued before the target, so the worker visits it first.
			if (isReload && ReloadPlace)
			{
				AddTarget(ReloadPlace);
			}
			AddTarget(_target);
		}

		protected void AddTarget(IWorkerInteraction _target)
		{
			targets.Add(_target);
			// Only a target that enters an empty queue is assigned at once; later ones wait their
			// turn.
			if (targets.Count == 1)
			{
				targets[0].AssignWorker(this);
			}
		}

		private WorkerType Type
		{
			get { return workerType; }
		}


		public void StopWorking(IWorkerInteraction target)
		{
			// Only the head of the queue, working for an active worker, releases it.
			if (!gameObject.activeSelf || targets.Count == 0 || target != targets[0])
				return;

			NextDirection(transform.position + Vector3.back);
			SetWorkAnimation("Idle");

			if (targets.Count > 0)
				targets.RemoveAt(0);

			if (targets.Count > 0)
			{
				targets[0].AssignWorker(this);
			}
			else
			{
				StartCoroutine(WaitAndGoHome());
			}
		}

		IEnumerator WaitAndGoHome()
		{
			NextDirection(transform.position + Vector3.back);
			yield return new WaitForSeconds(2);

			// A target may have been queued during the wait, and then the worker stays.
			if (targets.Count <= 0)
			{
				// The home point is looked up by "isHome_" plus the type name, e.g. "isHome_KING".
				MoveWorkTo(CWaypoints.Instance.GetNearHomePoint(lastRoadPoint, "isHome_"+workerType));
			}
		}

		public void MoveWorkNearTo(Point to)
		{
			if (to == null) return;

			Speed = RunSpeed;
			MoveNearTo(to);
		}

		public void MoveWorkTo(Point to)
		{
			if (to == null) return;
			Speed = RunSpeed;

			MoveTo(to);
		}

		public void SetWorkAnimation(string animationName)
		{
			StateMachine.Play(animationName, 0);
			// Updating by zero applies the new state this frame.
			StateMachine.Update(0.0f);
		}

		public AnimatorStateInfo GetCurrentStateInfo()
		{
			return StateMachine.GetCurrentAnimatorStateInfo(0);
		}

		public void SetStateTrigger(int t)
		{
			StateMachine.SetTrigger(t);
		}

		protected override void Arrived()
		{
			Speed = 0.0000001f;

			NextDirection(transform.position + Vector3.back);

			if (targets.Count > 0)
				targets[0].ArrivedWorker(this);


		}

		/// <summary>
		/// The larger of the x and z components sets the facing; a delta of (0.3, 0, -2) gives X 0,
		/// Y -1, and a near-zero delta keeps the old facing.
		/// </summary>
		public override void NextDirection(Vector3 nextPosition)
		{
			Vector3 Delta = nextPosition - transform.position;
			if (Delta.sqrMagnitude < 0.001f)
				return;

			Vector2 normalizeDirection = Vector2.zero;
			if (Mathf.Abs(Delta.x) > Mathf.Abs(Delta.z))
			{
				normalizeDirection.x = Mathf.Sign(Delta.x);
			}
			else
			{
				normalizeDirection.y = Mathf.Sign(Delta.z);
			}

			StateMachine.SetFloat(floatDirectionX, normalizeDirection.x);
			StateMachine.SetFloat(floatDirectionY, normalizeDirection.y);
		}

		/// <summary>
		/// The new run speed applies to every registered worker from its next move.
		/// </summary>
		public static void SetSpeed(float speed)
		{
			foreach (var worker in Workers.Values)
			{
				worker.RunSpeed = speed;
			}
		}
	}
}
