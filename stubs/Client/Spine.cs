// Stand-in for the Spine runtime (Spine, Spine.Unity): SkeletonAnimation plays animations on
// tracks in time and fires the events that the skeleton data file (Resources/Spine/skeleton.json,
// animations and their events only) lists for the playing animation. Bones sit at the origin.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Spine
{
    public class EventData
    {
        public string name;
        [JsonProperty("int")] public int Int;
        public float time;
    }

    public class Event
    {
        public EventData Data { get; internal set; }
        public int Int { get { return Data.Int; } }
    }

    public class Animation
    {
        public string name;
        public float duration;
        public List<EventData> events = new List<EventData>();
    }

    public class TrackEntry
    {
        public Animation Animation { get; internal set; }
        public bool Loop { get; internal set; }
        public float trackEnd = float.MaxValue;
        internal float time, delay;
        internal TrackEntry next;
    }

    public class ExposedList<T>
    {
        public T[] Items = new T[4];
    }

    public class Bone
    {
        public float worldX, worldY, scaleX = 1f;
        public float WorldX { get { return worldX; } }
        public float WorldY { get { return worldY; } }
        public float ScaleX { get { return scaleX; } }
        public float WorldRotationY { get { return 90f; } }
    }

    public class Skeleton
    {
        public bool flipX;
        public bool FlipX { get { return flipX; } set { flipX = value; } }
        public Bone RootBone { get; } = new Bone();
        public string skin = "default";
        public readonly Dictionary<string, string> attachments = new Dictionary<string, string>();
        public Bone FindBone(string boneName) { return new Bone(); }
        public void SetSkin(string skinName) { skin = skinName; }
        public void SetAttachment(string slotName, string attachmentName) { attachments[slotName] = attachmentName; }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);
        public event TrackEntryDelegate Start;
        public event TrackEntryEventDelegate Event;
        public float TimeScale = 1f;
        public ExposedList<TrackEntry> Tracks { get; } = new ExposedList<TrackEntry>();

        static Dictionary<string, Animation> animations;

        static Animation Find(string name)
        {
            if (animations == null)
            {
                var data = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Animation>>>(Resources.Load<TextAsset>("Spine/skeleton").text);
                animations = data["animations"];
                foreach (var pair in animations) pair.Value.name = pair.Key;
            }
            if (!animations.TryGetValue(name, out var animation)) throw new ArgumentException("Animation not found: " + name);
            return animation;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = new TrackEntry { Animation = Find(animationName), Loop = loop };
            Tracks.Items[trackIndex] = entry;
            Start?.Invoke(entry);
            return entry;
        }

        /// <summary>Queued on the track: it starts delay seconds after the last queued animation starts
        /// (a delay of 0 or less: when that one ends, less the delay).</summary>
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var last = Tracks.Items[trackIndex];
            if (last == null) return SetAnimation(trackIndex, animationName, loop);
            while (last.next != null) last = last.next;
            var entry = new TrackEntry { Animation = Find(animationName), Loop = loop, delay = delay > 0 ? delay : last.Animation.duration + delay };
            last.next = entry;
            return entry;
        }

        public void ClearTracks() { Array.Clear(Tracks.Items, 0, Tracks.Items.Length); }

        internal void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0; i < Tracks.Items.Length; i++)
            {
                var entry = Tracks.Items[i];
                if (entry == null) continue;
                float before = entry.time;
                entry.time += delta;
                float duration = Math.Max(entry.Animation.duration, 0.0001f);
                foreach (var e in entry.Animation.events.OrderBy(e => e.time))
                {
                    bool crossed = entry.Loop ? Crossed(before % duration, before % duration + delta, e.time, duration) : before < e.time && entry.time >= e.time;
                    if (crossed && Tracks.Items[i] == entry) Event?.Invoke(entry, new Event { Data = e });
                }
                if (Tracks.Items[i] == entry && entry.next != null && entry.time >= entry.next.delay)
                {
                    Tracks.Items[i] = entry.next;
                    entry.next.time = entry.time - entry.next.delay;
                    Start?.Invoke(entry.next);
                }
            }
        }

        static bool Crossed(float from, float to, float at, float duration)
        {
            return (from < at && to >= at) || (to >= duration && at <= to - duration);
        }
    }
}

namespace Spine.Unity
{
    public class SkeletonAnimation : MonoBehaviour
    {
        public float timeScale = 1f;
        public bool valid = true;
        [NonSerialized] AnimationState animationState;
        [NonSerialized] Skeleton skeletonInstance;
        public AnimationState state { get { return animationState ?? (animationState = new AnimationState()); } }
        public Skeleton skeleton { get { return skeletonInstance ?? (skeletonInstance = new Skeleton()); } }

        void Update()
        {
            if (valid) state.Update(Time.deltaTime * timeScale);
        }
    }
}
