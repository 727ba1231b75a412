using KhmerAdventure.Audio;
using KhmerAdventure.Data;
using KhmerAdventure.NPC;
using KhmerAdventure.Player;
using KhmerAdventure.Quest;
using KhmerAdventure.UI;
using KhmerAdventure.World;
using UnityEngine;

namespace KhmerAdventure.Core
{
    /// <summary>
    /// The one boot script. Builds the whole game at the first scene load: the systems,
    /// the island, and the player. Because it's the single source of truth for
    /// what exists, adding an NPC is one line in
    /// `VillageBuilder.NpcSpots` and adding an item is one entry in
    /// `Resources/GameData/items.json`, with no scene surgery.
    /// </summary>
    public class GameBootstrap : MonoBehaviour
    {
        private void Awake()
        {
            // Every system is a component on one object so there's a single
            // thing to find in the Hierarchy.
            var systems = new GameObject("Systems");
            // AddComponent runs each Awake immediately, so this order is the start-up order: the
            // save is loaded before QuestManager and the others wake.
            var session = systems.AddComponent<GameSession>();
            systems.AddComponent<QuestManager>();
            systems.AddComponent<AudioManager>();
            systems.AddComponent<Network.ApiClient>();
            systems.AddComponent<Network.UpdateChecker>();
            systems.AddComponent<Network.CloudSync>();
            systems.AddComponent<DialogueController>();
            var hud = systems.AddComponent<GameHud>();

            var art = new SpriteFactory();
            // The island is built before anything stands on it.
            VillageBuilder.Build(art);

            // After the level. The position comes from the save: a returning player
            // is back where they were standing, a new one on the authored spawn.
            var player = CreatePlayer(art, new Vector2(session.Data.player_x, session.Data.player_y));
            // SaveLocal reads this transform to record where the player is.
            session.Player = player.transform;
            // Continuing from the title screen or Settings moves the body, it doesn't rebuild the island.
            session.Reloaded += () => player.Teleport(new Vector2(session.Data.player_x, session.Data.player_y));
            hud.Interactor = player.GetComponent<PlayerInteractor>();
            hud.Art = art;

            foreach (var (npcId, position) in VillageBuilder.NpcSpots) CreateNpc(art, npcId, position);
            foreach (var (pickupId, itemId, position) in VillageBuilder.Pickups) CreatePickup(art, pickupId, itemId, position);

            var camera = SetUpCamera(player.transform);
            // Subscribed after the player's Teleport handler, so on a reload the camera snaps to
            // the new position, not the old one.
            session.Reloaded += camera.SnapToTarget;
        }

        private static PlayerController CreatePlayer(SpriteFactory art, Vector2 position)
        {
            var root = CreateCharacter("Player", art.Player, art.Shadow, position,
                                       out var visual, out var body);
            root.AddComponent<Rigidbody2D>(); // lets the player collider take part in physics contacts

            // A short horizontal capsule at the feet: you walk *around* the trees and hut rather
            // than overlapping them.
            var capsule = root.AddComponent<CapsuleCollider2D>();
            capsule.direction = CapsuleDirection2D.Horizontal;
            // 0.6 by 0.3, raised by 0.15, spans the ground up to 0.3: a footprint, not the whole
            // sprite.
            capsule.size = new Vector2(0.6f, 0.3f);
            capsule.offset = new Vector2(0f, 0.15f);

            var controller = root.AddComponent<PlayerController>();
            controller.Visual = visual;
            controller.Body = body;
            root.AddComponent<PlayerInteractor>();
            return controller;
        }

        private static void CreateNpc(SpriteFactory art, string npcId, Vector2 position)
        {
            var root = CreateCharacter("NPC - " + GameDatabase.Npc(npcId).name, art.Npc(npcId), art.Shadow,
                                       position, out _, out _);

            // Same footprint as the player's capsule. With no Rigidbody2D it acts as a fixed
            // obstacle.
            var solid = root.AddComponent<BoxCollider2D>();
            solid.size = new Vector2(0.6f, 0.3f);
            solid.offset = new Vector2(0f, 0.15f);

            root.AddComponent<QuestGiverNpc>().NpcId = npcId;
        }

        /// <summary>
        /// A collectible placed from `VillageBuilder.Pickups`; it shows the item's icon,
        /// falling back to the lotus sprite.
        /// </summary>
        private static void CreatePickup(SpriteFactory art, string pickupId, string itemId, Vector2 position)
        {
            // Items with no icon of their own show the lotus sprite.
            var icon = art.ItemIcon(GameDatabase.Item(itemId).icon) ?? art.Lotus;
            var root = CreateCharacter("Pickup (" + pickupId + ")", icon, art.Shadow,
                                       position, out var visual, out _);

            // A trigger, not a solid: the player walks into it rather than around it.
            var trigger = root.AddComponent<CircleCollider2D>();
            trigger.isTrigger = true;
            trigger.radius = 0.5f;
            trigger.offset = new Vector2(0f, 0.3f);

            var pickup = root.AddComponent<CollectibleItem>();
            pickup.PickupId = pickupId;
            pickup.ItemId = itemId;
            pickup.Visual = visual;
        }

        /// <summary>Root + shadow + sprite child, the shared shape of anything standing in the village.</summary>
        private static GameObject CreateCharacter(string name, Sprite sprite, Sprite shadow, Vector2 position,
                                                  out Transform visual, out SpriteRenderer body)
        {
            var root = new GameObject(name);
            root.transform.position = position;

            // Ellipse under the feet: this is what makes the pieces read as standing on the ground.
            var shadowObject = new GameObject("Shadow");
            // worldPositionStays false puts the child exactly on the root instead of keeping its
            // world origin.
            shadowObject.transform.SetParent(root.transform, false);
            var shadowRenderer = shadowObject.AddComponent<SpriteRenderer>();
            shadowRenderer.sprite = shadow;
            shadowRenderer.sortingOrder = -10; // below the figures

            var figure = new GameObject("Sprite");
            figure.transform.SetParent(root.transform, false);
            body = figure.AddComponent<SpriteRenderer>();
            body.sprite = sprite;
            visual = figure.transform;
            return root;
        }

        private static CameraFollow SetUpCamera(Transform target)
        {
            var cam = Camera.main;
            if (cam == null)
            {
                cam = new GameObject("Main Camera").AddComponent<Camera>();
                // Tagged so Camera.main finds it later, e.g. when AudioManager places the
                // listener.
                cam.tag = "MainCamera";
            }
            cam.orthographic = true;
            cam.orthographicSize = 6.5f;
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = new Color32(0x46, 0x78, 0x3c, 0xff);
            // Sorting along Y draws lower sprites in front, so a figure below a tree overlaps it.
            cam.transparencySortMode = TransparencySortMode.CustomAxis;
            cam.transparencySortAxis = Vector3.up;

            // z -10 keeps the camera in front of sprites at z 0; LateUpdate keeps this depth.
            cam.transform.position = new Vector3(target.position.x, target.position.y, -10f);
            // An explicit == null check, not ??: the engine's missing component compares equal to
            // null without being null.
            var follow = cam.GetComponent<CameraFollow>();
            if (follow == null) follow = cam.gameObject.AddComponent<CameraFollow>();
            follow.Target = target;
            follow.Bounds = VillageBuilder.Bounds;
            // Snap so the first frame doesn't glide in from the old camera position.
            follow.SnapToTarget();
            return follow;
        }
    }
}
