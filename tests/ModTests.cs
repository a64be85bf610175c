/*
 * Plays the example host through its text actions and checks what the mod does to labels,
 * contexts, damage, cooldowns, durability, answers and sent messages. Start gives each test the
 * defaults by resetting every ShotgunPlus preference, building a new Host and replaying the lines
 * in order. Preferences, Hub, Lobby, the clock and the loaded mod are process-wide statics shared
 * by all tests, which is why parallel runs are turned off.
 */
using Effectors.Equipment;
using MelonLoader;
using Mimic;
using Mimic.Actors;
using ReluProtocol.Enum;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The mod is loaded and patched once per process; each test plays the example's host from the defaults.</summary>
public class ModTests
{
    private static Host Start(params string[] lines)
    {
        // The reset goes through each entry's Value, so subscribers hear of every value that had
        // changed. On the first call the mod is not loaded yet and the category is still empty.
        foreach (var entry in MelonPreferences.CreateCategory("ShotgunPlus").Entries) entry.ResetToDefault();
        var host = new Host();
        foreach (var line in lines) host.Do(line);
        return host;
    }

    [Fact]
    public void Start_registers_the_defaults_applies_every_patch_and_redraws_each_frame()
    {
        var host = Start();
        Assert.Equal("Enabled=True Unbreakable=False AmmoMode=1 SpreadMultiplier=1 ReloadTimeMultiplier=1 DamageMultiplier=1 "
            + "RangeMultiplier=1 CooldownMultiplier=1 ShowInfinity=True",
            string.Join(" ", MelonPreferences.CreateCategory("ShotgunPlus").Entries.Select(entry => $"{entry.Identifier}={entry.BoxedValue}")));
        Assert.Equal(13, Host.Mod.HarmonyInstance.GetPatchedMethods().Count());
        Assert.Equal("2/∞", host.Slots[0].stackCount.text);
        host.Do("set AmmoMode 2");
        // set does not redraw, so this frame is what turns "2/∞" into "∞".
        host.Do("frame");
        Assert.Equal("∞", host.Slots[0].stackCount.text);
    }

    [Fact]
    public void Disabled_or_refused_values_give_native_behaviour()
    {
        var host = Start("set RangeMultiplier 2", "set AmmoMode 2", "set Enabled false", "magazine 0", "fire");
        Assert.Null(host.Context);
        Assert.Equal("0", host.Slots[0].stackCount.text);
        host.Do("magazine 2");
        host.Do("fire");
        Assert.Equal(8, host.Context!.SkillInfo.MaxRange);
        // Refused values act as native: the range stays 8 and a shot takes one of the two rounds.
        host = Start("set RangeMultiplier 99", "set AmmoMode 7", "fire");
        Assert.Equal(8, host.Context!.SkillInfo.MaxRange);
        Assert.Equal("1", host.Slots[0].stackCount.text);
    }

    [Fact]
    public void A_change_before_the_inventory_ui_exists_redraws_once_it_does()
    {
        // Start("frame") only resets preferences; this host has no inventory UI until Hub.Main is
        // replaced, and the next frame then draws the change made before.
        Start("frame");
        var host = new Host(inventoryUi: false);
        host.Do("set AmmoMode 2");
        host.Do("frame");
        Hub.Main = new GameMainBase(host.Actor, new UIPrefab_Inventory(host.Slots));
        host.Do("frame");
        Assert.Equal("∞ 8 12", string.Join(" ", host.Slots.Select(slot => slot.stackCount.text)));
    }

    [Fact]
    public void A_client_follows_its_host_and_is_native_without_one_of_this_version()
    {
        var host = Start("set AmmoMode 2");
        Assert.Contains(";AmmoMode=2;", Lobby.GetData("ShotgunPlus"));
        // As a client with version 1 data, the host's RangeMultiplier 2 beats the local 3, giving
        // 8 × 2 = 16, and its AmmoMode 7 is refused, so the shot leaves 1 of 2.
        host.Do("join 1;Enabled=True;RangeMultiplier=2;AmmoMode=7");
        host.Do("set RangeMultiplier 3");
        host.Do("fire");
        Assert.Equal((16f, "1"), (host.Context!.SkillInfo.MaxRange, host.Slots[0].stackCount.text));
        host.Do("host");
        host.Do("frame");
        Assert.Equal("∞", host.Slots[0].stackCount.text);
        // No published data, or another version, makes the client native: range 8 despite the
        // local 3.
        foreach (var lobby in new[] { "join", "join 2;Enabled=True;RangeMultiplier=2" })
            Assert.Equal(8f, Start("set RangeMultiplier 3", lobby, "fire").Context!.SkillInfo.MaxRange);
    }

    [Fact]
    public void Infinite_reserve_fills_the_magazine_without_taking_bullets_and_refuses_a_full_one()
    {
        // Mode 1 fills the magazine to the shotgun's MaxGauge of 6 and keeps all 12 shells; the
        // second reload is refused and sends nothing more.
        var host = Start("reload");
        Assert.Equal((6, 12), (host.Shotgun.RemainAmount, host.Shells.Count));
        Assert.IsType<ReloadWeaponSig>(Assert.Single(host.Server.Sent));
        host.Do("reload");
        Assert.Equal("FullMagazine to skill 13002", host.Answer);
        Assert.Single(host.Server.Sent);
    }

    [Fact]
    public void Reload_stays_native_in_mode_0_for_another_item_and_for_a_non_player()
    {
        // Native reloads spend shells: shotgun 2 to 6 costs 4 (12 to 8), pistol 3 to 8 costs 5 (12
        // to 7).
        var host = Start("set AmmoMode 0", "reload");
        Assert.Equal((6, 8), (host.Shotgun.RemainAmount, host.Shells.Count));
        host = Start("hold 1");
        host.Pistol.SetAmount(3);
        host.Do("reload");
        Assert.Equal((8, 7), (host.Pistol.RemainAmount, host.Shells.Count));
        var monster = new VCreature();
        monster.InventoryControlUnit.GetAllItemElements()[0] = new EquipmentItemElement { ItemMasterID = 1300 };
        Assert.Equal(MsgErrorCode.NoBullet, monster.InventoryControlUnit.HandleReloadWeapon());
    }

    [Theory]
    [InlineData(0, 2, "1 5")]
    [InlineData(1, 0, "refused")]
    [InlineData(2, 0, "0 5")]
    [InlineData(3, 0, "0 4")]
    public void Fire_follows_the_ammo_mode_on_client_and_server(int mode, int magazine, string after)
    {
        // Mode 0 takes from the magazine, mode 1 refuses an empty one, mode 2 takes nothing and
        // mode 3 takes from the 5 carried bullets.
        var host = Start($"set AmmoMode {mode}", $"magazine {magazine}", "bullets 5", "fire");
        Assert.Equal(after, host.Context == null ? "refused" : $"{host.Shotgun.RemainAmount} {host.Shells.Count}");
    }

    [Fact]
    public void Without_carried_bullets_mode_3_is_refused_on_server_and_client_and_labelled_so()
    {
        var host = Start("set AmmoMode 3", "magazine 0", "bullets 0", "fire");
        Assert.Null(host.Context);
        Assert.Equal(MsgErrorCode.NoBullet, host.Server.InventoryControlUnit.UseGauge());
        Assert.Equal("∞/0", host.Slots[0].stackCount.text);
    }

    [Fact]
    public void Each_pellet_scales_damage_reach_and_cone()
    {
        // 10 × 1.25 = 12.5 comes out as 13; reach 8 × 2 = 16 covers a target at 12; the 30-degree
        // cone doubled to 60 covers one at 20.
        Assert.Equal(13, Start("set DamageMultiplier 1.25", "fire").Damage);
        Assert.Equal(10, Start("target 12 10", "set RangeMultiplier 2", "fire").Damage);
        Assert.Equal(10, Start("target 5 20", "set SpreadMultiplier 2", "fire").Damage);
    }

    [Fact]
    public void Cooldown_scales_the_skill_and_the_reload_follows_reload_time()
    {
        var host = Start("set CooldownMultiplier 2", "set ReloadTimeMultiplier 0.5", "fire");
        // Fire cooldown is 0.8 × 2 = 1.6; the reload's 1 follows ReloadTimeMultiplier instead, 1 ×
        // 0.5 = 0.5. Both are checked to three decimals.
        Assert.Equal(1.6, host.Server.CooldownEnds[13001] - UnityEngine.Time.timeAsDouble, 3);
        host.Do("reload");
        Assert.Equal(.5, host.Server.CooldownEnds[13002] - UnityEngine.Time.timeAsDouble, 3);
    }

    [Fact]
    public void Unbreakable_keeps_this_weapon_from_combat_wear_only()
    {
        var host = Start("set Unbreakable true", "fire", "hold 1", "fire");
        Assert.Equal((100, 99), (host.Shotgun.Durability, host.Pistol.Durability));
    }

    [Fact]
    public void Reload_time_scales_the_client_the_animators_until_the_reload_ends_and_a_copy_of_the_server_animation()
    {
        // Half the reload time doubles both animators and halves the context's animation, 2 to 1
        // and 1.2 to 0.6, while the master data keeps its values.
        var host = Start("set ReloadTimeMultiplier 0.5", "reload");
        Assert.Equal((2f, 2f), (host.PuppetAnimator.speed, host.WeaponAnimator.speed));
        Assert.Equal((1f, .6f), (host.Context!.AnimInfo.Length, host.Context.AnimInfo.ReloadWeapons[0].Start));
        Assert.Equal((2f, 1.2f), (Hub.Data.Anims[13002].Length, Hub.Data.Anims[13002].ReloadWeapons[0].Start));
        // The shortened reload lasts 1 second: still casting at 0.9, over at 1.1, when both speeds
        // return to 1.
        host.Do("frame 0.9");
        Assert.Equal((true, 2f), (host.Actor.Helper.IsUsingSkill(), host.WeaponAnimator.speed));
        host.Do("frame 0.2");
        Assert.Equal((false, 1f, 1f), (host.Actor.Helper.IsUsingSkill(), host.PuppetAnimator.speed, host.WeaponAnimator.speed));
        // Firing during a fast reload resets the puppet at once but the weapon only on the next
        // frame; switching slots mid-reload resets both by the next frame.
        host.Do("magazine 2");
        host.Do("reload");
        host.Do("fire");
        Assert.Equal((1f, 2f), (host.PuppetAnimator.speed, host.WeaponAnimator.speed));
        host.Do("frame");
        Assert.Equal(1f, host.WeaponAnimator.speed);
        host.Do("magazine 2");
        host.Do("reload");
        host.Do("hold 1");
        host.Do("frame");
        Assert.Equal((1f, 1f), (host.PuppetAnimator.speed, host.WeaponAnimator.speed));
    }

    [Fact]
    public void Range_scales_a_copy_of_the_fire_skill_and_never_the_reload()
    {
        // AllowRange on the copy is (8 + 2) × 2 = 20; the reload context uses the master data's
        // SkillInfo itself.
        var host = Start("set RangeMultiplier 2", "fire");
        Assert.Equal((16f, 20f), (host.Context!.SkillInfo.MaxRange, host.Context.SkillInfo.AllowRange));
        Assert.Equal(8f, Hub.Data.GetSkillInfo(13001)!.MaxRange);
        host.Do("frame 1");
        host.Do("reload");
        Assert.Same(Hub.Data.GetSkillInfo(13002), host.Context.SkillInfo);
    }

    [Fact]
    public void Label_counts_magazine_and_bullets_in_mode_3_and_native_counts_without_show_infinity()
    {
        // Mode 3 counts 3 in the magazine plus 12 shells, giving 15.
        var host = Start("set AmmoMode 3", "magazine 3");
        Assert.Equal("∞/15", host.Slots[0].stackCount.text);
        host.Do("set ShowInfinity false");
        host.Do("frame");
        Assert.Equal("3", host.Slots[0].stackCount.text);
    }
}
