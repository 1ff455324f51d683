/*
 * Round-trips gesture marker files through bwGestureSerializer and checks what loading changes:
 * each marker comes back with a clip linked to it, a left-out direction reads as empty, and crop
 * values are applied on load and written back on save. A path with no file behind it gives an
 * empty file instead of an error, and a bad value fails loading with a message naming the element
 * and its text.
 */
namespace Tests
{
    using System;
    using System.IO;
    using Gesturelib;
    using Xunit;

    public class GestureTests
    {
        [Fact]
        public void SaveAndLoadBakesCroppingInAndOut()
        {
            string path = Path.GetTempFileName();
            // The file object carries its path, so SerializeObject below writes to the temp file
            // and DeSerializeObject(path) reads that same file back.
            bwGestureFile file = new bwGestureFile(path);
            file.Markers.Add(new bwGestureMarker("nod", 100, "left", 200u));
            file.Markers.Add(new bwGestureMarker("wave", 1000, "right", 400u, new bwGestureClip(0.25f, 0.75f, 1.0f, 0.8f, 0.1f, 0.2f)));
            file.Markers.Add(new bwGestureMarker("blink", 5, 50u));
            bwGestureSerializer serializer = new bwGestureSerializer();
            serializer.SerializeObject(file);

            bwGestureFile loaded = serializer.DeSerializeObject(path);

            Assert.Equal(3, loaded.Markers.Count);
            Assert.Equal(string.Empty, loaded.Markers[2].Dir);
            Assert.Equal(100, loaded.Markers[0].Position);
            Assert.Equal(200u, loaded.Markers[0].CropLength);
            // The first marker was made without a clip, yet it loads with one whose EndFrame is
            // 1.0.
            Assert.Equal(1.0f, loaded.Markers[0].Clip.EndFrame);
            Assert.Same(loaded.Markers[1], loaded.Markers[1].Clip.Tag);
            // The second marker was made at 1000 with 400 and comes back at Position 1000 but
            // CropPosition 1100 and CropLength 200; saving it again writes 1100 as the Position.
            Assert.Equal(1100 - 100, loaded.Markers[1].Position);
            Assert.Equal(1100, loaded.Markers[1].CropPosition);
            Assert.Equal(200u, loaded.Markers[1].CropLength);
            Assert.Equal(0.2f, loaded.Markers[1].Clip.BlendOutTime);
            serializer.SerializeObject(loaded);
            Assert.Contains("<Position>1100</Position>", File.ReadAllText(path));
        }

        [Fact]
        public void MissingFileGivesAnEmptyFileKeepingTheName()
        {
            bwGestureFile file = new bwGestureSerializer().DeSerializeObject("no-such-gesture-file.xml");
            Assert.Equal("no-such-gesture-file.xml", file.FileName);
            Assert.Empty(file.Markers);
        }

        [Theory]
        [InlineData("<Position>x</Position><Name>a</Name><Dir/><Length>10</Length>", "Failed to parse <Position> value: x")]
        [InlineData("<Position>1</Position><Name>a</Name><Dir/><Length>-1</Length>", "Failed to parse <Length> value: -1")]
        [InlineData("<Position>1</Position><Name>a</Name><Dir/><Length>10</Length><Clip><StartFrame>0</StartFrame><EndFrame>q</EndFrame><Rate>1</Rate><MaxWeight>1</MaxWeight><BlendInTime>0</BlendInTime><BlendOutTime>0</BlendOutTime></Clip>", "Failed to parse Gesture Clip data")]
        public void ParseErrorsNameTheValue(string marker, string message)
        {
            string path = Path.GetTempFileName();
            // Each marker gets an extra empty Clip element after the case's own elements, so the
            // third case carries a filled clip followed by an empty one.
            File.WriteAllText(path, "<bwGestureFile><FileName>f</FileName><Markers><bwGestureMarker>" + marker + "<Clip/></bwGestureMarker></Markers></bwGestureFile>");
            // Assert.Throws in xUnit matches the exact type, so these failures must be plain
            // Exception, not a subclass of it.
            Exception e = Assert.Throws<Exception>(() => new bwGestureSerializer().DeSerializeObject(path));
            Assert.Equal(message, e.Message);
        }
    }
}
