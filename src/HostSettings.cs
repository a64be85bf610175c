using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MelonLoader;
using Mimic;

namespace WelteNia.Weapons;

/// <summary>
/// Preferences that the host decides for every player. On the host its own validated values are in force
/// and published in the lobby under the settings' name, after the version, so that its clients take them.
/// </summary>
internal sealed class HostSettings
{
    private readonly string name;
    private readonly int version;
    private readonly List<(string Key, Func<object?> Value)> globals = [];

    internal HostSettings(string name, int version)
    {
        (this.name, this.version) = (name, version);
        Lobby.Changed += Follow;
    }

    internal event Action? LiveValuesChanged, EffectiveValuesChanged;

    /// <summary>The host's values as its client reads them; null on the host, or when it published none of this version.</summary>
    internal Dictionary<string, string>? HostValues { get; private set; }

    internal HostSetting<T> Register<T>(MelonPreferences_Entry<T> entry, T fallback = default!, Func<T, bool>? validator = null, bool global = false)
    {
        var setting = new HostSetting<T>(this, entry, fallback, validator, global);
        if (global) globals.Add((entry.Identifier, () => setting.Value));
        // A client's own change of a global entry leaves the host's value in force.
        entry.OnEntryValueChanged.Subscribe((_, _) =>
        {
            LiveValuesChanged?.Invoke();
            if (Lobby.IsHost || !global) Follow();
        });
        Follow();
        return setting;
    }

    /// <summary>
    /// The host publishes only text that differs from the lobby's, so the notice of its own publishing
    /// ends here.
    /// </summary>
    private void Follow()
    {
        var text = version + string.Concat(globals.Select(global => $";{global.Key}={Convert.ToString(global.Value(), CultureInfo.InvariantCulture)}"));
        if (Lobby.IsHost && Lobby.GetData(name) != text) Lobby.SetData(name, text);
        var parts = Lobby.IsHost ? null : Lobby.GetData(name)?.Split(';');
        HostValues = parts?[0] == version.ToString(CultureInfo.InvariantCulture)
            ? parts.Skip(1).Select(pair => pair.Split('=')).ToDictionary(pair => pair[0], pair => pair[1]) : null;
        EffectiveValuesChanged?.Invoke();
    }
}

/// <summary>A value that is missing or that the validator refuses gives the fallback, which is the native value.</summary>
internal sealed class HostSetting<T>(HostSettings settings, MelonPreferences_Entry<T> entry, T fallback, Func<T, bool>? validator, bool global)
{
    internal T Value
    {
        get
        {
            var value = entry.Value;
            if (global && !Lobby.IsHost)
            {
                if (settings.HostValues?.TryGetValue(entry.Identifier, out var text) != true) return fallback;
                value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            return validator == null || validator(value) ? value : fallback;
        }
    }
}
