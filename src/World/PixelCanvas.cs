/*
 * Rasterizes shapes into a row-major Color32 array with y pointing up, then uploads it to a
 * point-filtered texture and wraps it in a Sprite. Every shape writes through Set, which clips, so
 * shapes may extend past the canvas edges. Shapes test pixel centres (x + 0.5), and later calls
 * overwrite earlier ones, so call order decides layering.
 */
using System.Collections.Generic;
using UnityEngine;

namespace KhmerAdventure.World
{
    /// <summary>
    /// Tiny software rasterizer for building textures from code. Pixels are
    /// "easel" coordinates: (0,0) is the bottom-left of the canvas. All the
    /// shape primitives the sprite factory needs live here.
    /// </summary>
    public sealed class PixelCanvas
    {
        public readonly int Width, Height;
        private readonly Color32[] pixels;

        public PixelCanvas(int width, int height)
        {
            Width = width;
            Height = height;
            pixels = new Color32[width * height];
        }

        public void Set(int x, int y, Color32 c)
        {
            // Casting to uint turns negative coordinates into huge values, so one comparison
            // rejects both below-zero and past-edge coordinates.
            if ((uint)x >= (uint)Width || (uint)y >= (uint)Height) return;
            // Row-major layout: on a 16-wide canvas, (3, 2) is index 2 * 16 + 3 = 35.
            pixels[y * Width + x] = c;
        }

        /// <summary>
        /// Coordinates must lie on the canvas, because this indexes the array directly instead of
        /// going through Set's check.
        /// </summary>
        public Color32 Get(int x, int y) => pixels[y * Width + x];

        public void Fill(Color32 c)
        {
            for (var i = 0; i < pixels.Length; i++) pixels[i] = c;
        }

        public void Rect(int x, int y, int w, int h, Color32 c)
        {
            for (var yy = y; yy < y + h; yy++)
                for (var xx = x; xx < x + w; xx++) Set(xx, yy, c);
        }

        public void Ellipse(float cx, float cy, float rx, float ry, Color32 c)
        {
            // The bounding box is rounded outward so that every pixel whose centre could fall
            // inside the ellipse gets tested.
            var x0 = Mathf.FloorToInt(cx - rx);
            var x1 = Mathf.CeilToInt(cx + rx);
            var y0 = Mathf.FloorToInt(cy - ry);
            var y1 = Mathf.CeilToInt(cy + ry);
            for (var y = y0; y <= y1; y++)
                for (var x = x0; x <= x1; x++)
                {
                    // This is the pixel centre's offset in radius units. For the shadow, with cx =
                    // 6 and rx = 6, pixel 0 gives (0.5 - 6) / 6 ≈ -0.92, which is inside.
                    var dx = (x + 0.5f - cx) / rx;
                    var dy = (y + 0.5f - cy) / ry;
                    if (dx * dx + dy * dy <= 1f) Set(x, y, c);
                }
        }

        public void Triangle(Vector2 a, Vector2 b, Vector2 c, Color32 col)
        {
            var minX = Mathf.FloorToInt(Mathf.Min(a.x, Mathf.Min(b.x, c.x)));
            var maxX = Mathf.CeilToInt(Mathf.Max(a.x, Mathf.Max(b.x, c.x)));
            var minY = Mathf.FloorToInt(Mathf.Min(a.y, Mathf.Min(b.y, c.y)));
            var maxY = Mathf.CeilToInt(Mathf.Max(a.y, Mathf.Max(b.y, c.y)));
            for (var y = minY; y <= maxY; y++)
                for (var x = minX; x <= maxX; x++)
                {
                    var p = new Vector2(x + 0.5f, y + 0.5f);
                    var e1 = Edge(a, b, p);
                    var e2 = Edge(b, c, p);
                    var e3 = Edge(c, a, p);
                    // Accepting all-non-negative or all-non-positive edge values makes the fill
                    // work for either winding order. Zero counts as inside, so pixels exactly on
                    // an edge are filled.
                    if ((e1 >= 0 && e2 >= 0 && e3 >= 0) || (e1 <= 0 && e2 <= 0 && e3 <= 0))
                        Set(x, y, col);
                }
        }

        public void Line(Vector2 a, Vector2 b, float thickness, Color32 c)
        {
            // This stamps about two discs per unit of length. From (30,40) to (42,40), the
            // distance is 12, so steps = 25, giving 26 discs spaced 0.48 apart.
            var steps = Mathf.CeilToInt(Vector2.Distance(a, b) * 2f) + 1;
            // A radius of at least 0.6 keeps a 1-pixel line solid, since a disc of radius 0.5 can
            // miss pixel centres.
            var r = Mathf.Max(0.6f, thickness * 0.5f);
            for (var i = 0; i <= steps; i++)
            {
                var p = Vector2.Lerp(a, b, i / (float)steps);
                Ellipse(p.x, p.y, r, r, c);
            }
        }

        /// <summary>Scatter isolated re-colored pixels to give flat fills texture.</summary>
        public void Speckle(System.Random rng, float chance, Color32 c)
        {
            // Only pixels with alpha above zero are recoloured, so transparent areas stay empty.
            // One random draw is used per opaque pixel, so the number of draws taken from a shared
            // seed depends on how many pixels are filled.
            for (var i = 0; i < pixels.Length; i++)
                if (pixels[i].a > 0 && rng.NextDouble() < chance) pixels[i] = c;
        }

        /// <summary>
        /// Builds a texture from ASCII rows. The first row printed is the TOP of
        /// the sprite, which keeps the art readable in source.
        /// </summary>
        public static PixelCanvas FromRows(string[] rows, Dictionary<char, Color32> palette)
        {
            // Width comes from the first row and height from the row count. The loop flips rows,
            // so row 0 lands at y = Height - 1. Characters missing from the palette leave the
            // default Color32, which is fully transparent.
            var canvas = new PixelCanvas(rows[0].Length, rows.Length);
            for (var row = 0; row < rows.Length; row++)
                for (var col = 0; col < rows[row].Length; col++)
                    if (palette.TryGetValue(rows[row][col], out var c))
                        canvas.Set(col, rows.Length - 1 - row, c);
            return canvas;
        }

        public Sprite ToSprite(string name, Vector2 pivot, bool tiled = false, int pixelsPerUnit = 16)
        {
            var texture = new Texture2D(Width, Height, TextureFormat.RGBA32, false)
            {
                name = name,
                filterMode = FilterMode.Point,
                wrapMode = tiled ? TextureWrapMode.Repeat : TextureWrapMode.Clamp
            };
            // SetPixels32 takes pixels left to right and bottom to top, which matches this array's
            // layout. Apply uploads the data to the GPU.
            texture.SetPixels32(pixels);
            texture.Apply();
            var sprite = Sprite.Create(texture, new Rect(0, 0, Width, Height), pivot, pixelsPerUnit);
            sprite.name = name;
            return sprite;
        }

        /// <summary>
        /// This is the 2D cross product of ab and ap. Its sign tells which side of the line through
        /// a and b the point p lies on.
        /// </summary>
        private static float Edge(Vector2 a, Vector2 b, Vector2 p) =>
            (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
    }
}
