// Stand-in for MelonLoader, not the loader's own code: the members the mod calls, and what the host program
// needs to load it and to change a preference as the in-game menu does.
using System;
using System.Collections.Generic;

namespace MelonLoader;

public abstract class MelonMod
{
    protected MelonMod() => HarmonyInstance = new HarmonyLib.Harmony(GetType().FullName);

    public HarmonyLib.Harmony HarmonyInstance { get; }
    public virtual void OnInitializeMelon() { }
    public virtual void OnUpdate() { }
}

[AttributeUsage(AttributeTargets.Assembly)]
public sealed class MelonInfoAttribute(Type type, string name, string version, string author) : Attribute
{
    public Type SystemType => type;
    public string Name => name;
    public string Version => version;
    public string Author => author;
}

public static class MelonPreferences
{
    private static readonly Dictionary<string, MelonPreferences_Category> Categories = [];

    public static MelonPreferences_Category CreateCategory(string identifier)
        => Categories.TryGetValue(identifier, out var category) ? category : Categories[identifier] = new MelonPreferences_Category();
}

public sealed class MelonPreferences_Category
{
    public readonly List<MelonPreferences_Entry> Entries = [];

    /// <summary>
    /// display_name is ignored in this stub, unlike MelonLoader, which keeps it as the entry's
    /// DisplayName.
    /// </summary>
    public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string? display_name = null, string? description = null)
    {
        var entry = new MelonPreferences_Entry<T>(identifier, default_value, description);
        Entries.Add(entry);
        return entry;
    }
}

public abstract class MelonPreferences_Entry(string identifier, string? description)
{
    public string Identifier => identifier;
    public string? Description => description;
    public abstract object? BoxedValue { get; set; }
    public abstract void ResetToDefault();
}

public sealed class MelonPreferences_Entry<T>(string identifier, T default_value, string? description)
    : MelonPreferences_Entry(identifier, description)
{
    private T value = default_value;
    public readonly MelonEvent<T, T> OnEntryValueChanged = new();

    public T Value
    {
        get => value;
        set
        {
            var old = this.value;
            this.value = value;
            if (!EqualityComparer<T>.Default.Equals(old, value)) OnEntryValueChanged.Invoke(old, value);
        }
    }

    public override object? BoxedValue { get => Value; set => Value = (T)value!; }
    public override void ResetToDefault() => Value = default_value;
}

public sealed class MelonEvent<T1, T2>
{
    private readonly List<Action<T1, T2>> subscribers = [];

    public void Subscribe(Action<T1, T2> action) => subscribers.Add(action);
    internal void Invoke(T1 first, T2 second) { foreach (var action in subscribers.ToArray()) action(first, second); }
}

public static class MelonLogger
{
    public static void Warning(string message) => Console.WriteLine("[Warning] " + message);
}
