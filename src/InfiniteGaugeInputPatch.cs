using Bifrost.Cooked;
using HarmonyLib;
using Mimic;
using Mimic.Actors;

namespace WelteNia.Weapons;

/// <summary>Uses the input preparation path, which deliberately skips finished cooldown.</summary>
[HarmonyPatch(typeof(ProtoActor), "TryUseEquipSkill")]
internal static class InfiniteGaugeInputPatch
{
    /// <summary>
    /// For this weapon, the skill is used directly through the helper and the native
    /// TryUseEquipSkill body is skipped.
    /// </summary>
    private static bool Prefix(ProtoActor __instance, ProtoActor.SkillHelper ___skillHelper,
        ItemEquipmentInfo equipMasterInfo, InventoryItem selectedItem, int skillIndex)
    {
        if ((!WeaponPreferences.InfiniteGauge && !WeaponPreferences.FiniteMagazine) || !__instance.AmIAvatar()
            || selectedItem == null || selectedItem.IsFake || selectedItem.ItemMasterID != WeaponDefinition.ItemId
            || skillIndex < 0 || skillIndex >= equipMasterInfo.SkillList.Length)
            return true;
        // In finite magazine mode, a zero or unknown total falls back to the native path.
        if (WeaponPreferences.FiniteMagazine && (WeaponRuntime.RemainingAmmo(selectedItem, __instance.GetInventoryItems()) ?? 0) == 0)
            return true;
        var skill = equipMasterInfo.SkillList[skillIndex].SkillMasterIDWithGauge;
        // Skills outside this weapon's definition stay native.
        if (skill <= 0 || !WeaponDefinition.HasSkill(skill)) return true;
        ___skillHelper.UseSkill(skill, null);
        return false;
    }
}
