/*
 * Draws every sprite once, in the constructor, from code on PixelCanvas and keeps them in
 * read-only properties. It also maps string ids to NPC and item sprites. A single fixed-seed
 * Random feeds the Grass and then the Path speckle, so the textures are identical on every run and
 * depend on that call order. Ground tiles use a centre pivot and repeat wrapping. Objects and
 * characters use a bottom pivot, so a placed object's position is the point it stands on. Npc
 * falls back to the player sprite, while ItemIcon returns null for a null or unknown icon.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace KhmerAdventure.World
{
    /// <summary>
    /// Every sprite in the village is drawn from code.
    /// </summary>
    public sealed class SpriteFactory
    {
        /// <summary>
        /// With a bottom-centre pivot, the transform position sits at the sprite's base, which
        /// keeps a stilt house or palm rooted at the coordinate it is placed on.
        /// </summary>
        private static readonly Vector2 Bottom = new Vector2(0.5f, 0f);
        private static readonly Vector2 Center = new Vector2(0.5f, 0.5f);

        public Sprite Grass { get; }
        public Sprite Path { get; }
        public Sprite Paddy { get; }
        public Sprite Pond { get; }
        public Sprite House { get; }
        public Sprite SugarPalm { get; }
        public Sprite Stupa { get; }
        public Sprite Lotus { get; }
        public Sprite Shadow { get; }
        public Sprite Player { get; }
        public Sprite Grandma { get; }
        public Sprite Grandpa { get; }
        public Sprite PalmSugar { get; }
        public Sprite Krama { get; }

        private readonly Dictionary<string, Sprite> npcs;
        private readonly Dictionary<string, Sprite> items;

        public SpriteFactory()
        {
            // Grass draws from this sequence before Path does, so adding, removing or reordering a
            // draw that uses rng changes the look of every later texture.
            var rng = new System.Random(7);
            Grass = DrawGrass(rng);
            Path = DrawPath(rng);
            Paddy = DrawPaddy();
            Pond = DrawPond();
            House = DrawHouse();
            SugarPalm = DrawSugarPalm();
            Stupa = DrawStupa();
            Lotus = DrawLotus();
            Shadow = DrawShadow();
            Player = DrawPlayer();
            Grandma = DrawGrandma();
            Grandpa = DrawGrandpa();
            PalmSugar = DrawPalmSugar();
            Krama = DrawKrama();

            npcs = new Dictionary<string, Sprite>
            {
                ["yeay_sophea"] = Grandma,
                ["ta_vuthy"] = Grandpa
            };
            // Keys must match the icon strings in items.json.
            items = new Dictionary<string, Sprite>
            {
                ["lotus"] = Lotus,
                ["palm_sugar"] = PalmSugar,
                ["krama"] = Krama
            };
        }

        /// <summary>
        /// An unknown id returns the player sprite instead of failing. Unlike ItemIcon, a null id
        /// reaches TryGetValue, which throws for null keys.
        /// </summary>
        public Sprite Npc(string npcId) => npcs.TryGetValue(npcId, out var s) ? s : Player;

        /// <summary>
        /// The null check runs first because Dictionary throws on a null key. Callers must handle a
        /// null result for icons with no sprite.
        /// </summary>
        public Sprite ItemIcon(string icon) =>
            icon != null && items.TryGetValue(icon, out var s) ? s : null;

        /// <summary>
        /// Alpha defaults to 255, so only the translucent shadow passes it explicitly.
        /// </summary>
        private static Color32 C(byte r, byte g, byte b, byte a = 255) => new Color32(r, g, b, a);

        // ---------------------------------------------------------------
        // Environment
        // ---------------------------------------------------------------

        private static Sprite DrawGrass(System.Random rng)
        {
            var t = new PixelCanvas(32, 32);
            t.Fill(C(106, 168, 79));
            // The second speckle can overwrite pixels from the first: about 12% of pixels are
            // darkened, then about 5% are lightened.
            t.Speckle(rng, 0.12f, C(92, 150, 68));
            t.Speckle(rng, 0.05f, C(128, 186, 94));
            for (var i = 0; i < 6; i++)
            {
                // The tuft covers x-1 to x+1 and y to y+1. Drawing x from 1 to 30 and y from 0 to
                // 29 keeps all three pixels inside the 32×32 tile.
                var x = rng.Next(1, 31);
                var y = rng.Next(0, 30);
                t.Set(x, y, C(78, 134, 58));
                t.Set(x - 1, y + 1, C(78, 134, 58));
                t.Set(x + 1, y + 1, C(78, 134, 58));
            }
            return t.ToSprite("Grass", Center, tiled: true);
        }

        private static Sprite DrawPath(System.Random rng)
        {
            var t = new PixelCanvas(32, 32);
            t.Fill(C(214, 186, 132));
            t.Speckle(rng, 0.15f, C(198, 168, 114));
            t.Speckle(rng, 0.02f, C(168, 146, 112));
            return t.ToSprite("Path", Center, tiled: true);
        }

        private static Sprite DrawPaddy()
        {
            var t = new PixelCanvas(16, 16);
            t.Fill(C(112, 158, 120));
            // On a 16-pixel tile, lighter rows at y = 7 and y = 15 repeat as a furrow every 8
            // pixels when tiled.
            t.Rect(0, 7, 16, 1, C(130, 176, 140));
            t.Rect(0, 15, 16, 1, C(130, 176, 140));
            // A few rice shoots.
            var green = C(150, 205, 80);
            var deep = C(110, 170, 64);
            // For the shoot at (15, 10), the x + 1 pixels land at x = 16, and Set discards them.
            foreach (var (x, y) in new[] { (3, 2), (11, 2), (7, 10), (15, 10) })
            {
                t.Set(x, y, deep);
                t.Set(x, y + 1, green);
                t.Set(x - 1, y + 2, green);
                t.Set(x + 1, y + 2, green);
                t.Set(x - 1, y + 3, green);
                t.Set(x + 1, y + 3, green);
            }
            return t.ToSprite("Paddy", Center, tiled: true);
        }

        private static Sprite DrawPond()
        {
            // At 16 pixels per unit, 112×64 pixels spans 7×4 world units.
            var t = new PixelCanvas(112, 64);
            // pond floor and stone rim
            t.Ellipse(56, 32, 55, 31, C(150, 128, 92));
            // Each ellipse overwrites the one before it. The 55 to 52 radius step leaves a 3-pixel
            // stone rim, and the third ellipse sits 3 pixels higher for a lighter shallow area.
            t.Ellipse(56, 32, 52, 28, C(58, 120, 170));
            t.Ellipse(56, 35, 46, 22, C(72, 140, 190));
            // glints
            t.Line(new Vector2(30, 40), new Vector2(42, 40), 1f, C(150, 200, 230));
            t.Line(new Vector2(66, 22), new Vector2(80, 22), 1f, C(150, 200, 230));
            // lily pads
            foreach (var (x, y) in new[] { (24, 26), (38, 18), (74, 40), (86, 28), (52, 46), (62, 14) })
            {
                t.Ellipse(x, y, 5f, 3.5f, C(70, 140, 70));
                // The triangle is painted in the inner water colour to cut a wedge notch out of
                // each pad.
                t.Triangle(new Vector2(x, y), new Vector2(x + 6, y + 1), new Vector2(x + 6, y - 2), C(72, 140, 190));
            }
            return t.ToSprite("Pond", Bottom, pixelsPerUnit: 16);
        }

        private static Sprite DrawHouse()
        {
            var wood = C(150, 98, 58);
            var woodDark = C(104, 66, 38);
            var plaster = C(186, 132, 80);
            var roofRed = C(170, 56, 44);
            var roofDark = C(128, 40, 34);
            var gold = C(226, 180, 70);
            var dark = C(58, 38, 28);

            var t = new PixelCanvas(64, 64);

            // Stilts
            foreach (var x in new[] { 7, 19, 42, 54 })
            {
                // The stilts run from y = 0 to 16, up to the floor line drawn at y = 16.
                t.Rect(x, 0, 3, 17, woodDark);
            }
            // ladder up to the door
            t.Rect(26, 0, 2, 17, wood);
            t.Rect(34, 0, 2, 17, wood);
            // The rungs sit at y = 2, 6, 10 and 14 and span both rails, from x = 26 to 35.
            for (var y = 2; y < 17; y += 4) t.Rect(26, y, 10, 1, wood);

            // Wall
            t.Rect(3, 16, 58, 3, woodDark);     // shadow line
            t.Rect(5, 19, 54, 18, plaster);
            // The vertical battens fall at x = 8, 13 and so on up to 53, drawn over the plaster.
            for (var x = 8; x < 58; x += 5) t.Rect(x, 19, 1, 18, wood);

            // Windows
            t.Rect(12, 24, 9, 8, dark);
            t.Rect(43, 24, 9, 8, dark);
            t.Rect(16, 24, 1, 8, wood);
            t.Rect(47, 24, 1, 8, wood);

            // Door
            t.Rect(27, 19, 10, 14, dark);

            // Roof: stacked red tiers with a gold gable.
            t.Triangle(new Vector2(0, 35), new Vector2(64, 35), new Vector2(32, 63), roofDark);
            t.Triangle(new Vector2(4, 37), new Vector2(60, 37), new Vector2(32, 60), roofRed);
            t.Triangle(new Vector2(24, 38), new Vector2(40, 38), new Vector2(32, 52), gold);
            t.Triangle(new Vector2(27, 39), new Vector2(37, 39), new Vector2(32, 48), roofDark);
            // eaves curl
            t.Set(0, 36, gold); t.Set(0, 37, gold); t.Set(1, 38, gold);
            t.Set(63, 36, gold); t.Set(63, 37, gold); t.Set(62, 38, gold);

            // finial
            t.Rect(31, 61, 2, 3, gold);

            return t.ToSprite("House", Bottom, pixelsPerUnit: 16);
        }

        private static Sprite DrawSugarPalm()
        {
            var trunk = C(112, 82, 56);
            var t = new PixelCanvas(40, 76);
            // trunk with the palm's characteristic notches
            t.Rect(18, 0, 4, 56, trunk);
            for (var y = 3; y < 56; y += 5) t.Rect(18, y, 4, 1, C(88, 62, 42));
            // fronds fanning out from the crown
            var crown = new Vector2(20, 58);
            // Angles from -30 to 210 in steps of 20 give 13 fronds. Scaling by 18 across and 15 up
            // makes the fan wider than tall: at 90° the tip is (20, 73), and at -30° it is about
            // (35.6, 50.5).
            for (var a = -30; a <= 210; a += 20)
            {
                var dir = new Vector2(Mathf.Cos(a * Mathf.Deg2Rad), Mathf.Sin(a * Mathf.Deg2Rad));
                var tip = crown + new Vector2(dir.x * 18f, dir.y * 15f);
                t.Line(crown, tip, 3f, C(56, 124, 58));
                // The thin, lighter midrib stops at 85% of the frond so the darker tip shows past
                // it.
                t.Line(crown, Vector2.Lerp(crown, tip, 0.85f), 1f, C(96, 170, 84));
            }
            // The crown ellipse is drawn after the fronds so that it covers their overlapping
            // bases.
            t.Ellipse(20, 57, 5, 4, C(44, 100, 48));
            // Fruit clusters under the crown.
            t.Ellipse(16.5f, 53, 2.2f, 2.2f, C(80, 48, 58));
            t.Ellipse(23.5f, 53, 2.2f, 2.2f, C(80, 48, 58));
            return t.ToSprite("SugarPalm", Bottom, pixelsPerUnit: 16);
        }

        private static Sprite DrawStupa()
        {
            var gold = C(222, 178, 72);
            var goldDark = C(184, 138, 48);
            var goldLight = C(248, 220, 128);
            var cream = C(222, 214, 198);

            var t = new PixelCanvas(40, 72);

            // Base
            t.Rect(2, 0, 36, 6, cream);
            t.Rect(2, 0, 36, 1, C(180, 170, 150));
            // Receding tiers and bell
            t.Rect(7, 6, 26, 6, gold);
            t.Rect(11, 12, 18, 6, gold);
            t.Ellipse(20, 26, 10, 9, gold);
            t.Rect(14, 33, 12, 5, gold);

            // Tapered spire
            t.Triangle(new Vector2(13, 38), new Vector2(27, 38), new Vector2(20, 71), gold);

            // Shading: darken the right half, away from the light.
            for (var y = 6; y < 72; y++)
                for (var x = 21; x < 40; x++)
                    if (t.Get(x, y).Equals(gold)) t.Set(x, y, goldDark);

            // Highlights
            t.Line(new Vector2(15, 20), new Vector2(15, 30), 1f, goldLight);
            t.Line(new Vector2(18, 42), new Vector2(19, 64), 1f, goldLight);

            return t.ToSprite("Stupa", Bottom, pixelsPerUnit: 16);
        }

        private static Sprite DrawLotus()
        {
            var t = new PixelCanvas(16, 20);
            // stem and leaf, then layered petals.
            t.Rect(7, 0, 2, 7, C(70, 140, 70));
            t.Ellipse(4, 3, 4, 2, C(70, 150, 70));
            // The petals go from pale outer pairs to a darker centre, each layer overwriting the
            // last, so they must be drawn in this order.
            t.Ellipse(4.5f, 11, 2.6f, 4, C(250, 172, 204));
            t.Ellipse(11.5f, 11, 2.6f, 4, C(250, 172, 204));
            t.Ellipse(8, 12, 3, 6, C(236, 110, 160));
            t.Ellipse(8, 10, 2, 3, C(214, 84, 140));
            t.Set(7, 15, C(255, 235, 245));
            t.Set(7, 14, C(255, 235, 245));
            return t.ToSprite("Lotus", Bottom, pixelsPerUnit: 16);
        }

        private static Sprite DrawPalmSugar()
        {
            var t = new PixelCanvas(16, 14);
            var amber = C(176, 134, 74);
            var amberDark = C(140, 102, 54);
            t.Rect(2, 0, 12, 6, amber);
            // The vertical grooves fall at x = 3, 6, 9 and 12 on the 12-wide block.
            for (var x = 3; x < 14; x += 3) t.Rect(x, 0, 1, 6, amberDark);
            t.Rect(2, 5, 12, 1, C(120, 86, 46));
            // little cakes stacked
            foreach (var (x, y) in new[] { (5f, 7.5f), (11f, 7.5f), (8f, 10.5f) })
            {
                t.Ellipse(x, y, 3f, 2.2f, C(150, 88, 36));
                // The smaller, lighter ellipse is offset up and left inside each cake, as a
                // highlight.
                t.Ellipse(x - 0.5f, y + 0.5f, 2f, 1.3f, C(196, 128, 56));
            }
            return t.ToSprite("PalmSugar", Bottom, pixelsPerUnit: 16);
        }

        private static Sprite DrawKrama()
        {
            var red = C(196, 46, 46);
            var cream = C(240, 236, 226);
            var t = new PixelCanvas(16, 16);
            // Checkered weave
            for (var y = 2; y < 14; y++)
                for (var x = 1; x < 15; x++)
                    t.Set(x, y, ((x / 2 + y / 2) % 2 == 0) ? red : cream);
            // Dark stripe across the middle
            t.Rect(1, 7, 14, 1, C(150, 32, 32));
            // Fringe
            for (var x = 1; x < 15; x += 2)
            {
                // The fringe pixels sit on every other column below the cloth, at rows 0 and 1.
                t.Set(x, 1, red);
                t.Set(x, 0, red);
            }
            return t.ToSprite("Krama", Bottom, pixelsPerUnit: 16);
        }

        private static Sprite DrawShadow()
        {
            var t = new PixelCanvas(12, 4);
            // Alpha 70 of 255 makes the shadow translucent. Its centre pivot lets it sit centred
            // under a character's feet.
            t.Ellipse(6, 2, 6, 2, C(0, 0, 0, 70));
            return t.ToSprite("Shadow", Center);
        }

        private static Sprite DrawPlayer()
        {
            // The art is 12 by 16 characters, with the top line as the top of the sprite. At the
            // default 16 pixels per unit, it spans 0.75×1 world unit.
            var rows = new[]
            {
                "....KKKK....",
                "...KKKKKK...",
                "..KKKKKKKK..",
                "..KSSSSSSK..",
                "..SSESSESS..",
                "..SSSSSSSS..",
                "...SSSSSS...",
                "..RWRWRWRW..", // krama collar
                "..BRWRWRWB..",
                ".SBBBBBBBBS.",
                ".SBBBBBBBBS.",
                "..BBBBBBBB..",
                "..PPPPPPPP..",
                "..PPP..PPP..",
                "..PPP..PPP..",
                "..FF....FF.."
            };
            // '.' is left out of the palette, so those cells stay transparent.
            var p = new Dictionary<char, Color32>
            {
                ['K'] = C(30, 24, 24),
                ['S'] = C(198, 140, 96),  // skin
                ['E'] = C(25, 20, 20),
                ['R'] = C(200, 50, 50),   // red
                ['W'] = C(240, 240, 235), // white
                ['B'] = C(60, 110, 190),  // blue shirt
                ['P'] = C(70, 56, 44),    // pants
                ['F'] = C(40, 30, 25)
            };
            return PixelCanvas.FromRows(rows, p).ToSprite("Player", Bottom);
        }

        private static Sprite DrawGrandma()
        {
            var rows = new[]
            {
                "....GGGG....",
                "...GGGGGG...",
                "..GGGGGGGG..",
                "..GSSSSSSG..",
                "..SSESSESS..",
                "..SSSSSSSS..",
                "...SSSSSS...",
                "..WWWWRRWW..",        // blouse with krama
                ".SWWWWRRWWS.",
                ".SWWWWWRRWS.",
                "..WWWWWWRR..",
                "..VVVVVVVV..",        // sampot
                "..VYVVVVYV..",
                "..VVVVVVVV..",
                "..VVVVVVVV..",
                "...FF..FF..."
            };
            // The grandma palette uses the same letters as the player where it can. Letters not
            // found in the art, and art letters missing here, are simply not drawn.
            var p = new Dictionary<char, Color32>
            {
                ['G'] = C(205, 205, 212), // grey hair
                ['S'] = C(180, 124, 86),
                ['E'] = C(25, 20, 20),
                ['W'] = C(238, 232, 220),
                ['R'] = C(200, 50, 50),
                ['V'] = C(120, 60, 140),  // purple sampot
                ['Y'] = C(230, 185, 70), // gold line
                ['F'] = C(90, 60, 40)
            };
            return PixelCanvas.FromRows(rows, p).ToSprite("Grandma", Bottom);
        }

        private static Sprite DrawGrandpa()
        {
            // The blank first row keeps the grid 16 rows tall, so the grandpa sprite has the same
            // height and foot line as the others.
            var rows = new[]
            {
                "............",
                "...GGGGGG...",
                "..GGGGGGGG..",
                "..GSSSSSSG..",
                "..SSESSESS..",
                "..SSSSSSSS..",
                "...SGGGGS...",
                "..RWRWWWWW..", // scarf
                ".SWRWRWWWWS.",
                ".SWWRWRWWWS.",
                "..WWWWRWRW..",
                "..PPPPPPPP..",
                "..PPPPPPPP..",
                "..PPP..PPP..",
                "..PPP..PPP..",
                "...FF..FF..."
            };
            var p = new Dictionary<char, Color32>
            {
                ['G'] = C(222, 222, 226),
                ['S'] = C(176, 120, 82),
                ['E'] = C(25, 20, 20),
                ['W'] = C(236, 230, 214),
                ['R'] = C(196, 46, 46),
                ['P'] = C(52, 60, 84),
                ['F'] = C(90, 60, 40)
            };
            return PixelCanvas.FromRows(rows, p).ToSprite("Grandpa", Bottom);
        }
    }
}
