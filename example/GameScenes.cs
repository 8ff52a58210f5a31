/*
 * Describes what the three scenes contain. Register maps indexes 0, 1 and 2 to builders that
 * create their objects when that scene loads, with the shared GameAssets captured in the lambdas.
 * The main menu creates SaveSystem and MetaProgressionManager, which keep themselves across scene
 * loads. The main scene builds ground, player, camera, HUD, menus, a checkpoint, one wave zone and
 * the level end trigger. The end scene builds a bare player, a hidden run end panel and one child
 * per species.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using static SceneKit;

// What the three scene files hold. MainScene along x: start 0, checkpoint 5, wave zone 14 (borders 8..20), level end 30.
public static class GameScenes
{
    public const float CheckpointX = 5f, ZoneX = 14f, EndX = 30f;

    public static void Register(GameAssets assets)
    {
        // Index 0 is the scene that Game loads at start.
        SceneManager.AddScene(0, "MainMenu", () => MainMenuScene(assets));
        SceneManager.AddScene(1, "MainScene", () => MainScene(assets));
        SceneManager.AddScene(2, "EndScene", () => EndScene(assets));
    }

    static void MainMenuScene(GameAssets assets)
    {
        Obj("GameLogger").AddComponent<GameLogger>();

        var audio = Obj("AudioManager");
        audio.AddComponent<AudioSource>();
        var music = Obj("Music", audio.transform).AddComponent<AudioSource>();
        audio.AddComponent<AudioManager>().Set("SO", assets.Sounds).Set("musicSource", music);

        // SaveSystem gets its own copy of the module list; a saved module name missing from it
        // loads as nothing.
        Obj("SaveSystem").AddComponent<SaveSystem>().Set("allModules", new List<ModuleData>(assets.Modules));
        Obj("MetaProgressionManager").AddComponent<MetaProgressionManager>();

        var canvas = Obj("Canvas").transform;
        var menu = canvas.gameObject.AddComponent<MainMenu>();
        Button("Play", canvas, menu.OnPlayPressed);
        var continueButton = Button("Continue", canvas, menu.OnContinuePressed);
        Button("Settings", canvas, menu.OnSettingsPressed);
        Button("Quit", canvas, menu.OnQuitPressed);

        var settings = Obj("SettingsPanel", canvas).transform;
        // Each volume slider starts at 1 and reports changes to the matching MainMenu handler.
        menu.Set("settingsPanel", settings.gameObject)
            .Set("continueButton", continueButton)
            .Set("masterVolumeSlider", Slider("MasterVolume", settings, 1f, menu.OnMasterVolumeChanged))
            .Set("musicVolumeSlider", Slider("MusicVolume", settings, 1f, menu.OnMusicVolumeChanged))
            .Set("sfxVolumeSlider", Slider("SFXVolume", settings, 1f, menu.OnSFXVolumeChanged));
        Button("Back", settings, menu.OnBackPressed);
    }

    /// <summary>
    /// Centers the ground at length/2 - 5, so it spans x from -5 to length - 5: 50 gives -5..45 and
    /// 40 gives -5..35.
    /// </summary>
    static void Ground(float length) => Box(Obj("Ground", null, length * 0.5f - 5f, 0f, -1f), new Vector3(length, 1f, 20f));

    static GameObject Trigger(string name, float x)
    {
        var go = Obj(name, null, x);
        Box(go, new Vector3(1f, 2f, 12f), true);
        return go;
    }

    static void MainScene(GameAssets assets)
    {
        Obj("GameLogger").AddComponent<GameLogger>();
        Obj("EnemyCoordinator").AddComponent<EnemyCoordinator>();
        Ground(50f);

        // The player is built before the camera and the wave zone, because both take its
        // transform.
        var player = Player(assets);

        Obj("Main Camera").AddComponent<Camera>().gameObject.AddComponent<SideScrollCamera>().Set("target", player.transform);

        var hud = Obj("HUD").transform;
        hud.gameObject.AddComponent<HUDController>()
            .Set("healthSlider", Slider("HealthBar", hud))
            .Set("healthText", Label("HealthText", hud))
            .Set("armRejectionSlider", Slider("ArmRejection", hud))
            .Set("legRejectionSlider", Slider("LegRejection", hud))
            .Set("armModuleLabel", Label("ArmLabel", hud))
            .Set("legModuleLabel", Label("LegLabel", hud))
            .Set("armModuleIcon", Icon("ArmIcon", hud))
            .Set("legModuleIcon", Icon("LegIcon", hud))
            .Set("livesText", Label("LivesText", hud));

        // The pause and game over panels are children of their menu objects and are passed in as
        // panel.
        var pause = Obj("PauseMenu").AddComponent<PauseMenu>();
        var pausePanel = Obj("PausePanel", pause.transform).transform;
        pause.Set("panel", pausePanel.gameObject)
            .Set("equippedArmText", Label("EquippedArm", pausePanel))
            .Set("equippedLegText", Label("EquippedLeg", pausePanel))
            .Set("inventoryContainer", Obj("Inventory", pausePanel).transform)
            .Set("inventoryItemPrefab", assets.InventoryItem);
        Button("Resume", pausePanel, pause.OnResume);
        Button("AmputateArm", pausePanel, pause.OnAmputateArm);
        Button("AmputateLeg", pausePanel, pause.OnAmputateLeg);

        var gameOver = Obj("GameOverMenu").AddComponent<GameOverMenu>();
        var gameOverPanel = Obj("GameOverPanel", gameOver.transform).transform;
        gameOver.Set("panel", gameOverPanel.gameObject);
        Label("GameOverText", gameOverPanel, "Game Over");
        Button("Restart", gameOverPanel, gameOver.OnRestartPressed);
        Button("ToMainMenu", gameOverPanel, gameOver.OnMainMenuPressed);

        var checkpoint = Trigger("Checkpoint", CheckpointX);
        checkpoint.AddComponent<Checkpoint>().Set("checkpointId", "checkpoint_1").Set("flagRenderer", Sprite("Flag", checkpoint.transform));

        var zone = Obj("WaveZone", null, ZoneX);
        // At most three enemies are alive at once. Wave 1 has three enemies (two default, one
        // cat), and wave 2 has four: one bird, one octopus, one roboDog and one default.
        var spawner = Obj("Spawner", zone.transform).AddComponent<EnemySpawner>().Set("maxEnemiesAlive", 3);
        // SaveSystem lists completed zones by WaveControllerId and marks matching zones complete
        // on load, so each zone needs its own id.
        zone.AddComponent<EnemyWaveController>()
            .Set("waveConfig", new WaveConfig
            {
                waves = new[]
                {
                    Wave(1, (assets.Default, 2), (assets.Cat, 1)),
                    Wave(2, (assets.Bird, 1), (assets.Octopus, 1), (assets.RoboDog, 1), (assets.Default, 1))
                }
            })
            .Set("spawner", spawner)
            .Set("triggerPoint", Obj("TriggerPoint", zone.transform).transform)
            .Set("player", player.transform)
            .Set("waveControllerId", "zone_1")
            .Set("leftBorderPoint", Obj("LeftBorder", zone.transform, -6f, -3f).transform)
            .Set("rightBorderPoint", Obj("RightBorder", zone.transform, 6f, 3f).transform);

        // The level end at x 30 lies on the ground, which reaches x 45.
        Trigger("LevelEnd", EndX).AddComponent<SceneEndTrigger>();
    }

    /// <summary>
    /// Every wave spawns at a 0.5 second interval. The tuples are copied in order, so Wave(1,
    /// (Default, 2), (Cat, 1)) gives two entries.
    /// </summary>
    static Wave Wave(int number, params (EnemyData data, int count)[] enemies)
    {
        var wave = new Wave { waveNumber = number, spawnInterval = 0.5f, enemies = new WaveEnemy[enemies.Length] };
        for (int i = 0; i < enemies.Length; i++)
            wave.enemies[i] = new WaveEnemy { data = enemies[i].data, count = enemies[i].count };
        return wave;
    }

    // The player's root: tag and layer Player, a box and a body.
    static GameObject PlayerRoot()
    {
        // Both game scenes share this root, so the end scene's player has the same collider, tag
        // and layer, but no health or combat.
        var player = Obj("Player");
        player.tag = "Player";
        player.layer = GameAssets.PlayerLayer;
        Box(player, new Vector3(0.8f, 2f, 0.8f));
        player.AddComponent<Rigidbody>();
        return player;
    }

    static GameObject Player(GameAssets assets)
    {
        var player = PlayerRoot();
        // Health is added with its defaults, because no maximum is set here.
        player.AddComponent<Health>();

        var visual = Obj("Visual", player.transform);
        var animator = visual.AddComponent<Animator>();
        animator.runtimeAnimatorController = assets.PlayerAnimator;
        // PlayerVisual gets the animator, a body renderer, two body sprites, two slot transforms,
        // and the default limb sprites at the same offsets as the slots.
        visual.AddComponent<PlayerVisual>()
            .Set("bodyAnimator", animator)
            .Set("bodyRenderer", Obj("Body", visual.transform).AddComponent<SpriteRenderer>())
            .Set("mannequinBodySprite", new Sprite { name = "mannequin body" })
            .Set("catBodySprite", new Sprite { name = "cat body" })
            .Set("armSlot", Obj("ArmSlot", visual.transform, 0.3f).transform)
            .Set("legSlot", Obj("LegSlot", visual.transform, 0.1f).transform)
            .Set("defaultArm", Sprite("DefaultArm", visual.transform, 0.3f).gameObject)
            .Set("defaultLeg", Sprite("DefaultLeg", visual.transform, 0.1f).gameObject);

        player.AddComponent<HitFlash>();
        var body = player.AddComponent<PlayerBody>();
        // The mannequin parts are only starting values: PlayerBody.Start equips the run's
        // inherited modules instead when the game state holds them.
        body.equippedArm = assets.MannequinArm;
        body.equippedLeg = assets.MannequinLeg;
        player.AddComponent<PlayerController>();
        // The attack point sits 0.8 ahead in x and 0.5 on the third axis; the enemy mask is 1 <<
        // 7, which is 128.
        player.AddComponent<PlayerCombat>()
            .Set("attackPoint", Obj("AttackPoint", player.transform, 0.8f, 0f, 0.5f).transform)
            .Set("enemyLayer", 1 << GameAssets.EnemyLayer);
        player.AddComponent<PlayerLives>();
        // The inventory starts with the four modules that are not mannequin parts.
        player.AddComponent<ModuleInventory>().Set("modules", new List<ModuleData>
        {
            assets.CatClaw, assets.OctopusTentacle, assets.RoboDogLeg, assets.BirdLeg
        });
        // ModuleRejection requires PlayerBody, and ModuleAmputation requires both, so each is
        // added after what it requires.
        player.AddComponent<ModuleRejection>();
        player.AddComponent<ModuleAmputation>();
        return player;
    }

    static void EndScene(GameAssets assets)
    {
        Obj("GameLogger").AddComponent<GameLogger>();
        Ground(40f);

        var player = PlayerRoot();
        // The end scene's player can only move: it has no Health, PlayerBody or combat.
        player.AddComponent<PlayerController>();

        var panel = Obj("RunEndPanel").transform;
        var confirm = Button("Confirm", panel);
        panel.gameObject.AddComponent<RunEndMenu>()
            .Set("familiarityContainer", Obj("Familiarity", panel).transform)
            .Set("familiarityRowPrefab", assets.FamiliarityRow)
            .Set("armContainer", Obj("Arms", panel).transform)
            .Set("legContainer", Obj("Legs", panel).transform)
            .Set("moduleButtonPrefab", assets.ModuleButton)
            .Set("confirmButton", confirm)
            .Set("statusText", Label("Status", panel));

        // The run-end panel starts hidden; a child of each species stands 5 units from the next.
        panel.gameObject.SetActive(false);
        for (int i = 0; i < FamiliarityData.AllSpecies.Length; i++)
        {
            string species = FamiliarityData.AllSpecies[i];
            // Children stand at x = 3 + 5i, so the first is at 3 and the third at 13.
            var child = Obj("Child_" + species, null, 3f + 5f * i);
            Sprite("Sprite", child.transform);
            // Each child gets its species and the shared panel object.
            child.AddComponent<ChildNPC>()
                .Set("npcSpecies", species)
                .Set("runEndMenuPanel", panel.gameObject)
                .Set("armSlot", Obj("ArmSlot", child.transform).transform)
                .Set("legSlot", Obj("LegSlot", child.transform).transform);
        }
    }
}
