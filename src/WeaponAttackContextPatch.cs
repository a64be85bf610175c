using System.Runtime.CompilerServices;
using Bifrost.Cooked;
using HarmonyLib;
using Mimic.Actors;

namespace WelteNia.Weapons;

/// <summary>Carries per-context hitbox and damage adjustments from creation to execution.</summary>
[HarmonyPatch(typeof(SkillContextBaseInfo), MethodType.Constructor, new[]
{
    typeof(VCreature), typeof(SkillInfo), typeof(long), typeof(int),
    typeof(System.Collections.Generic.List<UnityEngine.Vector3>), typeof(ReluProtocol.PosWithRot), typeof(SkillFlags),
    typeof(System.Collections.Generic.List<int>), typeof(SkillAnimInfo)
})]
internal static class WeaponAttackContextPatch
{
    // A weak table lets the values die with their context, since entries are never removed
    // explicitly.
    private static readonly ConditionalWeakTable<SkillContextBaseInfo, AttackValues> Attacks = new();

    internal static AttackValues? For(SkillContextBaseInfo context) => Attacks.TryGetValue(context, out var value) ? value : null;
    internal static void CopyValues(SkillContextBaseInfo source, SkillContextBaseInfo copy)
    {
        // Add throws if the copy already has values, so each copy must be registered once.
        if (For(source) is { } value) Attacks.Add(copy, value);
    }

    // Swaps in scaled copies before the constructor reads them, leaving the shared master
    // SkillInfo and SkillAnimInfo unchanged.
    private static void Prefix(VCreature actor, ref SkillInfo skillInfo, ref SkillAnimInfo? animInfo)
    {
        if (skillInfo == null || !WeaponRuntime.Matches(actor, skillInfo.MasterID)) return;
        // Reload skills get only timing scaling, never range.
        if (WeaponDefinition.IsReload(skillInfo.MasterID))
        {
            if (animInfo != null && WeaponPreferences.ReloadTime != 1f)
                animInfo = WeaponReloadAnimation.Scale(animInfo, WeaponPreferences.ReloadTime);
            return;
        }
        if (WeaponPreferences.Range == 1f) return;
        var copy = WeaponCopies.Copy(skillInfo);
        // Example: MaxRange 3 at Range 2 becomes 6.
        WeaponCopies.Set(copy, "MaxRange", skillInfo.MaxRange * WeaponPreferences.Range);
        WeaponCopies.Set(copy, "AllowRange", skillInfo.AllowRange * WeaponPreferences.Range);
        skillInfo = copy;
    }

    // Factors are captured at creation, so a live setting change affects only attacks created
    // afterward.
    private static void Postfix(SkillContextBaseInfo __instance)
    {
        if (!WeaponRuntime.Matches(__instance.Creature, __instance.SkillInfo.MasterID)) return;
        Attacks.Add(__instance, new AttackValues
        {
            Range = WeaponPreferences.Range,
            Spread = WeaponDefinition.IsGun ? WeaponPreferences.Spread : 1f,
            Damage = WeaponPreferences.Damage(__instance.SkillInfo.MasterID)
        });
    }

    internal sealed class AttackValues
    {
        internal float Range, Spread, Damage;
    }
}
