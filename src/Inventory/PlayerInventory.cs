/*
 * Reads and edits the item stacks in the session's save: Add merges into the item's existing stack
 * or appends a new one, and Remove drops a stack emptied to zero. Changes stay in memory, with no
 * save or change event raised here.
 */
using System.Collections.Generic;
using KhmerAdventure.Core;

namespace KhmerAdventure.Inventory
{
    public static class PlayerInventory
    {
        /// <summary>
        /// Needs GameSession.Instance to be set and its data loaded before any call.
        /// </summary>
        private static List<ItemStack> Stacks => GameSession.Instance.Data.inventory;

        public static IReadOnlyList<ItemStack> All => Stacks;

        /// <summary>How many of an item the player is carrying right now.</summary>
        public static int Count(string itemId) => Find(itemId)?.qty ?? 0;

        public static void Add(string itemId, int qty = 1)
        {
            if (qty <= 0) return;
            var stack = Find(itemId);
            if (stack != null) stack.qty += qty;
            else Stacks.Add(new ItemStack { item_id = itemId, qty = qty });
        }

        public static bool Remove(string itemId, int qty)
        {
            var stack = Find(itemId);
            // Removal is all or nothing: holding 2 and asking for 3 returns false and leaves all
            // 2.
            if (stack == null || stack.qty < qty) return false;
            stack.qty -= qty;
            if (stack.qty == 0) Stacks.Remove(stack);
            return true;
        }

        private static ItemStack Find(string itemId) => Stacks.Find(s => s.item_id == itemId);
    }
}
