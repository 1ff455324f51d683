/*
 * Holds a gesture file's name and its observable list of markers. The serializer fills this
 * structure on load and writes it on save. SetupClips walks the markers and points each one's clip
 * Tag back at the marker that owns it.
 */
using System;
using System.Collections.ObjectModel;

namespace Gesturelib
{
    public class bwGestureFile
    {
        private string m_FileName = String.Empty;
        private ObservableCollection<bwGestureMarker> m_Markers = new ObservableCollection<bwGestureMarker>();

        public bwGestureFile()
        {
        }

        public bwGestureFile(string fileName)
        {
            m_FileName = fileName;
        }

        /// <summary>
        /// Stores the given collection itself, so later changes made through either reference show
        /// in both.
        /// </summary>
        public bwGestureFile(ObservableCollection<bwGestureMarker> markers)
        {
            m_Markers = markers;
        }

        public string FileName
        {
            get { return m_FileName; }
            set { m_FileName = value; }
        }

        public ObservableCollection<bwGestureMarker> Markers
        {
            get { return m_Markers; }
            set { m_Markers = value; }
        }

        /// <summary>
        /// Call after a marker's Clip has been replaced from outside its constructor, so the new
        /// clip's Tag again refers to that marker.
        /// </summary>
        public void SetupClips()
        {
            foreach (bwGestureMarker marker in Markers)
            {
                marker.Clip.Tag = marker;
            }
        }
    }
}
