using MelonLoader;
using WelteNia.Weapons;

[assembly: MelonInfo(typeof(ShotgunPlusMod), "ShotgunPlus", "1.0.0", "WelteNia")]

namespace WelteNia.Weapons;

/// <summary>The loader applies the [HarmonyPatch] classes; the mod registers its preferences and runs its per-frame work.</summary>
internal sealed class ShotgunPlusMod : MelonMod
{
    public override void OnInitializeMelon() => WeaponPreferences.Initialize();

    public override void OnUpdate()
    {
        WeaponDisplay.Update();
        WeaponReloadAnimation.Update();
    }
}
