using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reflection;
using HarmonyLib;
using Mimic.Actors;
using Mimic.Animation;
using UnityEngine;

namespace WelteNia.Weapons;

/// <summary>
/// Remembers each animator sped up for a reload, so its prior speed can be restored when the reload
/// ends or is replaced.
/// </summary>
internal static class WeaponReloadAnimation
{
    private static readonly List<Track> Tracks = new();
    private static readonly FieldInfo HelperField = AccessTools.Field(typeof(ProtoActor), "skillHelper")
        ?? throw new MissingFieldException(nameof(ProtoActor), "skillHelper");

    /// <summary>
    /// Iterates backward so RemoveAt does not skip the next entry.
    /// </summary>
    internal static void Release(Animator? animator)
    {
        for (var index = Tracks.Count - 1; index >= 0; index--)
            if (Tracks[index].Animator == animator)
            {
                Restore(Tracks[index]);
                Tracks.RemoveAt(index);
            }
    }

    internal static void Begin(Animator? animator, ProtoActor? actor, int skill)
    {
        if (animator == null || actor == null || actor.ActorType != ReluProtocol.Enum.ActorType.Player
            || !WeaponDefinition.IsReload(skill) || WeaponPreferences.ReloadTime == 1) return;
        var helper = (ProtoActor.SkillHelper?)HelperField.GetValue(actor)
            ?? throw new InvalidOperationException("Reload animation: player SkillHelper is missing.");
        // Releasing first means Before records the unscaled speed rather than one already divided.
        Release(animator);
        var track = new Track
        {
            Animator = animator,
            Actor = actor,
            Helper = helper,
            Skill = skill,
            Before = animator.speed,
            Applied = animator.speed / WeaponPreferences.ReloadTime
        };
        // Example: speed 1 at ReloadTime 0.5 gives 2, so the reload plays twice as fast.
        animator.speed = track.Applied;
        Tracks.Add(track);
    }

    /// <summary>
    /// A track survives only while the actor still holds this weapon and the same reload skill is
    /// still casting. Any change restores the speed.
    /// </summary>
    internal static void Update()
    {
        for (var index = Tracks.Count - 1; index >= 0; index--)
        {
            var track = Tracks[index];
            var selected = track.Actor == null ? null : track.Actor.GetSelectedInventoryItem();
            if (track.Animator != null && track.Actor != null && selected?.ItemMasterID == WeaponDefinition.ItemId
                && track.Helper.currentCastingSkillMasterIdCached == track.Skill && track.Helper.IsUsingSkill()) continue;
            Restore(track);
            Tracks.RemoveAt(index);
        }
    }

    private static void Restore(Track track)
    {
        if (track.Animator == null) return;
        // Speed is restored only if it still equals the applied value. Otherwise the newer value
        // from elsewhere is kept.
        if (Mathf.Approximately(track.Animator.speed, track.Applied)) track.Animator.speed = track.Before;
        else MelonLoader.MelonLogger.Warning(
            $"[ShotgunPlus] Reload animation speed changed externally; preserving current speed {track.Animator.speed}.");
    }

    /// <summary>
    /// Each notify is copied so shared master data stays unchanged. Start is scaled, and Duration
    /// only for the three types that carry it. Example: factor 0.5 moves Start 0.8 to 0.4.
    /// </summary>
    private static ImmutableArray<T> Events<T>(ImmutableArray<T> original, float factor) where T : AnimNotifyInfo
    {
        var builder = ImmutableArray.CreateBuilder<T>(original.Length);
        foreach (var notify in original)
        {
            var copy = WeaponCopies.Copy(notify);
            WeaponCopies.Set<AnimNotifyInfo>(copy, "Start", notify.Start * factor);
            switch (copy)
            {
                case AnimNotifyHitCheck n: WeaponCopies.Set(n, "Duration", n.Duration * factor); break;
                case AnimNotifyPickedHit n: WeaponCopies.Set(n, "Duration", n.Duration * factor); break;
                case AnimNotifyNextSkill n: WeaponCopies.Set(n, "Duration", n.Duration * factor); break;
            }
            builder.Add(copy);
        }
        return builder.ToImmutable();
    }

    /// <summary>
    /// Returns a scaled copy whose length and event times shrink with ReloadTime, matching the
    /// faster animator.
    /// </summary>
    internal static SkillAnimInfo Scale(SkillAnimInfo original, float factor)
    {
        var copy = WeaponCopies.Copy(original);
        WeaponCopies.Set(copy, "Length", original.Length * factor);
        WeaponCopies.Set(copy, "ReloadWeapons", Events(original.ReloadWeapons, factor));
        WeaponCopies.Set(copy, "AllowMoves", Events(original.AllowMoves, factor));
        WeaponCopies.Set(copy, "NextSkills", Events(original.NextSkills, factor));
        WeaponCopies.Set(copy, "HitChecks", Events(original.HitChecks, factor));
        WeaponCopies.Set(copy, "PickedHits", Events(original.PickedHits, factor));
        WeaponCopies.Set(copy, "Projectiles", Events(original.Projectiles, factor));
        WeaponCopies.Set(copy, "FieldSkills", Events(original.FieldSkills, factor));
        WeaponCopies.Set(copy, "WeaponDestroyes", Events(original.WeaponDestroyes, factor));
        WeaponCopies.Set(copy, "ImmuneAppliers", Events(original.ImmuneAppliers, factor));
        WeaponCopies.Set(copy, "ActivateAuras", Events(original.ActivateAuras, factor));
        WeaponCopies.Set(copy, "DestroyLootingObjects", Events(original.DestroyLootingObjects, factor));
        return copy;
    }

    private sealed class Track
    {
        internal Animator? Animator;
        internal ProtoActor? Actor;
        internal ProtoActor.SkillHelper Helper;
        internal int Skill;
        internal float Before;
        internal float Applied;
    }
}

/// <summary>Scales the remaining client-side reload duration of this weapon.</summary>
[HarmonyPatch(typeof(ProtoActor.SkillHelper), "OnNetUseSkillSig")]
internal static class ReloadClientDurationPatch
{
    /// <summary>
    /// Only the time left from now is scaled. Example: 2 s left at ReloadTime 0.5 becomes 1 s.
    /// </summary>
    private static void Postfix(ProtoActor ___owner, UseSkillSig sig, ref double ____usingSkillEndTime)
    {
        var item = ___owner.GetSelectedInventoryItem();
        if (item?.ItemMasterID == WeaponDefinition.ItemId && !item.IsFake && WeaponDefinition.IsReload(sig.skillMasterID))
            ____usingSkillEndTime = Time.timeAsDouble + (____usingSkillEndTime - Time.timeAsDouble) * WeaponPreferences.ReloadTime;
    }
}

/// <summary>Applies the reload animation speed to actor puppets, including peers.</summary>
[HarmonyPatch(typeof(PuppetScript), "UseSkill")]
internal static class ReloadPuppetAnimationPatch
{
    /// <summary>
    /// Any earlier track on this animator is released before a new skill starts, restoring its
    /// speed.
    /// </summary>
    private static void Prefix(Animator ___anim) => WeaponReloadAnimation.Release(___anim);

    private static void Postfix(PuppetScript __instance, Animator ___anim, int skillMasterID)
    {
        var item = __instance.Owner?.GetSelectedInventoryItem();
        if (item?.ItemMasterID == WeaponDefinition.ItemId && !item.IsFake)
            WeaponReloadAnimation.Begin(___anim, __instance.Owner, skillMasterID);
    }

}

/// <summary>Applies the reload animation speed to the weapon's own animator.</summary>
[HarmonyPatch(typeof(SocketAttachable), "OnReload")]
internal static class ReloadWeaponAnimationPatch
{
    private static readonly PropertyInfo Owner = AccessTools.Property(typeof(SocketAttachable), "owner")
        ?? throw new MissingMemberException(nameof(SocketAttachable), "owner");

    private static void Postfix(SocketAttachable __instance, Animator ___animator)
    {
        // Only guns have a weapon-side reload animation to scale.
        if (!WeaponDefinition.IsGun) return;
        var actor = (ProtoActor?)Owner.GetValue(__instance);
        var item = actor?.GetSelectedInventoryItem();
        if (item?.ItemMasterID == WeaponDefinition.ItemId && !item.IsFake)
            WeaponReloadAnimation.Begin(___animator, actor, (item.MasterInfo as Bifrost.Cooked.ItemEquipmentInfo)?.ReloadSkillMasterID ?? 0);
    }
}
