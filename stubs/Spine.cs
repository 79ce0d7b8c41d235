// Stand-in for the Spine runtime (Spine, Spine.Unity): blank art, so the placeholder skeleton has every slot that is asked for and every animation lasts one placeholder length.
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class Slot
    {
        public float R = 1, G = 1, B = 1, A = 1;
    }

    public class Skeleton
    {
        private readonly Dictionary<string, Slot> slots = new Dictionary<string, Slot>();

        public string Skin { get; private set; } = "default";

        /// <summary>
        /// Any name gives a slot, made on first use, where Spine returns null for a name the
        /// skeleton does not have.
        /// </summary>
        public Slot FindSlot(string slotName)
        {
            if (!slots.TryGetValue(slotName, out Slot slot)) slots[slotName] = slot = new Slot();
            return slot;
        }

        /// <summary>
        /// Any skin name is accepted and just stored, where Spine throws when the skeleton data has
        /// no skin of that name.
        /// </summary>
        public void SetSkin(string skinName) => Skin = skinName;

        public void SetSlotsToSetupPose()
        {
            foreach (Slot slot in slots.Values) slot.R = slot.G = slot.B = slot.A = 1;
        }
    }

    public class TrackEntry
    {
        public const float PlaceholderLength = 0.5f;

        internal string animationName;
        internal bool loop;
        internal float trackTime;

        public float AnimationEnd => PlaceholderLength;

        /// <summary>Wraps when looping, and stops at the end otherwise.</summary>
        public float AnimationTime => loop ? trackTime % AnimationEnd : Mathf.Min(trackTime, AnimationEnd);
    }

    public class AnimationState
    {
        internal readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();

        /// <summary>
        /// Any animation name is accepted, where Spine throws when the skeleton data has no
        /// animation of that name.
        /// </summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) =>
            tracks[trackIndex] = new TrackEntry { animationName = animationName, loop = loop };

        public TrackEntry GetCurrent(int trackIndex) => tracks.TryGetValue(trackIndex, out TrackEntry entry) ? entry : null;
    }
}

namespace Spine.Unity
{
    public class SkeletonAnimation : MonoBehaviour
    {
        public float timeScale = 1;
        public bool loop = true;
        [System.NonSerialized] private Skeleton skeleton;
        [System.NonSerialized] private AnimationState animationState;

        public Skeleton Skeleton => skeleton ??= new Skeleton();
        public AnimationState state => animationState ??= new AnimationState();

        /// <summary>The animation on track 0; setting it empty clears the track.</summary>
        public string AnimationName
        {
            get => state.GetCurrent(0)?.animationName;
            set
            {
                if (string.IsNullOrEmpty(value)) state.tracks.Remove(0);
                else if (value != AnimationName) state.SetAnimation(0, value, loop);
            }
        }

        private void Update()
        {
            foreach (TrackEntry entry in state.tracks.Values) entry.trackTime += Time.deltaTime * timeScale;
        }
    }

    public static class SkeletonExtensions
    {
        public static void SetColor(this Slot slot, Color color)
        {
            slot.R = color.r;
            slot.G = color.g;
            slot.B = color.b;
            slot.A = color.a;
        }
    }
}
