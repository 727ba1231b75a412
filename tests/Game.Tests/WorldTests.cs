/*
 * Checks the village built at boot: the systems and scene objects, walking with a following
 * camera, the wall and a solid obstacle, and whether each pickup and NPC can be reached on foot
 * from the spawn. The reachability test rebuilds the solid colliders as world rectangles from the
 * scene and flood-fills a grid over them, instead of moving the player.
 */
using System.Collections.Generic;
using System.Linq;
using KhmerAdventure.Audio;
using KhmerAdventure.Core;
using KhmerAdventure.Network;
using KhmerAdventure.NPC;
using KhmerAdventure.Quest;
using KhmerAdventure.UI;
using KhmerAdventure.World;
using UnityEngine;
using Xunit;
using static KhmerAdventure.Tests.Harness;

namespace KhmerAdventure.Tests
{
    public class WorldTests
    {
        [Fact]
        public void BootBuildsTheSystemsTheVillageThePlayerTheNpcsThePickupsAndTheCamera()
        {
            Boot(fresh: true);

            Assert.NotNull(GameSession.Instance);
            Assert.NotNull(QuestManager.Instance);
            Assert.NotNull(AudioManager.Instance);
            Assert.NotNull(ApiClient.Instance);
            Assert.NotNull(UpdateChecker.Instance);
            Assert.NotNull(CloudSync.Instance);
            Assert.NotNull(DialogueController.Instance);
            Assert.Contains(Engine.Scene, o => o.name == "Village");

            Assert.Equal(GameSession.SpawnPoint, PlayerAt);
            Assert.Equal(new[] { "NPC - Yeay Sophea", "NPC - Ta Vuthy" },
                         Interactable.All.OfType<QuestGiverNpc>().Select(n => n.gameObject.name));
            // The scene holds eight objects with a CollectibleItem component.
            Assert.Equal(8, Engine.Scene.Count(o => o.GetComponent<CollectibleItem>() != null));

            var camera = Camera.main;
            Assert.Same(ThePlayer.transform, camera.GetComponent<CameraFollow>().Target);
            Assert.True(Vector2.Distance(PlayerAt, camera.transform.position) < 1f);
        }

        [Fact]
        public void HoldingDWalksRightWithTheCameraUntilTheWallAndASolidStopsHer()
        {
            Boot(fresh: true);
            float cameraX = Camera.main.transform.position.x;

            // Walking prints step-sound lines. 30 frames carry the player more than 1.5 units
            // right at the same height, and the camera moves with her.
            Assert.Contains("[sound] sfx_step_", Printed(() => Hold("d", 30)));
            Assert.True(PlayerAt.x > GameSession.SpawnPoint.x + 1.5f);
            Assert.Equal(GameSession.SpawnPoint.y, PlayerAt.y, 3);
            Assert.True(Camera.main.transform.position.x > cameraX + 1f);

            // Far longer than the walk to the east wall: she stops at it.
            Hold("d", 600);
            // She ends 0.3 to 0.5 units inside the east bound.
            Assert.InRange(PlayerAt.x, VillageBuilder.Bounds.xMax - 0.5f, VillageBuilder.Bounds.xMax - 0.3f);

            // Straight up the path from the spawn is the stupa, which is solid.
            StandAt(GameSession.SpawnPoint);
            Hold("w", 400);
            Assert.InRange(PlayerAt.y, 8.4f, 8.71f);
        }

        /// <summary>
        /// Flood-fills the player's footprint over the built village: the spawn, every pickup and a
        /// spot beside every NPC are free of solids and joined on foot.
        /// </summary>
        [Fact]
        public void EveryPickupAndNpcIsReachableOnFootFromTheSpawn()
        {
            Boot(fresh: true);
            // Only static solids count: objects with a Rigidbody2D are skipped, and so are trigger
            // colliders. Each box becomes a world rectangle: position plus offset, minus half its
            // size.
            var solids = Engine.Scene
                .Where(o => o.GetComponent<Rigidbody2D>() == null)
                .Select(o => o.GetComponent<BoxCollider2D>())
                .Where(c => c != null && !c.isTrigger)
                .Select(c => new Rect(c.transform.position.x + c.offset.x - c.size.x / 2, c.transform.position.y + c.offset.y - c.size.y / 2, c.size.x, c.size.y))
                .ToList();
            const float cell = 0.25f;
            var bounds = VillageBuilder.Bounds;
            // A point stands for the player's feet; the footprint spans 0.3 to each side and 0.3
            // upward, and must lie within the bounds and overlap no solid.
            bool Free(Vector2 p) => bounds.Contains(p) && !solids.Any(s =>
                p.x - 0.3f < s.xMax && p.x + 0.3f > s.xMin && p.y < s.yMax && p.y + 0.3f > s.yMin);
            (int, int) Cell(Vector2 p) => (Mathf.RoundToInt(p.x / cell), Mathf.RoundToInt(p.y / cell));

            Assert.True(Free(GameSession.SpawnPoint));
            var reached = new HashSet<(int, int)> { Cell(GameSession.SpawnPoint) };
            var queue = new Queue<(int x, int y)>(reached);
            while (queue.Count > 0)
            {
                var (x, y) = queue.Dequeue();
                // Breadth-first over the four neighbours; a cell is queued only when free and
                // newly added to reached, so each cell is visited once.
                foreach (var next in new[] { (x + 1, y), (x - 1, y), (x, y + 1), (x, y - 1) })
                    if (Free(new Vector2(next.Item1 * cell, next.Item2 * cell)) && reached.Add(next)) queue.Enqueue(next);
            }

            foreach (var (id, _, at) in VillageBuilder.Pickups)
                Assert.True(Free(at) && reached.Contains(Cell(at)), id);
            foreach (var (id, spot) in VillageBuilder.NpcSpots)
            {
                // Only her own footprint stands on her spot.
                Assert.Single(solids, s => s.Contains(spot + new Vector2(0f, 0.1f)));
                // The spot itself is solid, so a reached cell must lie within 1.4 units of it.
                Assert.Contains(reached, c => Vector2.Distance(new Vector2(c.Item1 * cell, c.Item2 * cell), spot) < 1.4f);
            }
        }
    }
}
