using System;
using System.Runtime.InteropServices;
using MelonLoader;

namespace WelteNia.Weapons;

/// <summary>
/// Every getter yields the native value (1, false or 0) when Enabled is off or the entry is
/// unregistered, so callers need no extra check.
/// </summary>
internal static class WeaponPreferences
{
    private static HostSettings? settings;
    private static HostSetting<bool>? enabled, unbreakable, infiniteEnergy;
    private static HostSetting<int>? ammoMode;
    private static MelonPreferences_Entry<bool>? showInfinity;
    private static HostSetting<float>? damage, range, cooldown, smashDamage, smashCooldown, shockDuration, knockback, throwSpeed, throwDamage, spread, reloadTime;

    internal static bool Enabled => enabled?.Value == true;
    internal static bool Unbreakable => Enabled && unbreakable?.Value == true;
    /// <summary>
    /// 0 native, 1 infinite reserve, 2 infinite magazine, 3 finite total without reload. Always 0
    /// when disabled.
    /// </summary>
    internal static int AmmoMode => Enabled ? ammoMode?.Value ?? 0 : 0;
    /// <summary>
    /// Modes 1 and 2 both use the infinite reserve reload. Mode 3 does not.
    /// </summary>
    internal static bool InfiniteReserve => WeaponDefinition.IsGun && AmmoMode is 1 or 2;
    internal static bool FiniteMagazine => WeaponDefinition.IsGun && AmmoMode == 3;
    /// <summary>
    /// For guns this follows AmmoMode 2. Elsewhere it follows InfiniteEnergy, which only item 2040
    /// registers, so other items get false.
    /// </summary>
    internal static bool InfiniteGauge => Enabled && (WeaponDefinition.IsGun ? AmmoMode == 2 : infiniteEnergy?.Value == true);
    internal static bool ShowInfinity => showInfinity?.Value ?? true;
    /// <summary>
    /// Skill 10870 takes the smash factor, which only item 1600 registers. Elsewhere that skill
    /// falls back to 1.
    /// </summary>
    internal static float Damage(int skill) => !Enabled ? 1 : (skill == 10870 ? smashDamage : damage)?.Value ?? 1;
    internal static float Range => Enabled ? range?.Value ?? 1 : 1;
    /// <summary>
    /// Reload skills always take ReloadTime, so CooldownMultiplier never touches reload cooldown.
    /// </summary>
    internal static float Cooldown(int skill) => WeaponDefinition.IsReload(skill) ? ReloadTime : !Enabled ? 1 : (skill == 10870 ? smashCooldown : cooldown)?.Value ?? 1;
    internal static float ShockDuration => Enabled ? shockDuration?.Value ?? 1 : 1;
    internal static float Knockback => Enabled ? knockback?.Value ?? 1 : 1;
    internal static float ThrowSpeed => Enabled ? throwSpeed?.Value ?? 1 : 1;
    internal static float ThrowDamage => Enabled ? throwDamage?.Value ?? 1 : 1;
    internal static float Spread => Enabled ? spread?.Value ?? 1 : 1;
    internal static float ReloadTime => Enabled ? reloadTime?.Value ?? 1 : 1;

    internal static void Initialize()
    {
        // Repeat calls return early so entries and event subscriptions are not registered twice.
        if (settings != null) return;
        var category = MelonPreferences.CreateCategory(WeaponDefinition.Name);
        settings = new HostSettings(WeaponDefinition.Name, 1);
        enabled = Global("Enabled", true, "Enable this weapon's changes. Clients use native behavior when the host does not have this mod.");
        unbreakable = Global("Unbreakable", WeaponDefinition.IsBat, "Prevent combat durability loss for this weapon. Repairs and save values remain native.");
        if (WeaponDefinition.IsGun)
        {
            ammoMode = settings.Register(category.CreateEntry("AmmoMode", 1,
                description: "Host setting, live. 0 = native ammo, 1 = infinite reserve with normal reload, 2 = infinite magazine without reload, 3 = no reload with finite loaded and inventory ammo."),
                0, value => value is >= 0 and <= 3, global: true);
            spread = Factor("SpreadMultiplier", "Multiply the native shotgun hit-cone angle. Range 0.1-4.", 0.1f, 4f);
            reloadTime = Factor("ReloadTimeMultiplier", "Multiply reload animation, ammo insertion timing and reload cooldown together. Smaller = faster. Range 0.25-4.", .25f, 4f);
        }
        if (WeaponDefinition.ItemId == 2040)
            infiniteEnergy = Global("InfiniteEnergy", true, "Keep charged attacks available without consuming energy. Durability is controlled separately.");
        damage = Factor("DamageMultiplier", "Multiply this weapon's attack damage. Range 0-10.", 0, 10);
        range = Factor("RangeMultiplier", "Multiply attack reach. Range 0.25-4.", .25f, 4);
        cooldown = Factor("CooldownMultiplier", "Multiply the native skill cooldown, independently of animation length. Range 0.1-5.", .1f, 5);
        if (WeaponDefinition.ItemId == 1600)
        {
            smashDamage = Factor("SmashDamageMultiplier", "Multiply Smash damage independently of the normal swing. Range 0-10.", 0, 10);
            smashCooldown = Factor("SmashCooldownMultiplier", "Multiply the Smash cooldown. Range 0.1-5.", .1f, 5);
        }
        if (WeaponDefinition.ItemId == 2040) shockDuration = Factor("ShockDurationMultiplier", "Multiply charged electric-shock duration. Range 0.1-5.", .1f, 5);
        if (WeaponDefinition.ItemId == 2900)
        {
            knockback = Factor("KnockbackMultiplier", "Multiply native swing knockback distance. Range 0-4.", 0, 4);
            throwSpeed = Factor("ThrowSpeedMultiplier", "Multiply initial throw speed. Native gravity and item recovery remain. Range 0.25-4.", .25f, 4);
            throwDamage = Factor("ThrowDamageMultiplier", "Multiply thrown crowbar damage independently of the swing. Range 0-10.", 0, 10);
        }
        showInfinity = category.CreateEntry("ShowInfinity", true, description:
            "Local display only. Show native weapon counts with an infinity symbol when the host enables infinite ammo or energy.");
        // Both effective and live value changes redraw the slot labels.
        settings.EffectiveValuesChanged += WeaponDisplay.RequestRefresh;
        settings.LiveValuesChanged += WeaponDisplay.RequestRefresh;
        showInfinity.OnEntryValueChanged.Subscribe((_, _) => WeaponDisplay.RequestRefresh());
    }

    /// <summary>
    /// The description prefix marks the entry as host-controlled for the user.
    /// </summary>
    private static HostSetting<bool> Global(string key, bool initial, string description)
        => settings!.Register(MelonPreferences.CreateCategory(WeaponDefinition.Name).CreateEntry(key, initial,
            description: "Host setting, live. " + description), global: true);

    /// <summary>
    /// Every factor defaults to 1. The validator rejects NaN, infinity and values outside
    /// minimum..maximum.
    /// </summary>
    private static HostSetting<float> Factor(string key, string description, float minimum = 0, float maximum = 10)
        => settings!.Register(MelonPreferences.CreateCategory(WeaponDefinition.Name).CreateEntry(key, 1f,
            description: "Host setting, live for the next attack. 1 = native. " + description), 1f, value =>
            !float.IsNaN(value) && !float.IsInfinity(value) && value >= minimum && value <= maximum, global: true);
}
