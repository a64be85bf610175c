using HarmonyLib;
using Mimic.Actors;

namespace WelteNia.Weapons;

/// <summary>Scales each hit's damage by the factor captured when its context was created.</summary>
[HarmonyPatch(typeof(SkillContextBaseInfo), "CalcDamage")]
internal static class WeaponDamagePatch
{
    private static void Postfix(SkillContextBaseInfo __instance, ref long __result)
    {
        if (WeaponAttackContextPatch.For(__instance) is { } values) __result = WeaponCopies.Scale(__result, values.Damage);
    }
}

/// <summary>A copied context, such as a pellet, carries its source's values, so its hits scale too.</summary>
[HarmonyPatch(typeof(SkillContextBaseInfo), "Copy")]
internal static class WeaponContextCopyPatch
{
    private static void Postfix(SkillContextBaseInfo __instance, SkillContextBaseInfo __result) => WeaponAttackContextPatch.CopyValues(__instance, __result);
}

/// <summary>
/// Scales the hit check's own reach and cone angle. MaxRange and AllowRange were already scaled at
/// creation, so they are not touched again here.
/// </summary>
[HarmonyPatch(typeof(SkillContextBaseInfo), "HitCheck")]
internal static class WeaponHitCheckPatch
{
    private static void Prefix(SkillContextBaseInfo __instance, ref float reach, ref float angle)
    {
        if (WeaponAttackContextPatch.For(__instance) is not { } values) return;
        reach *= values.Range;
        angle *= values.Spread;
    }
}
