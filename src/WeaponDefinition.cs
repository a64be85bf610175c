namespace WelteNia.Weapons;

/// <summary>
/// The one weapon this mod changes. The game's ids can't be read here, so they are picked once, and the
/// game stand-in's master data uses the same numbers.
/// </summary>
internal static class WeaponDefinition
{
    private const int FireSkill = 13001, ReloadSkill = 13002;
    /// <summary>
    /// The preferences category and lobby key, so that each weapon's build keeps its own settings.
    /// </summary>
    internal const string Name = "ShotgunPlus";

    internal static int ItemId => 1300;
    internal static bool IsGun => true;
    internal static bool IsBat => false;
    internal static bool HasSkill(int skill) => skill is FireSkill or ReloadSkill;
    internal static bool IsReload(int skill) => skill == ReloadSkill;
}
