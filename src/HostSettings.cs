using System;
using MelonLoader;

namespace WelteNia.Weapons;

/// <summary>
/// Preferences that the host decides. Here the player's own values are in force, so an entry change is
/// both a live and an effective change.
/// </summary>
internal sealed class HostSettings(string name, int version)
{
    internal event Action? LiveValuesChanged, EffectiveValuesChanged;

    internal HostSetting<T> Register<T>(MelonPreferences_Entry<T> entry, T fallback = default!, Func<T, bool>? validator = null, bool global = false)
    {
        entry.OnEntryValueChanged.Subscribe((_, _) =>
        {
            LiveValuesChanged?.Invoke();
            EffectiveValuesChanged?.Invoke();
        });
        return new HostSetting<T>(entry, fallback, validator);
    }
}

/// <summary>A value the validator refuses gives the fallback, which is the native value.</summary>
internal sealed class HostSetting<T>(MelonPreferences_Entry<T> entry, T fallback, Func<T, bool>? validator)
{
    internal T Value => validator == null || validator(entry.Value) ? entry.Value : fallback;
}
