/*
 * Tests the drawing and sound helpers through their results alone. The canvas tests fill shapes on
 * small 8 by 8 canvases and read single pixels back to check coverage, clipping, winding and row
 * order. The sound test reads every sample of each clip to find its loudest point.
 */
using System.Collections.Generic;
using System.Linq;
using KhmerAdventure.Audio;
using KhmerAdventure.World;
using UnityEngine;
using Xunit;

namespace KhmerAdventure.Tests
{
    public class ArtAndSoundTests
    {
        private static readonly Color32 Red = new Color32(255, 0, 0, 255);
        /// <summary>
        /// The default Color32 has every channel at 0, which is what the tests expect an undrawn
        /// pixel to read.
        /// </summary>
        private static readonly Color32 None = default;

        [Fact]
        public void PixelCanvasShapesCoverTheirPixelsAndClipAtTheEdges()
        {
            var canvas = new PixelCanvas(8, 8);
            // The rectangle spans x from -2 to 2 and y from -2 to 1, ends excluded. After
            // clipping, only (0,0) and (1,0) are left; (2,0) and (0,1) fall just outside.
            canvas.Rect(-2, -2, 4, 3, Red);
            Assert.Equal(Red, canvas.Get(0, 0));
            Assert.Equal(Red, canvas.Get(1, 0));
            Assert.Equal(None, canvas.Get(2, 0));
            Assert.Equal(None, canvas.Get(0, 1));

            canvas = new PixelCanvas(8, 8);
            // Centre (4,4) with radius 2: (3,3) and (4,5) fall inside, while (1,4), three to the
            // left, and the corner point (6,6) do not.
            canvas.Ellipse(4, 4, 2, 2, Red);
            Assert.Equal(Red, canvas.Get(3, 3));
            Assert.Equal(Red, canvas.Get(4, 5));
            Assert.Equal(None, canvas.Get(1, 4));
            Assert.Equal(None, canvas.Get(6, 6));
            // A zero radius draws nothing.
            canvas = new PixelCanvas(8, 8);
            canvas.Ellipse(4, 4, 0, 0, Red);
            Assert.DoesNotContain(Red, Pixels(canvas));

            // Either winding fills the same pixels.
            var clockwise = new PixelCanvas(8, 8);
            // Both legs of this triangle run 8 along the axes, so (1,1) lies inside and (7,7) lies
            // beyond the long side.
            clockwise.Triangle(new Vector2(0, 0), new Vector2(0, 8), new Vector2(8, 0), Red);
            var anticlockwise = new PixelCanvas(8, 8);
            anticlockwise.Triangle(new Vector2(0, 0), new Vector2(8, 0), new Vector2(0, 8), Red);
            Assert.Equal(Pixels(clockwise), Pixels(anticlockwise));
            Assert.Equal(Red, clockwise.Get(1, 1));
            Assert.Equal(None, clockwise.Get(7, 7));
        }

        [Fact]
        public void FromRowsPutsTheFirstRowAtTheTopAndLeavesUnknownCharactersClear()
        {
            // "R." is the top row and y counts up from the bottom, so the R lands at (0,1). The
            // character '.' has no entry in the map, so it stays clear.
            var canvas = PixelCanvas.FromRows(new[] { "R.", ".." }, new Dictionary<char, Color32> { ['R'] = Red });
            Assert.Equal(Red, canvas.Get(0, 1));
            Assert.Equal(None, canvas.Get(0, 0));
            Assert.Equal(None, canvas.Get(1, 1));

            var sprite = canvas.ToSprite("Test", new Vector2(0.5f, 0f));
            // The sprite's texture keeps the canvas layout, so the red pixel is still at (0,1).
            Assert.Equal(Red, sprite.texture.GetPixel32(0, 1));
        }

        [Fact]
        public void EveryClipIsNormalisedToItsPeak()
        {
            var sounds = new SoundFactory();
            var expected = new List<(AudioClip clip, float peak)>
            {
                (sounds.VillageMusic, 0.85f), (sounds.Pickup, 0.7f), (sounds.QuestStart, 0.8f),
                (sounds.QuestComplete, 0.85f), (sounds.UiOpen, 0.45f), (sounds.UiClose, 0.45f),
            };
            expected.AddRange(sounds.Blips.Select(b => (b, 0.3f)));
            expected.AddRange(sounds.Steps.Select(s => (s, 0.22f)));

            foreach (var (clip, peak) in expected)
            {
                var samples = new float[clip.samples];
                clip.GetData(samples, 0);
                // Peaks are compared to 4 decimal places.
                Assert.Equal(peak, samples.Max(System.Math.Abs), 4);
            }
            // The loop lasts 64 eighth notes at 104 beats a minute.
            Assert.Equal(64 * 30f / 104f, sounds.VillageMusic.samples / 44100f, 2);
        }

        /// <summary>
        /// Reads the canvas row by row from the bottom: index i gives x = i % Width and y = i /
        /// Width, so on an 8-wide canvas i = 9 is (1,1).
        /// </summary>
        private static Color32[] Pixels(PixelCanvas canvas) =>
            Enumerable.Range(0, canvas.Width * canvas.Height).Select(i => canvas.Get(i % canvas.Width, i / canvas.Width)).ToArray();
    }
}
