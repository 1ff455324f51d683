/*
 * Describes one gesture marker: a name, a start Position, an optional Dir and a Length, paired
 * with a clip whose StartFrame and EndFrame are multiplied by Length to crop it. Every constructor
 * ends in the full one, which supplies a clip when none is given and tags the clip with its
 * marker.
 */
using System;

namespace Gesturelib
{
    public class bwGestureMarker
    {
        public bwGestureMarker(string name, int position, string dir, uint length, bwGestureClip clip = null)
        {
            Name = name;
            Position = position;
            Dir = dir;
            Length = length;
            Clip = clip ?? new bwGestureClip(this);
            Clip.Tag = this;
        }

        public bwGestureMarker(string name, int position, uint length)
            : this(name, position, null, length, null)
        {
        }

        public bwGestureMarker(string name, int position)
            : this(name, position, 0u)
        {
        }

        public string Name { get; set; }
        public int Position { get; set; }
        public string Dir { get; set; }
        public uint Length { get; set; }
        public bwGestureClip Clip { get; set; }

        /// <summary>
        /// Example: Length 200, StartFrame 0.25 and EndFrame 0.75 give cropStart 50 and cropEnd
        /// 150, so CropLength is 100; each product is truncated before subtracting.
        /// </summary>
        public uint CropLength { get {
                uint cropStart = (uint)(Length * Clip.StartFrame);
                uint cropEnd = (uint)(Length * Clip.EndFrame);
                return cropEnd - cropStart;
            }
        }

        /// <summary>
        /// With Position 1000 and that clip, the cropped marker starts at 1050, the value the
        /// serializer saves.
        /// </summary>
        public int CropPosition { get {
                return Position + (int)(Clip.StartFrame * Length);
            }
        }

        public override string ToString()
        {
            // Warning: ItemsControl strips all String properties off a collection item, depends on ToString()
            // http://stackoverflow.com/questions/8627679/binding-a-combobox-with-itemssource-does-not-work-when-the-observablecollection
            return Name;
        }
    }
}
