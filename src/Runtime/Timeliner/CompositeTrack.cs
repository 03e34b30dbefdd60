/*
 * Presents several child tracks as one track and as one group, for values made of components such
 * as vectors or colors. The constructor subscribes to each child's keyframe events and re-raises
 * them with the composite as sender, so listeners only need to watch the composite. Reads such as
 * the raw keyframe list, and calls such as update marking and invalidation, are fanned out across
 * the children, while the keyframe and range editing members on the composite itself have empty
 * bodies. The ids and the name are read through delegates on every access.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.Runtime.Timeliner
{
    [ComVisible(false)]
    public class CompositeTrack : ITrackGroup, ITrack
    {
        private Type dataType;

        private Func<Guid> groupIdFunc;
        private Func<Guid> trackIdFunc;
        private Func<string> getNameFunc;
        private string parameterName;
        private IReadOnlyList<ITrack> channels;
        private bool isCollapsed;

        public event EventHandler<Keyframe>    KeyFrameAdded;
        public event EventHandler<Keyframe>    KeyFrameRemoved;
        public event EventHandler              KeyFramesChanged;
        public event EventHandler              CollapsedChanged;

        /// <summary>
        /// The children also serve as this group's track list, so a walk over the group tree sees
        /// each component track here.
        /// </summary>
        public IReadOnlyList<ITrack> Tracks => this.channels;
        /// <summary>
        /// A new empty list is returned on every access, so recursive group walks stop at a
        /// composite.
        /// </summary>
        public List<TrackGroup> Children => new List<TrackGroup>();
        public TrackDetails Details => new TrackDetails();

        public CompositeTrack(
            Type dataType, 
            Func<Guid> groupIdFunc, 
            Func<Guid> trackIdFunc, 
            Func<string> getNameFunc,
            string parameterName, 
            IReadOnlyList<ITrack> channels)
        {
            this.groupIdFunc = groupIdFunc;
            this.trackIdFunc = trackIdFunc;
            this.dataType = dataType;

            this.channels = channels;
            this.getNameFunc = getNameFunc;
            this.parameterName = parameterName;


            // Each child's events are hooked once here. The handlers ignore the child's sender and
            // arguments and forward to the Raise methods at the end of the class.
            for (int i = 0; i < channels.Count; i++)
            {
                this.channels[i].KeyFrameAdded += (s, e) => this.RaiseKeyFrameAdded();
                this.channels[i].KeyFrameRemoved += (s, e) => this.RaiseKeyFrameRemoved();
                this.channels[i].KeyFramesChanged += (s, e) => this.RaiseKeyFrameChanged();
            }
        }

        public string Name
        {
            // The delegate runs on each read, so a name built from a node's title picks up later
            // renames.
            get => getNameFunc();
            // Assigning a name replaces the delegate with one that returns a fixed value.
            // ResetName instead swaps in any delegate.
            set => getNameFunc = () => value;
        }

        public bool IsCollapsed
        {
            get => isCollapsed;
            set
            {
                // The event fires only when the state actually changes.
                if (isCollapsed != value)
                {
                    isCollapsed = value;
                    CollapsedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public Type DataType => dataType;

        public IReadOnlyList<Keyframe> RawKeyFrames
        {
            get
            {
                var keyframes = new List<Keyframe>();
                
                for (int i = 0; i < this.channels.Count; i++)
                    keyframes.AddRange(this.channels[i].RawKeyFrames);

                // Merges all children's keyframes into one time-ordered list, built anew on each
                // read. For example, X keys at 1 and 3 and a Y key at 2 give 1, 2, 3.
                keyframes.Sort((k1, k2) => k1.Time < k2.Time ? -1 : 1);

                return keyframes;
            }
        }
        
        public IReadOnlyList<KeyframeGroup> Ranges => new KeyframeGroup[0];
        public Guid TrackId => trackIdFunc();
        public Guid GroupId => groupIdFunc();
        public string ParameterName => parameterName;
        /// <summary>
        /// Always reports false and discards writes.
        /// </summary>
        public bool ShowDetails { get => false;  set { } }
        public int DetailsHeight { get; set; }

        public bool Looped { get; set; }

        public Vector2 DetailsRange { get; set; }

        public void MarkUpdate()
        {
            for (int i = 0; i < this.channels.Count; i++)
            {
                this.channels[i].MarkUpdate();
            }
        }

        public void Invalidate()
        {
            for (int i = 0; i < this.channels.Count; i++)
            {
                this.channels[i].Invalidate();
            }
        }

        public void RemoveKeyFrame(Keyframe keyframe)
        {
            
        }

        public void AddKeyFrames(params Keyframe[] keyframes)
        {
        }
        public void AddRange(KeyframeGroup range)
        {
        }

        public void RemoveRange(KeyframeGroup range)
        {
        }

        public void ResetName(Func<string> name)
        {
            this.getNameFunc = name;
        }

        private void RaiseKeyFrameAdded() => KeyFrameAdded?.Invoke(this, null);

        private void RaiseKeyFrameRemoved() => KeyFrameRemoved?.Invoke(this, null);

        private void RaiseKeyFrameChanged() => KeyFramesChanged?.Invoke(this, EventArgs.Empty);
    }
}
