using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace WelteNia.Weapons;

internal static class WeaponCopies
{
    /// <summary>
    /// MemberwiseClone is protected, so it is invoked by reflection to get a shallow copy.
    /// </summary>
    private static readonly MethodInfo MemberwiseCopy = AccessTools.Method(typeof(object), "MemberwiseClone");
    /// <summary>
    /// Lookups are cached per T and name. Set&lt;AnimNotifyInfo&gt; therefore resolves base-class
    /// fields.
    /// </summary>
    private static readonly Dictionary<(Type Type, string Name), FieldInfo> Fields = new();

    internal static T Copy<T>(T source) where T : class => (T)MemberwiseCopy.Invoke(source, null)!;

    internal static void Set<T>(T target, string name, object? value) where T : class
    {
        var key = (typeof(T), name);
        if (!Fields.TryGetValue(key, out var field))
            Fields.Add(key, field = AccessTools.Field(typeof(T), name) ?? throw new MissingFieldException(typeof(T).FullName, name));
        field.SetValue(target, value);
    }

    /// <summary>
    /// Rounds halves away from zero and throws OverflowException outside long range. Example: 5 ×
    /// 1.5 = 7.5 becomes 8.
    /// </summary>
    internal static long Scale(long value, float factor) => checked((long)Math.Round(value * (double)factor, MidpointRounding.AwayFromZero));
}
