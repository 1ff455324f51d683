using System;

namespace Gesturelib
{
    /// <summary>
    /// Clip settings of a marker: StartFrame and EndFrame are fractions of the marker's Length.
    /// Tag points back at the marker that owns the clip.
    /// </summary>
    public class bwGestureClip
    {
        /// <summary>
        /// The whole clip, at normal rate and full weight, with no blend times.
        /// </summary>
        public bwGestureClip(bwGestureMarker marker)
            : this(0.0f, 1.0f, 1.0f, 1.0f, 0.0f, 0.0f)
        {
            Tag = marker;
        }

        public bwGestureClip(float startFrame, float endFrame, float rate, float maxWeight, float blendInTime, float blendOutTime)
        {
            StartFrame = startFrame;
            EndFrame = endFrame;
            Rate = rate;
            MaxWeight = maxWeight;
            BlendInTime = blendInTime;
            BlendOutTime = blendOutTime;
        }

        public float StartFrame { get; set; }
        public float EndFrame { get; set; }
        public float Rate { get; set; }
        public float MaxWeight { get; set; }
        public float BlendInTime { get; set; }
        public float BlendOutTime { get; set; }
        public bwGestureMarker Tag { get; set; }
    }
}
