/*
 * Lets any thread queue named actions that a Dispatcher's Update then runs on Unity's main thread.
 * Producers append to a locked backlog and set a volatile flag. Update swaps the backlog with the
 * emptied list under the lock and runs the swapped list outside it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace drateNex
{
    public struct ActionContainer
    {
        Action action;
        string name;

        public ActionContainer(Action action, string name)
        {
            this.action = action;
            this.name = name;
        }

        /// <summary>
        /// Logs the name before running, so each queued action shows in the log.
        /// </summary>
        public void Invoke()
        {
            Debug.Log("StartAction " + name);
            action.Invoke();
        }

    }

	/// <summary>
	/// Dispatcher. Should be added to persistent scene object which will execute actions on main thread
	/// </summary>
	public class Dispatcher : MonoBehaviour
	{
		static private volatile bool _queued = false;
		static private List<ActionContainer> _backlog = new List<ActionContainer>(8);
		static private List<ActionContainer> _actions = new List<ActionContainer>(8);
        static private Dispatcher _instance;
        
		/// <summary>
		/// Run action on main thread
		/// </summary>
		/// <param name="action">Action</param>
		public static void RunOnMainThread(ActionContainer action)
		{
			lock (_backlog)
			{
				_backlog.Add(action);
				_queued = true;
			}
		}

        public void Initialize()
        {
            // Only the first instance is kept across scene loads; later calls leave their objects
            // untouched.
            if (_instance == null)
            {
                _instance = this;
                DontDestroyOnLoad(gameObject);
            }
        }

        void Update()
		{
			if (_queued)
			{
				lock (_backlog)
				{
					var tmp = _actions;
					_actions = _backlog;
					_backlog = tmp;
					_queued = false;
				}

				// Actions run outside the lock, so one that queues another does not block, and the
				// new action runs on the next frame.
				foreach (var action in _actions)
					action.Invoke();
				_actions.Clear();
			}
		}
	} // Dispatcher
} // drateNex
