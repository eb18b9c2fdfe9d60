// Stand-in for Unity's Animator: controllers defined in code, with tagged timed states, animation events and trigger transitions.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Each Update takes the first listed transition whose trigger is set and whose from state
    /// matches, or any other state when none is given. It fires the events whose time falls inside
    /// this step and leaves a state once its length is reached. It switches instantly, whereas
    /// Unity blends over a transition's duration.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        internal string defaultState;
        internal Dictionary<string, (string tag, float length, string next, (float time, string method)[] events)> states = new();
        internal List<(string trigger, string to, string from)> transitions = new();

        public RuntimeAnimatorController(string defaultState) => this.defaultState = defaultState;

        public void State(string name, string tag, float length, string next, params (float time, string method)[] events) => states[name] = (tag, length, next, events);

        public void Transition(string trigger, string toState, string fromState = null) => transitions.Add((trigger, toState, fromState));
    }

    public struct AnimatorStateInfo
    {
        internal string tag;

        public bool IsTag(string tag) => this.tag == tag;
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        [NonSerialized] string state;
        [NonSerialized] float time;
        [NonSerialized] HashSet<string> triggers = new();

        public void SetTrigger(string name) => triggers.Add(name);

        // No controller here has transitions on parameters, so they are not kept.
        public void SetBool(string name, bool value)
        {
        }

        public void SetFloat(string name, float value)
        {
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            string s = state ?? runtimeAnimatorController?.defaultState;
            return new AnimatorStateInfo { tag = s != null && runtimeAnimatorController.states.TryGetValue(s, out var info) ? info.tag : null };
        }

        void Update()
        {
            RuntimeAnimatorController c = runtimeAnimatorController;
            if (c == null)
            {
                return;
            }
            state ??= c.defaultState;
            foreach (var t in c.transitions)
            {
                if (triggers.Contains(t.trigger) && (t.from == null ? state != t.to : state == t.from))
                {
                    triggers.Remove(t.trigger);
                    state = t.to;
                    time = 0;
                    break;
                }
            }
            if (!c.states.TryGetValue(state, out var s))
            {
                return;
            }
            float from = time;
            time += Time.deltaTime;
            foreach (var e in s.events)
            {
                if (e.time >= from && e.time < time)
                {
                    Host.SendMessage(gameObject, e.method);
                }
            }
            if (s.length > 0 && time >= s.length - 1e-4f)
            {
                state = s.next ?? c.defaultState;
                time = 0;
            }
        }
    }
}
