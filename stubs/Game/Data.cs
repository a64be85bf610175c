// Stand-in for the game's master data, not the game's own code: the members the mod calls and a small table
// of the stand-in's own, whose ids are the ones that WeaponDefinition picks.
using System.Collections.Generic;
using System.Collections.Immutable;
using Bifrost.ConstEnum;
using Mimic.Actors;
using Mimic.Animation;

namespace Bifrost.ConstEnum
{
    public enum WeaponType { None, Gun }
    public enum EquipPartsType { None, Craver }
    public enum ConsumeItemType { None, Bullet }
}

namespace Bifrost.Cooked
{
    public class ItemMasterInfo { }

    public class SkillSlot { public int SkillMasterIDWithGauge; }

    public class ItemEquipmentInfo : ItemMasterInfo
    {
        public SkillSlot[] SkillList = [];
        public int ReloadSkillMasterID, MaxGauge;
        public WeaponType WeaponType;
    }

    public class ItemConsumableInfo : ItemMasterInfo
    {
        public ConsumeItemType ConsumeType;
        public int BulletType;
    }

    public class SkillInfo
    {
        public int MasterID, BulletType;
        public float MaxRange, AllowRange, Cooldown;
        public long Damage;
    }

    /// <summary>The shotgun (1300), a pistol (1400) and the shells (3000) that both load.</summary>
    public class ExcelDataManager
    {
        public readonly Dictionary<int, ItemMasterInfo> Items = new();
        public readonly Dictionary<int, SkillInfo> Skills = new();
        public readonly Dictionary<int, SkillAnimInfo> Anims = new();

        public ExcelDataManager()
        {
            Gun(1300, 6, 8);
            Gun(1400, 8, 20);
            Items[3000] = new ItemConsumableInfo { ConsumeType = ConsumeItemType.Bullet, BulletType = 1 };
        }

        private void Gun(int id, int gauge, float range)
        {
            int fire = id * 10 + 1, reload = id * 10 + 2;
            Items[id] = new ItemEquipmentInfo
            {
                SkillList = [new() { SkillMasterIDWithGauge = fire }], ReloadSkillMasterID = reload, MaxGauge = gauge, WeaponType = WeaponType.Gun
            };
            Skills[fire] = new SkillInfo { MasterID = fire, BulletType = 1, MaxRange = range, AllowRange = range + 2, Cooldown = .8f, Damage = 10 };
            Skills[reload] = new SkillInfo { MasterID = reload, BulletType = 1, Cooldown = 1 };
            Anims[fire] = new SkillAnimInfo
            {
                Length = .5f, HitChecks = [new AnimNotifyHitCheck { Start = .1f, Duration = .2f, Reach = range, Angle = 30 }]
            };
            Anims[reload] = new SkillAnimInfo { Length = 2, ReloadWeapons = [new AnimNotifyInfo { Start = 1.2f }] };
        }

        public ItemMasterInfo? GetItemInfo(int id) => Items.TryGetValue(id, out var info) ? info : null;
        public SkillInfo? GetSkillInfo(int id) => Skills.TryGetValue(id, out var info) ? info : null;
    }
}

namespace Mimic.Animation
{
    public class AnimNotifyInfo { public float Start; }
    /// <summary>A hit check reaches Reach ahead, in a cone of Angle degrees.</summary>
    public class AnimNotifyHitCheck : AnimNotifyInfo { public float Duration, Reach, Angle; }
    public class AnimNotifyPickedHit : AnimNotifyInfo { public float Duration; }
    public class AnimNotifyNextSkill : AnimNotifyInfo { public float Duration; }
}

namespace Mimic.Actors
{
    /// <summary>A skill's animation: its length and the times of its events.</summary>
    public class SkillAnimInfo
    {
        public float Length;
        public ImmutableArray<AnimNotifyInfo> ReloadWeapons = [], AllowMoves = [], Projectiles = [], FieldSkills = [], WeaponDestroyes = [],
            ImmuneAppliers = [], ActivateAuras = [], DestroyLootingObjects = [];
        public ImmutableArray<AnimNotifyHitCheck> HitChecks = [];
        public ImmutableArray<AnimNotifyPickedHit> PickedHits = [];
        public ImmutableArray<AnimNotifyNextSkill> NextSkills = [];
    }
}
