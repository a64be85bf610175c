using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Mimic;
using Mimic.Actors;
using TMPro;
using UnityEngine;

namespace WelteNia.Weapons;

/// <summary>
/// Rewrites only the slot's stack label after the native update. Item values are never changed
/// here.
/// </summary>
[HarmonyPatch(typeof(UIPrefab_Inventory), "UpdateSlot")]
internal static class WeaponDisplay
{
    private static readonly FieldInfo InventoryUi = AccessTools.Field(typeof(GameMainBase), "inventoryui")
        ?? throw new MissingFieldException(nameof(GameMainBase), "inventoryui");

    /// <summary>
    /// Refresh is deferred so a settings change that arrives before the inventory UI exists is not
    /// lost.
    /// </summary>
    private static bool refresh;

    internal static void RequestRefresh() => refresh = true;

    internal static void Update()
    {
        if (!refresh) return;
        var main = Hub.Main;
        var actor = main?.GetMyAvatar();
        if (actor == null || InventoryUi.GetValue(main) == null) return;
        // The flag clears only once both avatar and UI exist, so a pending request retries every
        // Update until then.
        refresh = false;
        main.UpdateInventoryUI(actor);
    }

    /// <summary>Draws the host policy locally while leaving save durability, stacks and ammo untouched.</summary>
    private static void Postfix(List<InventoryItem> inventoryItems, List<int> visibleSlotIndices,
        List<UIPrefab_Inventory.Slot> ___inventorySlots)
    {
        if (!WeaponPreferences.ShowInfinity || !WeaponPreferences.Enabled || inventoryItems == null || visibleSlotIndices == null) return;
        foreach (var slotIndex in visibleSlotIndices)
        {
            // Visible indices are checked against both lists, because either may be shorter.
            if (slotIndex < 0 || slotIndex >= inventoryItems.Count || slotIndex >= ___inventorySlots.Count) continue;
            var item = inventoryItems[slotIndex];
            var text = ___inventorySlots[slotIndex]?.stackCount;
            if (item == null || item.IsFake || item.ItemMasterID != WeaponDefinition.ItemId || text == null) continue;
            // Order decides the label: finite magazine first, then mode 1 as "gauge/∞", then
            // infinite energy or unbreakable as "∞".
            if (WeaponPreferences.FiniteMagazine)
            {
                var remaining = WeaponRuntime.RemainingAmmo(item, inventoryItems);
                // Example: 3 loaded plus 12 carried shows "∞/15". An unknown total shows "∞".
                text.text = remaining.HasValue ? "∞/" + remaining.Value : "∞";
            }
            else if (WeaponDefinition.IsGun && WeaponPreferences.AmmoMode == 1) text.text = item.RemainGauge + "/∞";
            else if (WeaponPreferences.InfiniteGauge || (WeaponPreferences.Unbreakable && WeaponDefinition.IsBat)) text.text = "∞";
        }
    }
}
