/*
 * Builds the assets the scenes share: names for the player and enemy layers, a sound set, the
 * player's animator controller, six arm and leg modules, five enemy kinds with their prefabs, and
 * the UI prefabs. The constructor names layers 6 and 7 and then hands Build to Engine.BuildAssets.
 * Each static helper creates one ScriptableObject and fills its fields. Enemy also builds the
 * prefab that its data points to.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static SceneKit;

// The project's assets outside any scene: modules, enemies and their prefabs, sounds, the player's
// animator controller and the UI prefabs. Art is blank placeholders.
public class GameAssets
{
    public const int PlayerLayer = 6, EnemyLayer = 7;

    public SoundsSO Sounds;
    public RuntimeAnimatorController PlayerAnimator;
    public ModuleData MannequinArm, CatClaw, OctopusTentacle, MannequinLeg, RoboDogLeg, BirdLeg;
    public ModuleData[] Modules;
    public EnemyData Default, Cat, Bird, Octopus, RoboDog;
    public GameObject InventoryItem, FamiliarityRow, ModuleButton;

    public GameAssets()
    {
        LayerMask.SetLayerName(PlayerLayer, "Player");
        LayerMask.SetLayerName(EnemyLayer, "Enemy");
        Engine.BuildAssets(Build);
    }

    void Build()
    {
        Sounds = ScriptableObject.CreateInstance<SoundsSO>();
        // Creates one SoundEvent per SoundType name, each with a single clip named after it; Music
        // plays at 0.5 volume and every other sound at 0.8.
        Sounds.sounds = System.Enum.GetNames(typeof(SoundType)).Select(n => new SoundEvent
        {
            name = n,
            clips = new[] { new AudioClip { name = n } },
            volume = n == nameof(SoundType.Music) ? 0.5f : 0.8f,
            randomPitch = false
        }).ToArray();

        // The ArmAttack state carries one sound behaviour for SoundType.ArmAttack, and the Death
        // state carries two, one for Death and one for Revive, each built by Sound.
        PlayerAnimator = new RuntimeAnimatorController
        {
            name = "Player",
            animationClips = new[]
            {
                new AnimationClip { name = "PlayerIdle", length = 1f },
                new AnimationClip { name = "ArmAttack", length = 0.3f },
                new AnimationClip { name = "dead", length = 0.8f }
            },
            states = new[]
            {
                new AnimatorState { name = "PlayerIdle" },
                new AnimatorState { name = "ArmAttack", behaviours = new StateMachineBehaviour[] { Sound<PlaySoundEnter>(SoundType.ArmAttack) } },
                new AnimatorState
                {
                    name = "Death",
                    behaviours = new StateMachineBehaviour[] { Sound<PlaySoundEnter>(SoundType.Death), Sound<PlaySoundExit>(SoundType.Revive) }
                }
            }
        };

        // All six modules share this one placeholder visual object.
        var visual = Sprite("ModuleVisual", null).gameObject;
        var octopusAttack = Obj("OctopusArmAttack").AddComponent<OctopusArmAttack>();

        // The arguments are name, slot, species, visual, damage and passive speed bonus. Only
        // RoboDog Leg and Bird Leg get a speed bonus, and only the tentacle gets an attack
        // behaviour.
        MannequinArm = Module("Mannequin Arm", ModuleSlot.Arm, "mannequin", visual, 10f, 0f);
        CatClaw = Module("Cat Claw", ModuleSlot.Arm, "cat", visual, 14f, 0f);
        OctopusTentacle = Module("Octopus Tentacle", ModuleSlot.Arm, "octopus", visual, 12f, 0f);
        OctopusTentacle.attackBehaviourPrefab = octopusAttack;
        MannequinLeg = Module("Mannequin Leg", ModuleSlot.Leg, "mannequin", visual, 8f, 0f);
        RoboDogLeg = Module("RoboDog Leg", ModuleSlot.Leg, "roboDog", visual, 15f, 0.5f);
        BirdLeg = Module("Bird Leg", ModuleSlot.Leg, "bird", visual, 10f, 0.2f);
        // Modules keeps the order above; GameScenes gives a copy of it to SaveSystem as the list
        // used to look up saved names.
        Modules = new[] { MannequinArm, CatClaw, OctopusTentacle, MannequinLeg, RoboDogLeg, BirdLeg };

        // The arguments are kind, attack component type, health and damage; default gets no attack
        // component.
        Default = Enemy("default", null, 30f, 8f);
        Cat = Enemy("cat", typeof(CatAttackBehaviour), 25f, 8f);
        Bird = Enemy("bird", typeof(BirdAttackBehaviour), 20f, 10f);
        Octopus = Enemy("octopus", typeof(OctopusAttackBehaviour), 40f, 6f);
        RoboDog = Enemy("roboDog", typeof(RoboDogAttackBehaviour), 35f, 12f);

        // InventoryItem and ModuleButton are buttons with an Icon child, while FamiliarityRow is a
        // plain label.
        InventoryItem = Button("InventoryItem", null).gameObject;
        Icon("Icon", InventoryItem.transform);
        FamiliarityRow = Label("FamiliarityRow", null).gameObject;
        ModuleButton = Button("ModuleButton", null).gameObject;
        Icon("Icon", ModuleButton.transform);
    }

    /// <summary>
    /// Creates the behaviour, sets its member named sound and returns the same instance for the
    /// state's array.
    /// </summary>
    static T Sound<T>(SoundType sound) where T : StateMachineBehaviour =>
        ScriptableObject.CreateInstance<T>().Set("sound", sound);

    static ModuleData Module(string name, ModuleSlot slot, string species, GameObject visual, float damage, float speedBonus)
    {
        var module = ScriptableObject.CreateInstance<ModuleData>();
        module.name = module.moduleName = name;
        module.slot = slot;
        module.species = species;
        module.icon = new Sprite { name = name + " icon" };
        module.visualPrefab = visual;
        module.attackDamage = damage;
        // Every module gets a 0.3 second cooldown in place of the ModuleData default of 0.5.
        module.attackCooldown = 0.3f;
        module.passiveSpeedBonus = speedBonus;
        return module;
    }

    static EnemyData Enemy(string kind, System.Type attack, float health, float damage)
    {
        var data = ScriptableObject.CreateInstance<EnemyData>();
        data.name = data.enemyName = kind;
        data.maxHealth = health;
        data.attackDamage = damage;

        var prefab = Obj("Enemy_" + kind);
        prefab.tag = "Enemy";
        prefab.layer = EnemyLayer;
        Box(prefab, new Vector3(0.8f, 1f, 0.8f));
        prefab.AddComponent<Rigidbody>();
        // The prefab's Health gets the same maximum as the data, so the two stay in step.
        prefab.AddComponent<Health>().Set("maxHealth", health);
        Sprite("Sprite", prefab.transform);
        prefab.AddComponent<HitFlash>();
        if (attack != null) prefab.AddComponent(attack);
        // The player layer is passed as a mask: 1 << 6 is 64.
        prefab.AddComponent<EnemyAI>().Set("playerLayer", 1 << PlayerLayer);
        data.prefab = prefab;
        return data;
    }
}
