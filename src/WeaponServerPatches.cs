using System.Linq;
using Bifrost.ConstEnum;
using Bifrost.Cooked;
using HarmonyLib;
using Mimic.Actors;
using ReluProtocol.Enum;

namespace WelteNia.Weapons;

/// <summary>Scales the cooldown that the server sets after this weapon's skill; the reload's follows ReloadTime.</summary>
[HarmonyPatch(typeof(VCreature), "SetCooldown")]
internal static class WeaponCooldownPatch
{
    private static void Prefix(VCreature __instance, int skillMasterID, ref float seconds)
    {
        if (WeaponRuntime.Matches(__instance, skillMasterID)) seconds *= WeaponPreferences.Cooldown(skillMasterID);
    }
}

/// <summary>Skips only combat wear, so repairs and saved durability stay native.</summary>
[HarmonyPatch(typeof(InventoryController), "DecreaseDurability")]
internal static class UnbreakablePatch
{
    private static bool Prefix(InventoryController __instance, VCreature ____self)
        => ____self is not VPlayer || !WeaponPreferences.Unbreakable || WeaponRuntime.Current(__instance) == null;
}

/// <summary>The server's side of AmmoMode 2 and 3; every other shot takes one from the magazine natively.</summary>
[HarmonyPatch(typeof(InventoryController), "UseGauge")]
internal static class InfiniteGaugeServerPatch
{
    private static bool Prefix(InventoryController __instance, VCreature ____self, ref MsgErrorCode __result)
    {
        if (____self is not VPlayer || WeaponRuntime.Current(__instance) is not { } item) return true;
        if (!WeaponPreferences.InfiniteGauge)
        {
            // An empty magazine takes one carried bullet of the reload skill's type; with none left the
            // native refusal stands.
            if (!WeaponPreferences.FiniteMagazine || item.RemainAmount > 0 || WeaponRuntime.Info(item) is not { } info) return true;
            var data = WeaponRuntime.Data!.ExcelDataManager;
            var bulletType = data.GetSkillInfo(info.ReloadSkillMasterID)?.BulletType;
            var stack = __instance.GetAllItemElements().Values.FirstOrDefault(element => element.Count > 0
                && data.GetItemInfo(element.ItemMasterID) is ItemConsumableInfo { ConsumeType: ConsumeItemType.Bullet } bullet && bullet.BulletType == bulletType);
            if (stack == null) return true;
            stack.Count--;
        }
        __result = MsgErrorCode.SUCCESS;
        return false;
    }
}
