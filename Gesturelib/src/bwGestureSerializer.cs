/*
 * Reads and writes a gesture file as XML: a bwGestureFile root holding FileName and a Markers
 * list, each marker carrying Position, Name, Dir, Length and a Clip with six float fields. Saving
 * writes the crop-shifted position when a clip starts past frame zero, and loading subtracts that
 * shift again, so the two methods must stay in step. Loading a path that does not exist yields an
 * empty file object named after that path, which a later save will create.
 */
using System;
using System.Xml.Linq;
using System.IO;

namespace Gesturelib
{
    /// <summary>
    /// Holds no state: both methods take everything they need as arguments, so one instance can be
    /// reused.
    /// </summary>
    public class bwGestureSerializer
    {
        /// <summary>
        /// Deserialize file into bwGestureFile structure
        /// </summary>
        /// <param name="filename">xml file name</param>
        /// <returns>bwGestureFile</returns>
        public bwGestureFile DeSerializeObject(string filename)
        {
            if (!File.Exists(filename))
            {
                return new bwGestureFile(filename);
            }

            bwGestureFile gestureFileObj = new bwGestureFile();
            XDocument xDoc = XDocument.Load(filename);
            XElement xRoot = xDoc.Element("bwGestureFile");
            XElement xFilename = xRoot.Element("FileName");
            XElement xMarkers = xRoot.Element("Markers");
            // The FileName stored inside the XML, not the path just loaded, becomes the object's
            // name, and SerializeObject later saves to it.
            gestureFileObj.FileName = xFilename.Value;

            // Only direct bwGestureMarker children of Markers are read; other elements there are
            // ignored, and an empty Markers element gives an empty list.
            foreach (XElement xMarker in xMarkers.Elements("bwGestureMarker"))
            {
                XElement xMarkerPosition = xMarker.Element("Position");
                XElement xMarkerName = xMarker.Element("Name");
                XElement xMarkerDir = xMarker.Element("Dir");
                XElement xMarkerLength = xMarker.Element("Length");
                XElement xMarkerClip = xMarker.Element("Clip");

                int markerPosition;
                // Position may be negative, but Length must be an unsigned whole number, so text
                // such as "-5" or "1.5" for Length throws below.
                if (!int.TryParse(xMarkerPosition.Value, out markerPosition))
                {
                    throw new Exception("Failed to parse <Position> value: " + xMarkerPosition.Value);
                }

                uint markerLength;
                if (!uint.TryParse(xMarkerLength.Value, out markerLength))
                {
                    throw new Exception("Failed to parse <Length> value: " + xMarkerLength.Value);
                }

                // parse gesture clip
                XElement xGestureClipStartFrame = xMarkerClip.Element("StartFrame");
                XElement xGestureClipEndFrame = xMarkerClip.Element("EndFrame");
                XElement xGestureClipRate = xMarkerClip.Element("Rate");
                XElement xGestureClipMaxWeight = xMarkerClip.Element("MaxWeight");
                XElement xGestureClipBlendInTime = xMarkerClip.Element("BlendInTime");
                XElement xGestureClipBlendOutTime = xMarkerClip.Element("BlendOutTime");
                float startFrame, endFrame, rate, maxWeight, blendInTime, blendOutTime;
                // All six clip values must parse as floats or the whole load stops; the
                // short-circuit means the first bad field ends the check.
                if (!float.TryParse(xGestureClipStartFrame.Value, out startFrame) ||
                    !float.TryParse(xGestureClipEndFrame.Value, out endFrame) ||
                    !float.TryParse(xGestureClipRate.Value, out rate) ||
                    !float.TryParse(xGestureClipMaxWeight.Value, out maxWeight) ||
                    !float.TryParse(xGestureClipBlendInTime.Value, out blendInTime) ||
                    !float.TryParse(xGestureClipBlendOutTime.Value, out blendOutTime))
                {
                    throw new Exception("Failed to parse Gesture Clip data");
                }

                // The clip is built first so the marker constructor adopts it and tags it with the
                // marker instead of making a default clip.
                bwGestureClip gestureClip = new bwGestureClip(startFrame, endFrame, rate, maxWeight, blendInTime, blendOutTime);
                // An empty Dir element loads as an empty string, so a marker saved with a null Dir
                // comes back with an empty one.
                bwGestureMarker markerObj = new bwGestureMarker(xMarkerName.Value, markerPosition, xMarkerDir.Value, markerLength, gestureClip);

                // bake in gesture cropping
                if (gestureClip.StartFrame != 0.0f)
                {
                    int adjustment = (int)(markerLength * gestureClip.StartFrame);
                    markerObj.Position -= adjustment;
                }

                gestureFileObj.Markers.Add(markerObj);
            }

            return gestureFileObj;
        }

        /// <summary>
        /// Serialize bwGestureFile object to XML file
        /// </summary>
        /// <param name="gestureFileObj"></param>
        public void SerializeObject(bwGestureFile gestureFileObj)
        {
            XDocument xDoc = new XDocument();
            XElement xRoot = new XElement("bwGestureFile");
            xDoc.Add(xRoot);

            XElement xFilename = new XElement("FileName")
            {
                Value = gestureFileObj.FileName
            };
            xRoot.Add(xFilename);

            XElement xMarkers = new XElement("Markers");
            xRoot.Add(xMarkers);

            // Markers are written in collection order, which is the order the loader adds them
            // back.
            foreach (bwGestureMarker markerObj in gestureFileObj.Markers)
            {
                XElement markerElement = new XElement("bwGestureMarker");
                // Each element is attached to its parent before it is filled; the loader finds
                // children by name, so their order inside a marker does not matter to it.
                xMarkers.Add(markerElement);

                // store value after bwGestureClip cropping has been pulled in
                // will build out cropped clip on load
                XElement xMarkerPosition = new XElement("Position");
                // This must use the same zero test as the loader's adjustment, or positions would
                // drift by the crop offset on every save and load.
                xMarkerPosition.Value = (markerObj.Clip.StartFrame != 0.0f) ? markerObj.CropPosition.ToString() : markerObj.Position.ToString();
                markerElement.Add(xMarkerPosition);

                XElement xNameElement = new XElement("Name")
                {
                    Value = markerObj.Name
                };
                markerElement.Add(xNameElement);

                XElement xDirElement = new XElement("Dir")
                {
                    // A marker made without a direction has a null Dir, written as an empty element.
                    Value = markerObj.Dir ?? string.Empty
                };
                markerElement.Add(xDirElement);

                XElement xLengthElement = new XElement("Length")
                {
                    Value = markerObj.Length.ToString()
                };
                markerElement.Add(xLengthElement);

                XElement xClipElement = new XElement("Clip");
                markerElement.Add(xClipElement);

                XElement xGestureClipStartFrame = new XElement("StartFrame")
                {
                    Value = markerObj.Clip.StartFrame.ToString()
                };
                xClipElement.Add(xGestureClipStartFrame);

                XElement xGestureClipEndFrame = new XElement("EndFrame")
                {
                    Value = markerObj.Clip.EndFrame.ToString()
                };
                xClipElement.Add(xGestureClipEndFrame);

                XElement xGestureClipRate = new XElement("Rate")
                {
                    Value = markerObj.Clip.Rate.ToString()
                };
                xClipElement.Add(xGestureClipRate);

                XElement xGestureClipMaxWeight = new XElement("MaxWeight")
                {
                    Value = markerObj.Clip.MaxWeight.ToString()
                };
                xClipElement.Add(xGestureClipMaxWeight);

                XElement xGestureClipBlendInTime = new XElement("BlendInTime")
                {
                    Value = markerObj.Clip.BlendInTime.ToString()
                };
                xClipElement.Add(xGestureClipBlendInTime);

                XElement xGestureClipBlendOutTime = new XElement("BlendOutTime")
                {
                    Value = markerObj.Clip.BlendOutTime.ToString()
                };
                xClipElement.Add(xGestureClipBlendOutTime);
            }

            // Saves to the object's FileName, replacing any file already there.
            xDoc.Save(gestureFileObj.FileName);
        }
    }
}
