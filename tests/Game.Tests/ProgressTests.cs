/*
 * Checks what outlasts a run or a restart: the checkpoint save in save.json, Continue from the
 * main menu, familiarity points committed at the level end, and the end scene where the next run's
 * modules and body are chosen. Each test's DataPath is a new temporary folder, so no save exists
 * at the start, while Restart keeps the files and lets a test load what an earlier start wrote.
 * The last two tests check FamiliarityData and GameState directly, with no scene.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ProgressTests : GameTest
{
    string SaveFile => Path.Combine(DataPath, "save.json");

    /// <summary>
    /// Frames are the distance at 0.12 units a frame plus two to spare, e.g. from x 0 to 18 it
    /// holds d for 150 + 2 = 152 frames; it only walks right.
    /// </summary>
    void WalkTo(float x) => Run("hold d", $"wait {(int)((x - Player.transform.position.x) / 0.12f) + 2}", "release d", "wait 2");

    [Fact]
    public void TheCheckpointSavesTheRun()
    {
        Play();
        Assert.False(File.Exists(SaveFile));
        WalkTo(GameScenes.CheckpointX);
        var save = JsonUtility.FromJson<SaveData>(File.ReadAllText(SaveFile));
        Assert.Equal("checkpoint_1", save.checkpointId);
        // The save is written on reaching the checkpoint, so the stored position lies within a
        // unit before it.
        Assert.InRange(save.playerPositionX, GameScenes.CheckpointX - 1f, GameScenes.CheckpointX);
        Assert.Equal("Mannequin Arm", save.equippedArmName);
        Assert.Equal(4, save.inventoryModuleNames.Length);
        Assert.Equal(2, save.lives);
    }

    [Fact]
    public void ContinuePutsThePlayerBackAndAFinishedZoneStaysFinished()
    {
        Play();
        var zone = Object.FindFirstObjectByType<EnemyWaveController>();
        zone.MarkAsCompleted();
        Of<ModuleInventory>().EquipFromInventory(Game.Assets.RoboDogLeg, Of<PlayerBody>(), Of<ModuleRejection>());
        // One death leaves 1 life, the 200 frames let the revive finish, and the 30 damage after
        // it leaves 70 health to be saved.
        Of<Health>().TakeDamage(100f, Vector3.zero, DamageType.ENEMY);
        Run("wait 200");
        Of<Health>().TakeDamage(30f, Vector3.zero, DamageType.ENEMY);
        Run("wait 50");
        WalkTo(GameScenes.CheckpointX);
        // Leg rejection keeps growing in play, so the saved value is read back and compared after
        // loading, to whole points.
        float legRejection = JsonUtility.FromJson<SaveData>(File.ReadAllText(SaveFile)).legRejection;

        Restart();
        Assert.True(Named("Continue").activeSelf);
        Run("click Continue", "wait 3");
        Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
        Assert.InRange(Player.transform.position.x, GameScenes.CheckpointX - 1f, GameScenes.CheckpointX);
        Assert.Equal(70f, Of<Health>().CurrentHealth);
        Assert.Equal(1, G.gameState.Lives);
        Assert.Equal(Game.Assets.RoboDogLeg, Of<PlayerBody>().equippedLeg);
        // The Mannequin Leg swapped out before saving is back in the loaded inventory.
        Assert.Contains(Game.Assets.MannequinLeg, Of<ModuleInventory>().Modules);
        Assert.Equal(legRejection, Of<ModuleRejection>().LegRejection, 0);
        Assert.True(Object.FindFirstObjectByType<EnemyWaveController>().IsCompleted);
    }

    [Fact]
    public void WithoutASaveContinueIsHiddenAndLoadChangesNothing()
    {
        Assert.False(Named("Continue").activeSelf);
        // With no save file Load leaves the state alone, so the life just lost stays lost.
        G.gameState.LoseLife();
        SaveSystem.Instance.Load();
        Assert.Equal(1, G.gameState.Lives);
    }

    void ReachTheEnd(ModuleData arm)
    {
        Play();
        Of<ModuleInventory>().EquipFromInventory(arm, Of<PlayerBody>(), Of<ModuleRejection>());
        // The wave zone is marked done so the walk to EndX meets no wave; the two frames let the
        // end scene load.
        Object.FindFirstObjectByType<EnemyWaveController>().MarkAsCompleted();
        WalkTo(GameScenes.EndX);
        Run("wait 2");
    }

    [Fact]
    public void TheLevelEndCommitsFamiliaritySnapshotsModulesAndLoadsTheEndScene()
    {
        ReachTheEnd(Game.Assets.CatClaw);
        Assert.Equal("EndScene", SceneManager.GetActiveScene().name);
        var gain = MetaProgressionManager.Instance.LastRunGain;
        Assert.Equal(2, gain["cat"]);      // worn, and worn at the finish
        Assert.Equal(3, gain["mannequin"]); // arm and leg worn, the leg at the finish
        // Six modules: the four in the inventory plus the arm and leg worn at the finish.
        Assert.Equal(6, G.gameState.EndRunInventorySnapshot.Count);

        Restart();
        // The committed points outlast a restart of the program.
        Assert.Equal(2, MetaProgressionManager.Instance.Data.Get("cat"));
    }

    Button ModuleButton(string name) =>
        Object.FindObjectsByType<Button>(FindObjectsSortMode.None).First(b => b.GetComponentInChildren<Text>().text == name);

    [Fact]
    public void AChildOpensTheRunEndMenuAndConfirmStartsTheNextRunWithThatBody()
    {
        ReachTheEnd(Game.Assets.OctopusTentacle);
        // Dodge and interact near x 0 must throw nothing and open no panel.
        Run("press q", "wait 30", "press e");
        Assert.DoesNotContain("Exception", Log.ToString()); // the end scene's player dodges without PlayerCombat
        Assert.False(Named("RunEndPanel").activeSelf); // no child within reach at x 0
        WalkTo(18f);
        Run("press e", "wait 1");
        Assert.True(Named("RunEndPanel").activeSelf);
        Assert.Contains(Named("Familiarity").GetComponentsInChildren<Text>(), t => t.text.StartsWith("octopus: +2 → 2"));

        var confirm = Named("Confirm").GetComponent<Button>();
        // The snapshot holds both arms and legs, so Confirm stays off until a leg is chosen as
        // well.
        Run("click Cat Claw");
        Assert.False(confirm.interactable);
        Run("click Bird Leg");
        Assert.True(confirm.interactable);
        Run("click Confirm", "wait 3");

        Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
        Assert.Equal(1, G.gameState.RunCount);
        Assert.Equal("bird", G.gameState.SelectedSpecies);
        Assert.Equal(Game.Assets.CatClaw, Of<PlayerBody>().equippedArm);
        Assert.Equal(Game.Assets.BirdLeg, Of<PlayerBody>().equippedLeg);
    }

    [Fact]
    public void ConfirmNeedsOnlyTheSlotsThatHaveModules()
    {
        // A snapshot with only an arm needs only the arm choice before Confirm turns on.
        G.gameState.SetEndRunSnapshot(new List<ModuleData> { Game.Assets.CatClaw });
        SceneManager.LoadScene("EndScene");
        Run("wait 2");
        WalkTo(2f);
        Run("press e", "wait 1");
        var confirm = Named("Confirm").GetComponent<Button>();
        Assert.False(confirm.interactable);
        Run("click Cat Claw");
        Assert.True(confirm.interactable);
    }

    [Fact]
    public void FamiliarityTiersRunPointsWithTheFinishBonusAndJson()
    {
        var data = new FamiliarityData();
        Assert.Equal(0.10f, data.GetCompatibility("cat"));
        data.MarkArmUsed("cat");
        data.MarkLegUsed("cat");
        data.MarkLegUsed("bird");
        // Cat was worn as arm and leg and is named at the finish: 2 + 1 = 3; bird was only worn:
        // 1.
        var gain = data.CommitRunPoints("cat", "octopus");
        Assert.Equal(3, gain["cat"]);
        Assert.Equal(1, gain["bird"]);
        Assert.False(gain.ContainsKey("octopus")); // a finish module not used in the run earns nothing
        // Tiers by points: 0 gives 0.10, 1 gives 0.30, 3 gives 0.50, then 6, 10 and 15 give 0.70,
        // 0.90 and 1.00.
        Assert.Equal(0.50f, data.GetCompatibility("cat"));
        Assert.Equal(0.30f, data.GetCompatibility("bird"));
        Assert.Empty(data.CommitRunPoints("cat", null)); // the run's marks are spent

        foreach (var (points, tier) in new[] { (6, 0.70f), (10, 0.90f), (15, 1.00f) })
        {
            // Each pass marks one arm use and commits it with no finish bonus, adding a point
            // until the tier's count is reached.
            while (data.Get("cat") < points)
            {
                data.MarkArmUsed("cat");
                data.CommitRunPoints(null, null);
            }
            Assert.Equal(tier, data.GetCompatibility("cat"));
        }

        var copy = FamiliarityData.FromJson(data.ToJson());
        Assert.Equal(15, copy.Get("cat"));
        Assert.Equal(1, copy.Get("bird"));
        // Text that is not JSON gives empty data rather than an exception.
        Assert.Equal(0, FamiliarityData.FromJson("not json").Get("cat"));
    }

    [Fact]
    public void GameStateCountsLivesEndsOnceAndStartsNewRuns()
    {
        var state = new GameState();
        int overs = 0;
        state.OnGameOver += () => overs++;
        state.LoseLife();
        Assert.False(state.IsGameOver);
        state.LoseLife();
        // A third loss keeps Lives at 0 and does not raise OnGameOver again.
        state.LoseLife();
        Assert.Equal(0, state.Lives);
        Assert.Equal(1, overs);

        // A new run restores the 2 lives and counts the run.
        state.StartNewRun("cat");
        Assert.Equal(2, state.Lives);
        Assert.Equal(1, state.RunCount);
        Assert.Equal("cat", state.SelectedSpecies);
    }
}
