// Stand-in for the Unity engine's coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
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

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float _until = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (_until < 0f) _until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < _until) return true;
                _until = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitWhile(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting => _predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Progress is only 0 or 1 in this stub, unlike Unity, which reports values in between and
        /// holds at 0.9 while allowSceneActivation is false.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            isDone = true;
            completed?.Invoke(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private int _yieldFrame;
        private float _resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Root = routine;
            _stack.Push(routine);
            Runtime.Coroutines.Add(this);
        }

        internal MonoBehaviour Owner { get; }
        internal IEnumerator Root { get; }
        internal object Wait { get; private set; }
        internal bool Finished { get; private set; }
        internal string InvokeName { get; set; }

        internal void Stop()
        {
            Finished = true;
            _stack.Clear();
            Owner._coroutines.Remove(this);
        }

        /// <summary>True when a wait that resumes after Update (null, seconds, another coroutine, a load) is over.</summary>
        internal bool ReadyAfterUpdate()
        {
            switch (Wait)
            {
                case null:
                    return Time.frameCount > _yieldFrame;
                case WaitForSeconds _:
                    return Time.time >= _resumeTime && Time.frameCount > _yieldFrame;
                case Coroutine other:
                    return other.Finished;
                case AsyncOperation op:
                    return op.isDone;
                case WaitForEndOfFrame _:
                case WaitForFixedUpdate _:
                    return false;
                default:
                    return Time.frameCount > _yieldFrame;
            }
        }

        /// <summary>Runs the routine up to its next yield.</summary>
        internal void Step()
        {
            while (!Finished)
            {
                IEnumerator top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (Finished) return;
                if (!moved)
                {
                    _stack.Pop();
                    if (_stack.Count == 0)
                    {
                        Stop();
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                Wait = y;
                _yieldFrame = Time.frameCount;
                if (y is WaitForSeconds w) _resumeTime = Time.time + w.Seconds;
                return;
            }
        }
    }
}
