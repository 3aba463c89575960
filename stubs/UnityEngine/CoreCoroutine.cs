// Stand-in for Unity's coroutines and yield instructions: Coroutine, YieldInstruction, CustomYieldInstruction,
// WaitForSeconds (scaled time), WaitForSecondsRealtime (the stand-in's unscaled clock) and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private double m_WaitUntil = -1;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0)
                {
                    m_WaitUntil = Time.s_UnscaledTime + waitTime;
                }
                if (Time.s_UnscaledTime < m_WaitUntil)
                {
                    return true;
                }
                m_WaitUntil = -1;
                return false;
            }
        }

        public override void Reset() => m_WaitUntil = -1;
    }

    public class AsyncOperation : YieldInstruction
    {
        internal float m_Progress;
        internal bool m_IsDone;
        internal string m_SceneName;

        public bool isDone => m_IsDone;

        public float progress => m_Progress;

        public bool allowSceneActivation { get; set; } = true;

        internal void Complete()
        {
            m_Progress = 1f;
            m_IsDone = true;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> s_All = new List<Coroutine>();
        private static Coroutine s_Running;

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        private bool m_StopRequested;
        private object m_Wait;       // what the top routine yielded
        private int m_WaitFrame;     // frame in which it yielded
        private double m_WaitUntil;  // for WaitForSeconds, in scaled time

        private Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_Stack.Push(routine);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            s_All.Add(co);
            co.Run();
            return co;
        }

        internal void Stop()
        {
            if (m_Done)
            {
                return;
            }
            if (s_Running == this)
            {
                m_StopRequested = true; // takes effect at its next yield
                return;
            }
            m_Done = true;
        }

        internal static void StopWhere(Predicate<Coroutine> match)
        {
            foreach (var co in s_All.ToArray())
            {
                if (match(co))
                {
                    co.Stop();
                }
            }
        }

        private bool Ready()
        {
            switch (m_Wait)
            {
                case WaitForSeconds _:
                    return Time.frameCount > m_WaitFrame && Time.s_Time >= m_WaitUntil;
                case Coroutine co:
                    return co.m_Done;
                case AsyncOperation op:
                    return op.m_IsDone;
                default:
                    return Time.frameCount > m_WaitFrame;
            }
        }

        // Resumes every coroutine whose wait is over (those started in this pass wait for the next frame).
        internal static void ResumeAll()
        {
            foreach (var co in s_All.ToArray())
            {
                if (!co.m_Done && co.Ready())
                {
                    co.Run();
                }
            }
            s_All.RemoveAll(c => c.m_Done);
        }

        // Runs the routine (and the routines it nests) up to its next wait.
        private void Run()
        {
            var previous = s_Running;
            s_Running = this;
            try
            {
                while (!m_Done)
                {
                    var top = m_Stack.Peek();
                    bool more;
                    try
                    {
                        more = top.MoveNext();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        m_Done = true;
                        break;
                    }
                    if (m_StopRequested)
                    {
                        m_Done = true;
                        break;
                    }
                    if (!more)
                    {
                        m_Stack.Pop();
                        if (m_Stack.Count == 0)
                        {
                            m_Done = true;
                        }
                        continue;
                    }
                    var y = top.Current;
                    if (y is IEnumerator nested)
                    {
                        m_Stack.Push(nested);
                        continue;
                    }
                    m_Wait = y;
                    m_WaitFrame = Host.s_InFrame ? Time.frameCount : Time.frameCount - 1; // between frames: the next one resumes
                    if (y is WaitForSeconds w)
                    {
                        m_WaitUntil = Time.s_Time + w.m_Seconds;
                    }
                    if (y is Coroutine c && c.m_Done || y is AsyncOperation op && op.m_IsDone)
                    {
                        continue;
                    }
                    break;
                }
            }
            finally
            {
                s_Running = previous;
            }
            if (m_Done)
            {
                foreach (var waiter in s_All.ToArray())
                {
                    if (waiter.m_Wait == this && !waiter.m_Done)
                    {
                        waiter.Run(); // a coroutine waiting on this one goes on at once
                    }
                }
            }
        }
    }
}
