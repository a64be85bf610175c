using Bifrost.Cooked;
using Bifrost.ConstEnum;
using Effectors.Equipment;
using HarmonyLib;
using Mimic.Actors;
using ReluProtocol.Enum;

namespace WelteNia.Weapons;

/// <summary>Gun-only infinite reserve, while magazine decrementing remains native.</summary>
[HarmonyPatch(typeof(InventoryController), "HandleReloadWeapon")]
internal static class InfiniteReserveReloadPatch
{
    /// <summary>
    /// Returning false replaces the native reload. Returning true leaves it to native code for
    /// non-players, when the setting is off, or when this gun's reload data is missing.
    /// </summary>
    private static bool Prefix(InventoryController __instance, VCreature ____self, ref MsgErrorCode __result)
    {
        if (____self is not VPlayer || !WeaponPreferences.InfiniteReserve) return true;
        var item = WeaponRuntime.Current(__instance);
        var info = item == null ? null : WeaponRuntime.Info(item);
        // Only a gun in the Craver part with a resolvable reload skill qualifies. Anything else
        // falls through unchanged.
        if (info == null || item.PartsType != EquipPartsType.Craver || info.WeaponType != WeaponType.Gun
            || info.ReloadSkillMasterID == 0 || WeaponRuntime.Data.ExcelDataManager.GetSkillInfo(info.ReloadSkillMasterID) == null)
            return true;
        // A full magazine is refused with this error code, so no signal is sent.
        if (item.RemainAmount >= info.MaxGauge) { __result = (MsgErrorCode)20000013; return false; }
        // Charge first, then broadcast the reload to everyone in sight.
        item.SetAmount(info.MaxGauge);
        ____self.SendInSight(new ReloadWeaponSig
        {
            actorID = ____self.ObjectID,
            currentHandEquipmentInfo = item.toItemInfo(),
            inventoryInfos = __instance.GetInventoryInfos(),
            currentInvenSlotIndex = __instance.CurrentInventorySlot
        }, true);
        __result = MsgErrorCode.SUCCESS;
        return false;
    }
}
