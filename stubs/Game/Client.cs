// Stand-in for the game's client, not the game's own code: the members the mod calls, each native body doing
// the plain work; the host program (example/) carries requests to its server and the answers back.
using System;
using System.Collections.Generic;
using System.Linq;
using Bifrost.ConstEnum;
using Bifrost.Cooked;
using Mimic.Actors;
using TMPro;
using UnityEngine;

namespace Mimic
{
    public class Hub
    {
        public static Hub? s;
        public static GameMainBase? Main;
        private DataManager dataman { get; } = new();

        /// <summary>The stand-in's own way to its master data.</summary>
        public static ExcelDataManager Data => s!.dataman.ExcelDataManager;
    }

    public class DataManager { public ExcelDataManager ExcelDataManager { get; } = new(); }

    /// <summary>The session's lobby: whether this player hosts, and text that the host sets and every member reads.</summary>
    public static class Lobby
    {
        private static readonly Dictionary<string, string> data = [];
        private static bool isHost = true;

        /// <summary>Raised when the host changes or sets its text.</summary>
        public static event Action? Changed;

        public static bool IsHost
        {
            get => isHost;
            set
            {
                isHost = value;
                Changed?.Invoke();
            }
        }

        public static string? GetData(string key) => data.TryGetValue(key, out var value) ? value : null;

        public static void SetData(string key, string? value)
        {
            if (value == null) data.Remove(key);
            else data[key] = value;
            Changed?.Invoke();
        }
    }

    /// <summary>The client's view of a slot, read from the host's own server.</summary>
    public class InventoryItem(ItemElement element)
    {
        public bool IsFake => element.IsFake;
        public int ItemMasterID => element.ItemMasterID;
        public ItemMasterInfo? MasterInfo => Hub.Data.GetItemInfo(ItemMasterID);
        public int RemainGauge => (element as EquipmentItemElement)?.RemainAmount ?? 0;
        public int StackCount => element.Count;
    }

    public class UIPrefab_Inventory(List<UIPrefab_Inventory.Slot> slots)
    {
        private List<Slot> inventorySlots = slots;

        public class Slot { public TextMeshProUGUI stackCount = new(); }

        /// <summary>A gun's slot counts its magazine, any other its stack.</summary>
        public void UpdateSlot(List<InventoryItem> inventoryItems, List<int> visibleSlotIndices)
        {
            foreach (var index in visibleSlotIndices)
            {
                var item = inventoryItems[index];
                inventorySlots[index].stackCount.text =
                    (item.MasterInfo is ItemEquipmentInfo { WeaponType: WeaponType.Gun } ? item.RemainGauge : item.StackCount).ToString();
            }
        }
    }

    public class GameMainBase(ProtoActor avatar, UIPrefab_Inventory? inventory)
    {
        private UIPrefab_Inventory? inventoryui = inventory;

        public ProtoActor? GetMyAvatar() => avatar;

        public void UpdateInventoryUI(ProtoActor actor)
            => inventoryui?.UpdateSlot(actor.GetInventoryItems(), Enumerable.Range(0, actor.GetInventoryItems().Count).ToList());
    }
}

namespace Mimic.Actors
{
    public class UseSkillSig { public int skillMasterID; }

    public class ProtoActor
    {
        private SkillHelper skillHelper;
        private readonly bool avatar;
        public ReluProtocol.Enum.ActorType ActorType;
        public List<InventoryItem> Items = [];
        public int SelectedSlot;

        public ProtoActor(bool avatar)
        {
            this.avatar = avatar;
            skillHelper = new SkillHelper(this);
        }

        public SkillHelper Helper => skillHelper;
        public bool AmIAvatar() => avatar;
        public List<InventoryItem> GetInventoryItems() => Items;
        public InventoryItem? GetSelectedInventoryItem() => SelectedSlot < Items.Count ? Items[SelectedSlot] : null;

        /// <summary>A gun with an empty magazine is refused.</summary>
        public void TryUseEquipSkill(ItemEquipmentInfo equipMasterInfo, InventoryItem selectedItem, int skillIndex)
        {
            if (equipMasterInfo.WeaponType == WeaponType.Gun && selectedItem.RemainGauge <= 0) return;
            skillHelper.UseSkill(equipMasterInfo.SkillList[skillIndex].SkillMasterIDWithGauge, null);
        }

        public class SkillHelper(ProtoActor actor)
        {
            /// <summary>The stand-in's wire to the host's server; the host program sets it.</summary>
            public static Action<ProtoActor, int>? Send;
            private ProtoActor owner = actor;
            private double _usingSkillEndTime;
            public int currentCastingSkillMasterIdCached;

            public void UseSkill(int skillMasterID, object? target = null) => Send?.Invoke(owner, skillMasterID);
            public bool IsUsingSkill() => Time.timeAsDouble < _usingSkillEndTime;

            public void OnNetUseSkillSig(UseSkillSig sig)
            {
                currentCastingSkillMasterIdCached = sig.skillMasterID;
                _usingSkillEndTime = Time.timeAsDouble + Hub.Data.Anims[sig.skillMasterID].Length;
            }
        }
    }

    /// <summary>Plays the actor's animations on its animator.</summary>
    public class PuppetScript(ProtoActor owner, Animator animator)
    {
        private Animator anim = animator;
        public ProtoActor Owner => owner;

        public void UseSkill(int skillMasterID) { }
    }

    /// <summary>The held weapon, with an animator of its own.</summary>
    public class SocketAttachable(ProtoActor actor, Animator weaponAnimator)
    {
        private ProtoActor owner => actor;
        private Animator animator = weaponAnimator;

        public void OnReload() { }
    }
}
