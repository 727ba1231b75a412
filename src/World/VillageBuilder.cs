using UnityEngine;

namespace KhmerAdventure.World
{
    /// <summary>
    /// Lays out the village. Kept as plain coordinates so the level is easy to
    /// rearrange: everything the player sees or walks into is placed here.
    /// </summary>
    public static class VillageBuilder
    {
        // Draw order (negative renders first / behind)
        private const int GroundOrder = -100;
        /// <summary>
        /// Higher orders draw on top. Objects placed without an order use 0, so they draw above all
        /// ground layers.
        /// </summary>
        private const int PathOrder = -95;
        private const int FieldOrder = -90;
        private const int PondOrder = -50;

        /// <summary>World-space bounds of the walkable village.</summary>
        public static readonly Rect Bounds = new Rect(-22f, -16f, 44f, 32f);

        /// <summary>
        /// Each id must be a key in SpriteFactory's npc table, or the figure gets the player
        /// sprite.
        /// </summary>
        public static readonly (string id, Vector2 spot)[] NpcSpots =
        {
            ("yeay_sophea", new Vector2(-4.2f, 2.4f)),
            ("ta_vuthy", new Vector2(8.6f, 2.4f))
        };

        /// <summary>(pickup id, item id, position)</summary>
        public static readonly (string id, string item, Vector2 at)[] Pickups =
        {
            ("lotus_1", "lotus", new Vector2(-15.4f, -8.4f)),
            ("lotus_2", "lotus", new Vector2(-6.6f, -7.4f)),
            ("lotus_3", "lotus", new Vector2(-11.6f, -11.2f)),
            ("lotus_4", "lotus", new Vector2(-12.4f, -5.2f)),
            ("lotus_5", "lotus", new Vector2(-7.6f, -10.6f)),
            ("palm_sugar_1", "palm_sugar", new Vector2(-17.1f, -3.4f)),
            ("palm_sugar_2", "palm_sugar", new Vector2(17.9f, 0.6f)),
            ("palm_sugar_3", "palm_sugar", new Vector2(-9.1f, 8.6f))
        };

        /// <summary>
        /// Builds the whole island under one "Village" object: ground, paths, fields, the pond,
        /// houses, palms, the stupa and the edge walls. Nothing solid covers the spawn, an NPC
        /// spot or a pickup.
        /// </summary>
        public static void Build(SpriteFactory art)
        {
            var root = new GameObject("Village").transform;
            Vector2 spawn = Core.GameSession.SpawnPoint;

            Tiled(root, "Grass", art.Grass, Bounds.center, Bounds.size, GroundOrder);

            // Paths lead from the spawn to everyone and everything worth walking to.
            foreach (var (_, spot) in NpcSpots) AddPath(root, art, spawn, spot);
            AddPath(root, art, spawn, new Vector2(-11f, -6.6f));   // the lotus pond's bank
            AddPath(root, art, spawn, new Vector2(0f, 9f));        // the stupa

            Tiled(root, "Paddy", art.Paddy, new Vector2(12f, -9f), new Vector2(12f, 8f), FieldOrder);
            Tiled(root, "Paddy", art.Paddy, new Vector2(-16f, 10f), new Vector2(8f, 6f), FieldOrder);

            // The lotuses float on and around the pond; water is walkable in this village.
            Place(root, "Pond", art.Pond, new Vector2(-11f, -10.6f), PondOrder);

            // A stilt house behind each villager, its footprint just clear of where she stands.
            foreach (var (id, spot) in NpcSpots)
            {
                var house = Place(root, "House (" + id + ")", art.House, spot + new Vector2(0f, 0.9f));
                Solid(house, new Vector2(3.6f, 1.2f), new Vector2(0f, 0.6f));
            }

            // A sugar palm beside each palm sugar pickup, with only its trunk solid.
            foreach (var (pickupId, item, at) in Pickups)
            {
                if (item != "palm_sugar") continue;
                var palm = Place(root, "Sugar Palm (" + pickupId + ")", art.SugarPalm, at + new Vector2(1.3f, 0.4f));
                Solid(palm, new Vector2(0.5f, 0.3f), new Vector2(0f, 0.15f));
            }

            var stupa = Place(root, "Stupa", art.Stupa, new Vector2(0f, 9f));
            Solid(stupa, new Vector2(2.2f, 0.8f), new Vector2(0f, 0.4f));

            AddWall(root, new Vector2(Bounds.xMin - 0.5f, Bounds.center.y), new Vector2(1f, Bounds.height + 2f));
            AddWall(root, new Vector2(Bounds.xMax + 0.5f, Bounds.center.y), new Vector2(1f, Bounds.height + 2f));
            AddWall(root, new Vector2(Bounds.center.x, Bounds.yMin - 0.5f), new Vector2(Bounds.width + 2f, 1f));
            AddWall(root, new Vector2(Bounds.center.x, Bounds.yMax + 0.5f), new Vector2(Bounds.width + 2f, 1f));
        }

        /// <summary>An L-shaped path: across from `from`, then up or down to `to`.</summary>
        private static void AddPath(Transform parent, SpriteFactory art, Vector2 from, Vector2 to)
        {
            const float width = 1.5f;
            var corner = new Vector2(to.x, from.y);
            Tiled(parent, "Path", art.Path, (from + corner) / 2f, new Vector2(Mathf.Abs(to.x - from.x) + width, width), PathOrder);
            Tiled(parent, "Path", art.Path, (corner + to) / 2f, new Vector2(width, Mathf.Abs(to.y - from.y) + width), PathOrder);
        }

        private static GameObject Place(Transform parent, string name, Sprite sprite, Vector2 pos, int order = 0)
        {
            var go = new GameObject(name);
            // Parent first, then set the world position, so the final position is pos whatever the
            // parent's transform.
            go.transform.SetParent(parent, false);
            go.transform.position = pos;
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = sprite;
            sr.sortingOrder = order;
            return go;
        }

        private static void Tiled(Transform parent, string name, Sprite sprite, Vector2 center, Vector2 size, int order)
        {
            var sr = Place(parent, name, sprite, center, order).GetComponent<SpriteRenderer>();
            // In tiled mode, size is in world units and the tile repeats to fill it, not stretch.
            sr.drawMode = SpriteDrawMode.Tiled;
            sr.tileMode = SpriteTileMode.Continuous;
            sr.size = size;
        }

        private static void Solid(GameObject go, Vector2 size, Vector2 offset)
        {
            // The offset is measured from the object's pivot. With the foot pivot, a positive y
            // offset raises the box onto the sprite.
            var col = go.AddComponent<BoxCollider2D>();
            col.size = size;
            col.offset = offset;
        }

        /// <summary>Invisible blocker used to keep the player inside the map.</summary>
        private static void AddWall(Transform parent, Vector2 center, Vector2 size)
        {
            var go = new GameObject("Wall");
            go.transform.SetParent(parent, false);
            go.transform.position = center;
            // No renderer is added, so the wall blocks movement without being drawn.
            go.AddComponent<BoxCollider2D>().size = size;
        }
    }
}
