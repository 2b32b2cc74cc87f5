// Stand-in for the engine's animation: Animation, AnimationClip, AnimationState, Animator,
// AnimatorStateInfo and StateMachineBehaviour. Nothing is animated. What a caller waits on ends:
// a clip played by an Animation plays for its length in game time (a queued clip after the ones
// before it), so isPlaying turns false and waiting code moves on. An Animator keeps the
// parameters set on it; its state machine behaviours are the ones given to AddBehaviour.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Clips carry only a length; an Animation keeps a state per clip name and counts a state as
    /// playing until its start time plus length divided by speed has passed in game time, while an
    /// Animator only stores the parameters set on it and returns the behaviours added to it.
    /// </summary>
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class AnimationState
    {
        internal float startTime;

        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
        }

        public AnimationClip clip { get; }
        public string name { get; }
        public float length => clip != null ? clip.length : 0f;
        public float speed { get; set; } = 1f;
        internal bool playing;
        internal float EndTime => startTime + (speed > 0f ? length / speed : 0f);

        public float time
        {
            get { return Mathf.Max(0f, Time.time - startTime) * speed; }
            set { startTime = Time.time - (speed > 0f ? value / speed : 0f); }
        }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 1f; }
            set { time = value * length; }
        }
    }

    public class Animation : Behaviour
    {
        [SerializeField] AnimationClip defaultClip;
        [SerializeField] List<AnimationClip> clips = new List<AnimationClip>();
        [SerializeField] List<string> clipNames = new List<string>();
        [NonSerialized] Dictionary<string, AnimationState> states;

        public AnimationClip clip
        {
            get { return defaultClip; }
            set { defaultClip = value; }
        }

        public AnimationState this[string name] => State(name);

        AnimationState State(string name)
        {
            if (states == null)
                states = new Dictionary<string, AnimationState>();
            if (states.TryGetValue(name, out var state))
                return state;
            int i = clipNames.IndexOf(name);
            if (i < 0)
                return null;
            return states[name] = new AnimationState(clips[i], name);
        }

        public bool isPlaying => enabled && states != null && states.Values.Any(s => s.playing && Time.time < s.EndTime);

        public AnimationClip GetClip(string name)
        {
            int i = clipNames.IndexOf(name);
            return i < 0 ? null : clips[i];
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            int i = clipNames.IndexOf(newName);
            if (i >= 0)
            {
                clips[i] = clip;
                states?.Remove(newName);
            }
            else
            {
                clips.Add(clip);
                clipNames.Add(newName);
            }
        }

        public bool Play(string animation)
        {
            var state = State(animation);
            if (state == null)
                return false;
            foreach (var other in states.Values)
                other.playing = false;
            state.playing = true;
            state.time = 0f;
            return true;
        }

        public void CrossFade(string animation) => Play(animation);

        /// <summary>
        /// The fade length is ignored and the clip simply plays at once, unlike Unity, which fades
        /// to it over fadeLength seconds.
        /// </summary>
        public void CrossFade(string animation, float fadeLength) => Play(animation);

        // The queued clip starts when the ones playing now end.
        public AnimationState PlayQueued(string animation)
        {
            var state = State(animation);
            if (state == null)
                return null;
            float start = states.Values.Where(s => s.playing && s != state).Select(s => s.EndTime).DefaultIfEmpty(Time.time).Max();
            state.playing = true;
            state.startTime = Mathf.Max(start, Time.time);
            return state;
        }
    }

    public struct AnimatorStateInfo
    {
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    public class Animator : Behaviour
    {
        [NonSerialized] Dictionary<string, object> parameters = new Dictionary<string, object>();
        [SerializeField] List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();

        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetTrigger(string name) => parameters[name] = true;

        /// <summary>Gives this animator a state machine behaviour (the engine takes them from the
        /// animator's controller asset).</summary>
        public void AddBehaviour(StateMachineBehaviour behaviour) => behaviours.Add(behaviour);

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour => behaviours.OfType<T>().ToArray();
    }
}
