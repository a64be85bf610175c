// Stand-in for the game's server side, which runs in the host's process: not the game's own code, only the
// members the mod calls, each native body doing the plain work on the stand-in's master data.
using System;
using System.Collections.Generic;
using System.Linq;
using Bifrost.ConstEnum;
using Bifrost.Cooked;
using Effectors.Equipment;
using Mimic;
using ReluProtocol;
using ReluProtocol.Enum;
using UnityEngine;

namespace ReluProtocol
{
    public struct PosWithRot { public Vector3 pos, rot; }

    public class ItemInfo { public int itemMasterID, count, remainGauge; }
}

namespace ReluProtocol.Enum
{
    public enum ActorType { Player, Monster }

    public enum MsgErrorCode { SUCCESS, NoBullet = 20000012, FullMagazine = 20000013, InvalidItem = 20000014 }
}

namespace Effectors.Equipment
{
    public class ReloadWeaponSig
    {
        public int actorID, currentInvenSlotIndex;
        public ItemInfo? currentHandEquipmentInfo;
        public List<ItemInfo>? inventoryInfos;
    }
}

namespace Mimic.Actors
{
    public class VCreature
    {
        public int ObjectID;
        public InventoryController InventoryControlUnit;
        /// <summary>What was sent to the clients in sight, newest last.</summary>
        public readonly List<object> Sent = [];
        public readonly Dictionary<int, double> CooldownEnds = [];

        public VCreature() => InventoryControlUnit = new InventoryController(this);

        public void SendInSight(object message, bool includeSelf) => Sent.Add(message);
        public void SetCooldown(int skillMasterID, float seconds) => CooldownEnds[skillMasterID] = Time.timeAsDouble + seconds;
    }

    public class VPlayer : VCreature { }

    public class ItemElement
    {
        public int ItemMasterID, Count = 1;
        public bool IsFake;

        public ItemInfo toItemInfo()
            => new() { itemMasterID = ItemMasterID, count = Count, remainGauge = (this as EquipmentItemElement)?.RemainAmount ?? 0 };
    }

    public class EquipmentItemElement : ItemElement
    {
        public EquipPartsType PartsType = EquipPartsType.Craver;
        public int Durability = 100;
        public int RemainAmount { get; private set; }

        public void SetAmount(int amount) => RemainAmount = amount;
    }

    public class InventoryController(VCreature self)
    {
        private VCreature _self = self;
        private readonly Dictionary<int, ItemElement> items = [];
        public int CurrentInventorySlot;

        public Dictionary<int, ItemElement> GetAllItemElements() => items;
        public List<ItemInfo> GetInventoryInfos() => items.Values.Select(item => item.toItemInfo()).ToList();

        /// <summary>A shot takes one from the held gun's magazine and is refused when it is empty.</summary>
        public MsgErrorCode UseGauge()
        {
            if (items.GetValueOrDefault(CurrentInventorySlot) is not EquipmentItemElement { RemainAmount: > 0 } gun) return MsgErrorCode.NoBullet;
            gun.SetAmount(gun.RemainAmount - 1);
            return MsgErrorCode.SUCCESS;
        }

        /// <summary>Combat wear of the held weapon.</summary>
        public void DecreaseDurability(int amount)
        {
            if (items.GetValueOrDefault(CurrentInventorySlot) is EquipmentItemElement held) held.Durability -= amount;
        }

        /// <summary>Moves carried bullets of the reload skill's type into the magazine, up to MaxGauge.</summary>
        public MsgErrorCode HandleReloadWeapon()
        {
            var data = Hub.Data;
            if (items.GetValueOrDefault(CurrentInventorySlot) is not EquipmentItemElement gun || data.GetItemInfo(gun.ItemMasterID) is not ItemEquipmentInfo info
                || data.GetSkillInfo(info.ReloadSkillMasterID) is not { } skill)
                return MsgErrorCode.InvalidItem;
            if (gun.RemainAmount >= info.MaxGauge) return MsgErrorCode.FullMagazine;
            var loaded = gun.RemainAmount;
            foreach (var stack in items.Values)
                if (data.GetItemInfo(stack.ItemMasterID) is ItemConsumableInfo { ConsumeType: ConsumeItemType.Bullet } bullet && bullet.BulletType == skill.BulletType)
                {
                    var moved = Math.Min(stack.Count, info.MaxGauge - gun.RemainAmount);
                    stack.Count -= moved;
                    gun.SetAmount(gun.RemainAmount + moved);
                }
            if (gun.RemainAmount == loaded) return MsgErrorCode.NoBullet;
            _self.SendInSight(new ReloadWeaponSig
            {
                actorID = _self.ObjectID, currentHandEquipmentInfo = gun.toItemInfo(), inventoryInfos = GetInventoryInfos(), currentInvenSlotIndex = CurrentInventorySlot
            }, true);
            return MsgErrorCode.SUCCESS;
        }
    }

    public enum SkillFlags { None }

    /// <summary>One use of a skill on the server, from its creation to its hits.</summary>
    public class SkillContextBaseInfo
    {
        public VCreature Creature;
        public SkillInfo SkillInfo;
        public SkillAnimInfo AnimInfo;

        public SkillContextBaseInfo(VCreature actor, SkillInfo skillInfo, long targetId, int sequence, List<Vector3> positions, PosWithRot origin,
            SkillFlags flags, List<int> targets, SkillAnimInfo animInfo)
        {
            Creature = actor;
            SkillInfo = skillInfo;
            AnimInfo = animInfo;
        }

        /// <summary>A pellet: one more hit of the same use.</summary>
        public SkillContextBaseInfo Copy() => (SkillContextBaseInfo)MemberwiseClone();

        /// <summary>Whether a target at this distance and angle off the aim is inside the hit check's reach and cone.</summary>
        public bool HitCheck(float distance, float offAngle, float reach, float angle) => distance <= reach && Math.Abs(offAngle) <= angle / 2;

        public long CalcDamage() => SkillInfo.Damage;
    }
}
