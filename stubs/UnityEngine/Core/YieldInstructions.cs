// Stand-in for Unity's yield instructions: Coroutine, WaitForSeconds, WaitForEndOfFrame,
// WaitForFixedUpdate, CustomYieldInstruction (and its WaitUntil/WaitWhile/WaitForSecondsRealtime), AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum WaitKind
        {
            Frame,
            Time,
            Until,
            EndOfFrame,
            FixedUpdate
        }

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal readonly string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal WaitKind m_Kind;
        internal object m_Waiting;
        internal int m_ResumeFrame;
        internal float m_ResumeTime;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner;
            m_Root = routine;
            m_MethodName = methodName;
            m_Stack.Push(routine);
        }

        internal void Stop()
        {
            m_Done = true;
            m_Owner.m_Coroutines.Remove(this);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>Waits while keepWaiting is true; as in Unity it is an IEnumerator that the coroutine runs nested.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }

        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;

        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }

        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float m_WaitUntilTime = -1f;

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait) m_WaitUntilTime = -1f;
                return wait;
            }
        }
    }

    /// <summary>An operation that finishes later (a scene load, a web request); coroutines wait on isDone.</summary>
    public class AsyncOperation : YieldInstruction
    {
        private Func<bool> m_IsDone;
        private bool m_Completed;

        public AsyncOperation() { }

        internal AsyncOperation(Func<bool> isDone) { m_IsDone = isDone; }

        public bool isDone { get { return m_Completed || (m_IsDone != null && m_IsDone()); } }

        /// <summary>
        /// Reports only 0 until the operation is done and 1 after, unlike Unity, which gives
        /// intermediate progress values such as a scene load's climb toward 0.9.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }

        /// <summary>
        /// Only stored: false does not hold back isDone here, unlike Unity, where a scene load
        /// stops at 0.9 progress until this is set back to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;

        public int priority { get; set; }

        /// <summary>
        /// Raised only by Complete, not when the isDone predicate turns true; a handler added after
        /// completion is never called, unlike Unity, which calls it at once.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal void SetDone(Func<bool> isDone) { m_IsDone = isDone; }

        internal void Complete()
        {
            m_Completed = true;
            if (completed != null) completed(this);
        }
    }
}
