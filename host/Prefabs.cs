// The prefabs and assets the scenes use (player, bot, unit models, slots, chests), built in code with blank art.
using System;
using System.Reflection;
using Databases.Serializables;
using DuloGames.UI;
using model;
using Rewards;
using Shared;
using TMPro;
using UI;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Small helpers that do what the editor does: make child objects, set serialized fields, wire buttons.
    /// </summary>
    public static class Build
    {
        /// <summary>
        /// With worldPositionStays false the child keeps its own local transform under the parent;
        /// activation comes after parenting, and passing false gives the hidden children used for
        /// highlights and markers.
        /// </summary>
        public static GameObject Obj(string name, GameObject parent = null, bool active = true)
        {
            var go = new GameObject(name);
            if (parent != null)
            {
                go.transform.SetParent(parent.transform, false);
            }

            go.SetActive(active);
            return go;
        }

        /// <summary>
        /// The new object is always active, and the added component is returned instead of the
        /// object.
        /// </summary>
        public static T Obj<T>(string name, GameObject parent = null) where T : Component
        {
            return Obj(name, parent).AddComponent<T>();
        }

        /// <summary>
        /// Sets a serialized field (public or [SerializeField] private) as a scene file would.
        /// </summary>
        public static void Set(object target, string field, object value)
        {
            // The loop walks up the class chain because reflection on a derived type does not
            // return private fields declared in a base class, and the first class that declares
            // the name wins.
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }

            // A misspelled or missing field fails at once with the type name instead of leaving a
            // reference unset.
            throw new ArgumentException($"{target.GetType().Name} has no field {field}");
        }

        public static Text Text(GameObject parent, string name, string text = "") => With(Obj<Text>(name, parent), t => t.text = text);

        public static TextMeshProUGUI Tmp(GameObject parent, string name, string text = "") =>
            With(Obj<TextMeshProUGUI>(name, parent), t => t.text = text);

        public static Image Image(GameObject parent, string name, Sprite sprite = null) => With(Obj<Image>(name, parent), i => i.sprite = sprite);

        /// <summary>
        /// The sprite wraps no texture and a 1 by 1 rect, so only its name tells the sprites apart.
        /// </summary>
        public static Sprite Sprite(string name) => With(UnityEngine.Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero), s => s.name = name);

        /// <summary>
        /// Runs the setter on the item and returns that same item, so creation and setup fit into
        /// one expression.
        /// </summary>
        public static T With<T>(T item, Action<T> set)
        {
            set(item);
            return item;
        }

        /// <summary>
        /// A button with a label, its onClick wired as the editor would: onClick.AddListener(component.Method).
        /// </summary>
        public static Button Button(GameObject parent, string name, string label, UnityAction onClick)
        {
            var button = Obj(name, parent).AddComponent<Button>();
            Text(button.gameObject, "Label", label);
            // A null onClick leaves the button unwired for callers that must build it before the
            // object whose method it calls; Scenes then adds the listener itself.
            if (onClick != null)
            {
                button.onClick.AddListener(onClick);
            }

            return button;
        }
    }

    /// <summary>
    /// Every prefab and asset, made once by Create (after Engine.Reset) and shared by the scene builders.
    /// </summary>
    public static class Prefabs
    {
        /// <summary>
        /// Create fills these fields and the scene builders read them; they stay null until Create
        /// has run.
        /// </summary>
        public static GameObject Player, Bot, AvatarOption, MarketSlot, HandSlot, HandCard, LaneSlot, OpponentSlot, UnitContainer;
        public static GameObject UnitStats, FloatingText, Blank, RewardFx, RewardSlot, PlayerStat;
        public static GameObject[] Fx;
        public static Sprite[] Avatars, RewardIcons, TierIcons;
        public static RewardChest[] Chests;
        public static UnitHealthBar HealthBar;
        public static UnitModelDatabase UnitModels;

        /// <summary>
        /// The icons are made before the battle prefabs, which copy the reward icons into the chest
        /// tooltips; Blank has no components and is reused wherever a scene field wants some
        /// object.
        /// </summary>
        public static void Create()
        {
            // Player and Bot share the network and state components, and only Player also carries
            // the game's Player component.
            Player = GameObject.CreatePrefab("Player");
            Player.AddComponent<NetworkObject>();
            Player.AddComponent<PlayerState>();
            Player.AddComponent<OpponentState>();
            Player.AddComponent<global::Player>();

            Bot = GameObject.CreatePrefab("Bot");
            Bot.AddComponent<NetworkObject>();
            Bot.AddComponent<PlayerState>();
            Bot.AddComponent<OpponentState>();

            // The seven sprites are named Avatar0 to Avatar6, and the scenes hand this array to
            // their AvatarImageOptions.
            Avatars = new Sprite[7];
            for (var i = 0; i < Avatars.Length; i++)
            {
                Avatars[i] = Build.Sprite("Avatar" + i);
            }

            // The chest tooltips rely on this order by index: gold, experience, units.
            RewardIcons = new[] { Build.Sprite("GoldIcon"), Build.Sprite("ExpIcon"), Build.Sprite("UnitsIcon") };
            // Tier1 to Tier5 sit at indexes 0 to 4, and the unit preview gives its image "Tier" +
            // (i + 1) the icon at i.
            TierIcons = new Sprite[5];
            for (var i = 0; i < TierIcons.Length; i++)
            {
                TierIcons[i] = Build.Sprite("Tier" + (i + 1));
            }

            Blank = GameObject.CreatePrefab("Blank");
            CreateUnitModels();
            CreateMenuPrefabs();
            CreateBattlePrefabs();
        }

        /// <summary>
        /// One blank model per unit type and level, registered with Addressables as "unit/Type/level".
        /// </summary>
        private static void CreateUnitModels()
        {
            // Every model shares this one UnitAudio and its empty clip array.
            var audio = ScriptableObject.CreateInstance<UnitAudio>();
            audio.AttackClips = new AudioClip[0];
            var types = (UnitType[])Enum.GetValues(typeof(UnitType));
            var items = new UnitModelConfig[types.Length];
            // Three models are made for each UnitType value; for a type X at level 2 the prefab is
            // named XL2 and registered under "unit/X/2".
            for (var t = 0; t < types.Length; t++)
            {
                var refs = new AssetReference[3];
                for (var level = 1; level <= 3; level++)
                {
                    var key = $"unit/{types[t]}/{level}";
                    var model = GameObject.CreatePrefab($"{types[t]}L{level}");
                    var animator = model.AddComponent<Animator>();
                    model.AddComponent<BoxCollider>();
                    // The model's UnitController gets private fields pointing at its own Animator,
                    // the shared audio and two inactive children.
                    var controller = model.AddComponent<UnitController>();
                    Build.Set(controller, "animator", animator);
                    Build.Set(controller, "unitAudio", audio);
                    Build.Set(controller, "combinableHighlight", Build.Obj("CombinableHighlight", model, false));
                    Build.Set(controller, "levelUpEffect", Build.Obj("LevelUpEffect", model, false));
                    Addressables.Register(key, model);
                    // refs is indexed by level minus one, so prefabT1 holds level 1 and prefabT3
                    // holds level 3.
                    refs[level - 1] = new AssetReference(key);
                }

                // Entries follow the enum's declared order, one per type.
                items[t] = new UnitModelConfig { type = types[t], prefabT1 = refs[0], prefabT2 = refs[1], prefabT3 = refs[2] };
            }

            // Scenes hands this single in-memory database to the market, hand, lane managers and
            // unit preview.
            UnitModels = ScriptableObject.CreateInstance<UnitModelDatabase>();
            UnitModels.items = items;
        }

        private static void CreateMenuPrefabs()
        {
            AvatarOption = GameObject.CreatePrefab("Avatar");
            // The avatar image sits on the option's root, and the selection highlight is an
            // inactive child.
            var option = AvatarOption.AddComponent<AvatarSelectionOption>();
            option.avatarImage = AvatarOption.AddComponent<Image>();
            option.highlight = Build.Obj("Highlight", AvatarOption, false);
        }

        private static void CreateBattlePrefabs()
        {
            // UnitData and DragHandler sit on the offer's root, so click and drag gestures on an
            // offer path land on the offer itself.
            MarketSlot = GameObject.CreatePrefab("Offer");
            MarketSlot.AddComponent<UnitData>();
            MarketSlot.AddComponent<BuyableUnit>();
            MarketSlot.AddComponent<DragHandler>();

            HandSlot = GameObject.CreatePrefab("HandSlot");
            HandSlot.AddComponent<HandSlot>();

            // A hand card carries the same pair without BuyableUnit.
            HandCard = GameObject.CreatePrefab("HandCard");
            HandCard.AddComponent<UnitData>();
            HandCard.AddComponent<DragHandler>();

            // The model becomes the container's child 0, as DragHandler expects.
            UnitContainer = GameObject.CreatePrefab("UnitContainer");
            // It also carries UnitData and DragHandler, which is what a drag from a lane slot
            // picks up.
            UnitContainer.AddComponent<UnitData>();
            UnitContainer.AddComponent<DragHandler>();

            // The slot's highlight is an inactive child set into a private field.
            LaneSlot = GameObject.CreatePrefab("LaneSlot");
            LaneSlot.AddComponent<AudioSource>();
            var laneSlot = LaneSlot.AddComponent<LaneSlot>();
            Build.Set(laneSlot, "highlightObject", Build.Obj("Highlight", LaneSlot, false));

            // Opponent slots are prefabs with no components.
            OpponentSlot = GameObject.CreatePrefab("OpponentSlot");

            UnitStats = GameObject.CreatePrefab("UnitStats");
            Build.Obj("FactionIcons", UnitStats);
            Build.Tmp(UnitStats, "CostText");
            UnitStats.AddComponent<UIUnitStats>();

            FloatingText = GameObject.CreatePrefab("FloatingText");
            var text = Build.Tmp(FloatingText, "Text");
            // The animator sits on the Text child, not on the root that carries FloatingText.
            text.gameObject.AddComponent<Animator>().SetCurrentClip("Float", 1.5f);
            FloatingText.AddComponent<global::FloatingText>();

            // Scenes assigns CombatFx by these indexes, so this order of curse, buff, fireball and
            // lightning must stay in step with it.
            Fx = new GameObject[4];
            var fxNames = new[] { "CurseFx", "BuffFx", "FireballFx", "LightningFx" };
            for (var i = 0; i < Fx.Length; i++)
            {
                Fx[i] = ParticleFx(fxNames[i]);
            }

            // The reward effect is a fifth particle prefab kept outside the Fx array.
            RewardFx = ParticleFx("RewardFx");
            RewardSlot = GameObject.CreatePrefab("RewardSlot");

            // Every chest tooltip shares this one stats prefab, and no field of its own keeps it.
            var rewardStats = GameObject.CreatePrefab("RewardStats");
            Build.Tmp(rewardStats, "RewardAmount");
            Build.Image(rewardStats, "RewardIcon");
            Build.Tmp(rewardStats, "HealthAmount");

            // The four chest sizes run from smallest to largest, and both reward managers get the
            // array in this order.
            var chestNames = new[] { "SmallChest", "Chest", "BigChest", "HugeChest" };
            Chests = new RewardChest[4];
            for (var i = 0; i < Chests.Length; i++)
            {
                var chest = GameObject.CreatePrefab(chestNames[i]);
                Chests[i] = chest.AddComponent<RewardChest>();
                // The animator and open sound are components on the chest root, set into private
                // fields.
                Build.Set(Chests[i], "animator", chest.AddComponent<Animator>());
                Build.Set(Chests[i], "openAudio", chest.AddComponent<AudioSource>());
                var tooltip = chest.AddComponent<TooltippableReward>();
                tooltip.rewardStatsPrefab = rewardStats;
                tooltip.goldIcon = RewardIcons[0];
                tooltip.experienceIcon = RewardIcons[1];
                tooltip.unitsIcon = RewardIcons[2];
            }

            // The UnitHealthBar sits on the root, while its three bar images live under the
            // Container child it is given.
            var bar = GameObject.CreatePrefab("HealthBar");
            var container = Build.Obj("Container", bar);
            HealthBar = bar.AddComponent<UnitHealthBar>();
            Build.Set(HealthBar, "container", container);
            Build.Set(HealthBar, "barImage", Build.Image(container, "Bar"));
            Build.Set(HealthBar, "shieldBarImage", Build.Image(container, "Shield"));
            Build.Set(HealthBar, "manaBarImage", Build.Image(container, "Mana"));

            // Both marker frames start inactive, and the avatar, name, life, level and life bar
            // widgets are direct children.
            PlayerStat = GameObject.CreatePrefab("PlayerRow");
            var display = PlayerStat.AddComponent<PlayerStatDisplay>();
            display.playerMarkerFrame = Build.Obj("YouMarker", PlayerStat, false);
            display.opponentMarkerFrame = Build.Obj("OpponentMarker", PlayerStat, false);
            display.avatarImage = Build.Image(PlayerStat, "Avatar");
            display.nameText = Build.Text(PlayerStat, "Name");
            display.healthText = Build.Text(PlayerStat, "Life");
            display.levelText = Build.Text(PlayerStat, "Level");
            display.healthBar = Build.Obj<UIProgressBar>("LifeBar", PlayerStat);
        }

        /// <summary>
        /// Each effect is only a ParticleSystem with its renderer and no art.
        /// </summary>
        private static GameObject ParticleFx(string name)
        {
            var fx = GameObject.CreatePrefab(name);
            fx.AddComponent<ParticleSystem>();
            fx.AddComponent<ParticleSystemRenderer>();
            return fx;
        }
    }
}
