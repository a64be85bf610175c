using System;
using System.Collections.Generic;
using System.Reflection;
using Bifrost.ConstEnum;
using Bifrost.Cooked;
using HarmonyLib;
using Mimic;
using Mimic.Actors;

namespace WelteNia.Weapons;

internal static class WeaponRuntime
{
    private static readonly PropertyInfo DataManagerProperty = AccessTools.Property(typeof(Hub), "dataman")
        ?? throw new MissingMemberException(nameof(Hub), "dataman");

    /// <summary>
    /// Null until Hub.s exists. Callers then get null info or ammo and keep native behavior.
    /// </summary>
    internal static DataManager? Data => Hub.s == null ? null : (DataManager?)DataManagerProperty.GetValue(Hub.s);
    internal static EquipmentItemElement? Current(InventoryController? inventory)
    {
        // Centralized fail-closed scope guard for every public item-specific effect. New call sites cannot
        // forget it while adding normal ammo, durability, cooldown, animation or tuning behavior.
        if (!WeaponPreferences.Enabled || inventory == null) return null;
        return inventory.GetAllItemElements().TryGetValue(inventory.CurrentInventorySlot, out ItemElement? item)
            && item is EquipmentItemElement equipment && !equipment.IsFake
            && equipment.ItemMasterID == WeaponDefinition.ItemId ? equipment : null;
    }

    /// <summary>
    /// True only for a player whose current slot holds this weapon and whose skill belongs to it.
    /// </summary>
    internal static bool Matches(VCreature actor, int skill)
        => actor is VPlayer && Current(actor.InventoryControlUnit) != null && WeaponDefinition.HasSkill(skill);
    internal static ItemEquipmentInfo? Info(EquipmentItemElement item) => Data?.ExcelDataManager.GetItemInfo(item.ItemMasterID) as ItemEquipmentInfo;

    /// <summary>
    /// Null when master info, inventory or reload skill is missing. Otherwise the loaded gauge plus
    /// every bullet stack of the reload skill's bullet type, with negatives counted as 0. Example:
    /// gauge 4 with stacks 10 and 6 gives 20.
    /// </summary>
    internal static long? RemainingAmmo(InventoryItem? weapon, List<InventoryItem>? inventory)
    {
        if (weapon?.MasterInfo is not ItemEquipmentInfo info || inventory == null
            || Data?.ExcelDataManager.GetSkillInfo(info.ReloadSkillMasterID) is not { } skill) return null;
        long total = Math.Max(0, weapon.RemainGauge);
        foreach (var item in inventory)
            if (item?.MasterInfo is ItemConsumableInfo consumable && consumable.ConsumeType == ConsumeItemType.Bullet
                && consumable.BulletType == skill.BulletType) total += Math.Max(0, item.StackCount);
        return total;
    }
}
