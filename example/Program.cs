// The host's part, which the loader and the game do for the real mod: loads the mod as the loader does,
// and carries the game's requests and answers between the stand-ins of its client and server.
using System.Globalization;
using System.Reflection;
using Bifrost.Cooked;
using MelonLoader;
using Mimic;
using Mimic.Actors;
using ReluProtocol.Enum;
using UnityEngine;

var host = new Host();
Console.WriteLine(host.Show());
for (string? line; (line = Console.ReadLine()) != null;) Console.WriteLine("> " + line + "\n" + Run(line));

// A mistyped name or value is told, and the game goes on.
string Run(string line)
{
    // A bad number throws FormatException and an unknown preference name makes First throw
    // InvalidOperationException; any other exception still ends the program.
    try { return host.Do(line); }
    catch (Exception error) when (error is FormatException or InvalidOperationException) { return error.Message; }
}

/// <summary>A player holding the shotgun (slot 0) beside a pistol (1) and shells (2), all on the host's own server.</summary>
public sealed class Host
{
    private static MelonMod? mod;
    public readonly VPlayer Server = new() { ObjectID = 1 };
    public readonly ProtoActor Actor = new(avatar: true) { ActorType = ActorType.Player };
    public readonly EquipmentItemElement Shotgun = new() { ItemMasterID = 1300 }, Pistol = new() { ItemMasterID = 1400 };
    public readonly ItemElement Shells = new() { ItemMasterID = 3000, Count = 12 };
    public readonly List<UIPrefab_Inventory.Slot> Slots = [new(), new(), new()];
    public readonly Animator PuppetAnimator = new(), WeaponAnimator = new();
    private readonly PuppetScript puppet;
    private readonly SocketAttachable socket;
    public SkillContextBaseInfo? Context;
    public string Answer = "-";
    public float TargetDistance = 5, TargetAngle = 10;
    public long Damage;

    public Host(bool inventoryUi = true)
    {
        // Touching Mod loads and patches the mod before any game object here is built or drawn.
        _ = Mod;
        Hub.s = new Hub();
        Lobby.IsHost = true;
        Shotgun.SetAmount(2);
        Pistol.SetAmount(8);
        var items = Server.InventoryControlUnit.GetAllItemElements();
        (items[0], items[1], items[2]) = (Shotgun, Pistol, Shells);
        Actor.Items = [new(Shotgun), new(Pistol), new(Shells)];
        puppet = new PuppetScript(Actor, PuppetAnimator);
        socket = new SocketAttachable(Actor, WeaponAnimator);
        Hub.Main = new GameMainBase(Actor, inventoryUi ? new UIPrefab_Inventory(Slots) : null);
        ProtoActor.SkillHelper.Send = Use;
        Hub.Main.UpdateInventoryUI(Actor);
    }

    /// <summary>The loader's part: read MelonInfo, create the mod, apply its patches once, initialize it.</summary>
    public static MelonMod Mod => mod ??= Load();

    /// <summary>
    /// The loader's order: create the MelonInfo type, through a non-public constructor if need be,
    /// patch the whole assembly, and only then call OnInitializeMelon, so initialization already
    /// meets patched methods.
    /// </summary>
    private static MelonMod Load()
    {
        var assembly = Assembly.Load("ShotgunPlus");
        var melon = (MelonMod)Activator.CreateInstance(assembly.GetCustomAttribute<MelonInfoAttribute>()!.SystemType, true)!;
        melon.HarmonyInstance.PatchAll(assembly);
        melon.OnInitializeMelon();
        return melon;
    }

    public string Do(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var held = Actor.GetSelectedInventoryItem();
        // A missing or non-integer second word counts as 0, so "magazine" alone empties the
        // shotgun.
        var number = words.Length > 1 && int.TryParse(words[1], out var value) ? value : 0;
        switch (words.FirstOrDefault())
        {
            case "set" when words.Length == 3:
                var entry = MelonPreferences.CreateCategory("ShotgunPlus").Entries.First(candidate => candidate.Identifier == words[1]);
                // The text becomes the runtime type of the current value and is read with the
                // invariant culture, so "1.25" is one and a quarter in any locale.
                entry.BoxedValue = Convert.ChangeType(words[2], entry.BoxedValue!.GetType(), CultureInfo.InvariantCulture);
                // Like join, host and target, this skips the redraw at the end of Do, so labels
                // change only after a later action or frame.
                return Show();
            case "join":
                // Another player hosts, and has published this text (or nothing) under the mod's name.
                Lobby.IsHost = false;
                Lobby.SetData("ShotgunPlus", words.ElementAtOrDefault(1));
                return Show();
            case "host":
                Lobby.IsHost = true;
                return Show();
            case "magazine": Shotgun.SetAmount(number); break;
            case "bullets": Shells.Count = number; break;
            case "hold": Server.InventoryControlUnit.CurrentInventorySlot = Actor.SelectedSlot = number; break;
            case "target" when words.Length == 3:
                (TargetDistance, TargetAngle) = (float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
                return Show();
            // If the held item is not equipment, such as the shells in slot 2, the guard fails and
            // fire or reload falls through to the action list.
            case "fire" when held?.MasterInfo is ItemEquipmentInfo info: Actor.TryUseEquipSkill(info, held, 0); break;
            case "reload" when held?.MasterInfo is ItemEquipmentInfo info: Actor.Helper.UseSkill(info.ReloadSkillMasterID); break;
            case "frame":
                // The clock moves first, by the given seconds or 0.1, so OnUpdate sees the new
                // time.
                Time.timeAsDouble += words.Length > 1 ? double.Parse(words[1], CultureInfo.InvariantCulture) : .1;
                Mod.OnUpdate();
                return Show();
            case "show": return Show();
            default: return "actions: set NAME VALUE, join [VERSION;NAME=VALUE;...], host, magazine N, bullets N, hold SLOT, target DISTANCE DEGREES, fire, reload, frame [SECONDS], show";
        }
        Hub.Main?.UpdateInventoryUI(Actor);
        return Show();
    }

    /// <summary>
    /// The server's part of a skill request (ammo, context, cooldown, each hit check's pellet on the target
    /// with its wear), then the answer that every client plays.
    /// </summary>
    private void Use(ProtoActor actor, int skill)
    {
        var inventory = Server.InventoryControlUnit;
        // Only the held equipment's reload id, 13002 for the shotgun (1300 × 10 + 2), counts as a
        // reload; with no equipment held the comparison is false and UseGauge charges a shot.
        var reload = skill == (actor.GetSelectedInventoryItem()?.MasterInfo as ItemEquipmentInfo)?.ReloadSkillMasterID;
        var answer = reload ? inventory.HandleReloadWeapon() : inventory.UseGauge();
        Answer = $"{answer} to skill {skill}";
        // A refusal leaves Context, cooldown and Damage as the last successful request left them.
        if (answer != MsgErrorCode.SUCCESS) return;
        var info = Hub.Data.GetSkillInfo(skill)!;
        Context = new SkillContextBaseInfo(Server, info, 0, 0, [], default, SkillFlags.None, [], Hub.Data.Anims[skill]);
        Server.SetCooldown(skill, info.Cooldown);
        Damage = 0;
        // Each hit check is one pellet tried on its own copy of the context; a hit adds that
        // copy's damage and wears the held item by 1. With the stub data a shot has one check and
        // a reload none.
        foreach (var check in Context.AnimInfo.HitChecks)
        {
            var pellet = Context.Copy();
            if (!pellet.HitCheck(TargetDistance, TargetAngle, check.Reach, check.Angle)) continue;
            Damage += pellet.CalcDamage();
            inventory.DecreaseDurability(1);
        }
        actor.Helper.OnNetUseSkillSig(new UseSkillSig { skillMasterID = skill });
        puppet.UseSkill(skill);
        if (reload) socket.OnReload();
    }

    /// <summary>
    /// Remaining cooldown is the end time minus the clock, never below 0, with at most two
    /// decimals: an end at 3.25 read at 3 prints 0.25.
    /// </summary>
    public string Show()
    {
        var helper = Actor.Helper;
        return $"{(Lobby.IsHost ? "host" : "client")}, magazine {Shotgun.RemainAmount}, bullets {Shells.Count}, durability {Shotgun.Durability}, slots [{string.Join(", ", Slots.Select(slot => slot.stackCount.text))}], "
            + $"speeds puppet {PuppetAnimator.speed} weapon {WeaponAnimator.speed}, "
            + (helper.IsUsingSkill() ? $"casting {helper.currentCastingSkillMasterIdCached}" : "idle")
            + (Context is { } context ? $", context {context.SkillInfo.MasterID} range {context.SkillInfo.MaxRange}/{context.SkillInfo.AllowRange} length {context.AnimInfo.Length}"
                + $" cooldown {Math.Max(0, Server.CooldownEnds[context.SkillInfo.MasterID] - Time.timeAsDouble):0.##}, damage {Damage}" : "")
            + $", answer {Answer}, sent {Server.Sent.Count}";
    }
}
