// Stand-in for the Unity engine: Coroutine, YieldInstruction, WaitForSeconds and AsyncOperation (run by StandIn.Engine).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int waitFrame;
        internal float resumeAt;
        internal bool done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; root = routine; stack.Push(routine); }
        internal void Stop() { done = true; owner.coroutines.Remove(this); }
        internal void Finish() => Stop();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal int framesLeft;
        public bool isDone { get; private set; }
        public float progress => isDone ? 1f : 0.9f * (1f - framesLeft / 3f);
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }
}
