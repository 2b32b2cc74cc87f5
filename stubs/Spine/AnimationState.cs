// Stand-in for the Spine runtime (Spine: AnimationState, TrackEntry, Event, EventData, Skeleton), a
// skeletal-animation renderer, which is not rebuilt. There is no animation data: an animation that
// is set completes at once (TrackEntry.IsComplete is true), so code that waits on it moves on, and no
// timeline events are raised. Spine.Animation is deliberately not declared: src means
// UnityEngine.Animation where it imports both namespaces.
namespace Spine
{
    public delegate void TrackEntryDelegate(TrackEntry trackEntry);

    public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

    public class Skeleton
    {
    }

    public class EventData
    {
        public EventData(string name)
        {
            this.name = name;
        }

        public string name;
        public int @int;
        public float @float;
        public string @string;
    }

    public class Event
    {
        public Event(float time, EventData data)
        {
            this.time = time;
            this.data = data;
        }

        public EventData data;
        public float time;
    }

    public class TrackEntry
    {
        internal TrackEntry(int trackIndex, string animationName, bool loop)
        {
            TrackIndex = trackIndex;
            AnimationName = animationName;
            Loop = loop;
        }

        public int TrackIndex { get; }
        public string AnimationName { get; }
        public bool Loop { get; set; }

        /// <summary>The animations have no length here, so every entry is complete.</summary>
        public bool IsComplete => true;
    }

    public class AnimationState
    {
        readonly System.Collections.Generic.Dictionary<int, TrackEntry> tracks = new System.Collections.Generic.Dictionary<int, TrackEntry>();

        public event TrackEntryDelegate Start;
        public event TrackEntryDelegate Complete;
        public event TrackEntryEventDelegate Event;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = new TrackEntry(trackIndex, animationName, loop);
            tracks[trackIndex] = entry;
            Start?.Invoke(entry);
            Complete?.Invoke(entry);
            return entry;
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            return tracks.TryGetValue(trackIndex, out var entry) ? entry : null;
        }

        // The animations have no length: there is no time to advance.
        public void Update(float delta)
        {
        }

        public bool Apply(Skeleton skeleton)
        {
            return tracks.Count > 0;
        }
    }
}
