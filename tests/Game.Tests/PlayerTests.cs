/*
 * Checks player behaviour frame by frame: movement, the leg dodge, the arm combo, damage,
 * knockback, death with revive or Game Over, module rejection and the sprite visuals. Tests place
 * kinematic training dummies next to the player, act through key presses and waits, and read
 * results from components, the log and, where no public member exists, private fields by
 * reflection. Damage numbers all start from a dummy's 30 health.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerTests : GameTest
{
    /// <summary>
    /// Holds the key for the given frames, lets two frames pass after release so movement settles,
    /// and returns the straight-line distance covered.
    /// </summary>
    float Walk(string key, int frames)
    {
        var start = Player.transform.position;
        Run("hold " + key, "wait " + frames, "release " + key, "wait 2");
        return Vector3.Distance(start, Player.transform.position);
    }

    // A training dummy: an enemy of the given kind that physics does not move.
    EnemyAI Dummy(float x, float z = 0f)
    {
        var enemy = Spawn(Game.Assets.Default, x, z);
        // Kinematic so knockback cannot push the dummy out of the player's reach; the frame of
        // waiting lets it start up.
        enemy.GetComponent<Rigidbody>().isKinematic = true;
        Run("wait 1");
        return enemy;
    }

    [Fact]
    public void WasdMovesThePlayerAndALegSpeedBonusCoversMoreGround()
    {
        Play();
        float z = Player.transform.position.z;
        Walk("w", 10);
        Assert.True(Player.transform.position.z > z + 0.5f);

        float plain = Walk("d", 25);
        Of<ModuleInventory>().EquipFromInventory(Game.Assets.RoboDogLeg, Of<PlayerBody>(), Of<ModuleRejection>());
        float fast = Walk("d", 25);
        // Both walks last 25 frames, so the distance ratio is the speed ratio: the RoboDog leg
        // walks 1.5 times as fast.
        Assert.Equal(1.5f, fast / plain, 2);
    }

    [Fact]
    public void DodgeHurtsAndKnocksDownEnemiesAroundWithCooldownAndImpulse()
    {
        Play();
        var near = Dummy(1f);
        var far = Dummy(6f);
        // The second q comes 2 frames later, inside the dodge cooldown, so only one dodge is
        // logged.
        Run("press q", "wait 2", "press q");

        // The dummy 1 unit away loses 8 of its 30 health and has its collider off while knocked
        // down; the one 6 units away is out of range.
        Assert.Equal(22f, near.GetComponent<Health>().CurrentHealth);
        Assert.False(near.GetComponent<Collider>().enabled);
        Assert.Equal(30f, far.GetComponent<Health>().CurrentHealth);
        Assert.Equal(1, Count("Leg dodge"));

        Run("wait 12");
        Assert.True(Player.transform.position.z > 3f); // impulse along the player's forward
        Run("wait 100");
        Assert.True(near.GetComponent<Collider>().enabled); // got up

        Of<ModuleAmputation>().Amputate(ModuleSlot.Leg);
        // After the leg is gone, q writes no new dodge line even with the cooldown long over.
        Run("wait 60", "press q");
        Assert.Equal(1, Count("Leg dodge"));
    }

    [Fact]
    public void ArmComboGrowsByAQuarterAStepAndResetsAfterTheWindow()
    {
        Play();
        var dummy = Dummy(1.2f).GetComponent<Health>();
        var combat = Of<PlayerCombat>();
        Run("press leftButton", "wait 16", "press leftButton");
        // First hit 10, second 12.5, a quarter more than the first step.
        Assert.Equal(30f - 10f - 12.5f, dummy.CurrentHealth);
        Assert.Equal(2, combat.ComboStep);
        Assert.Contains("source: ARM", Log.ToString());

        Run("wait 10", "press leftButton");
        Assert.Equal(2, combat.ComboStep); // within the cooldown: no attack
        // The 60-frame pause passes the combo window, so this press starts again at step 1.
        Run("wait 60", "press leftButton");
        Assert.Equal(1, combat.ComboStep);

        // Three more presses 16 frames apart take the combo through steps 2 and 3 and back round
        // to 1.
        Run("wait 16", "press leftButton", "wait 16", "press leftButton", "wait 16", "press leftButton");
        Assert.Equal(1, combat.ComboStep); // after 3 it starts again
    }

    [Fact]
    public void ARejectedArmHitsForATenthAndTheOctopusArmStunsLonger()
    {
        Play();
        var dummy = Dummy(1.2f);
        Of<ModuleRejection>().SetRejection(ModuleSlot.Arm, 100f);
        Run("press leftButton");
        // At 100 rejection the 10-point hit deals a tenth: 30 − 1 = 29.
        Assert.Equal(29f, dummy.GetComponent<Health>().CurrentHealth);

        Of<ModuleInventory>().EquipFromInventory(Game.Assets.OctopusTentacle, Of<PlayerBody>(), Of<ModuleRejection>());
        // The 50-frame wait clears the attack cooldown before the octopus hit of 12.
        Run("wait 50", "press leftButton");
        Assert.Equal(29f - 12f, dummy.GetComponent<Health>().CurrentHealth);
        Assert.Contains("source: OCTOPUS", Log.ToString());
        float octopusStun = Field<float>(dummy, "stunTimer");

        var other = Dummy(-3f);
        other.GetComponent<Health>().TakeDamage(1f, Vector3.zero, DamageType.SWORD);
        // A plain SWORD hit on a second dummy gives the base stun; the octopus stun is twice it,
        // compared to one decimal.
        Assert.Equal(2f * Field<float>(other, "stunTimer"), octopusStun, 1);
    }

    [Fact]
    public void HealthKnocksBackByTypeDiesOnceAndStaysInBounds()
    {
        Play();
        var health = Of<Health>();
        var rb = Of<Rigidbody>();
        health.TakeDamage(1f, Vector3.right, DamageType.ENEMY);
        // Each check expects the x velocity to be a type multiple of the unit direction, 1 for
        // ENEMY, 2 for LEG and 1.5 for OCTOPUS, not the sum of earlier hits.
        Assert.Equal(1f, rb.linearVelocity.x, 3);
        health.TakeDamage(1f, Vector3.right, DamageType.LEG);
        Assert.Equal(2f, rb.linearVelocity.x, 3);
        health.TakeDamage(1f, Vector3.right, DamageType.OCTOPUS);
        Assert.Equal(1.5f, rb.linearVelocity.x, 3);

        health.Heal(50f);
        // After 3 points of damage, healing 50 stops at the 100 maximum; SetHealth is clamped to
        // 0..100 both ways.
        Assert.Equal(100f, health.CurrentHealth);
        health.SetHealth(-5f);
        Assert.Equal(0f, health.CurrentHealth);
        health.SetHealth(500f);
        Assert.Equal(100f, health.CurrentHealth);

        int deaths = 0;
        health.OnDeath += () => deaths++;
        // Overkill clamps at 0, a hit on the already dead does not raise OnDeath again, and
        // healing does not bring the player back.
        health.TakeDamage(150f, Vector3.zero, DamageType.ENEMY);
        health.TakeDamage(150f, Vector3.zero, DamageType.ENEMY);
        health.Heal(10f);
        Assert.Equal(1, deaths);
        Assert.Equal(0f, health.CurrentHealth);
    }

    static Color Tint(string name)
    {
        // Reads the per-renderer colour override, not the shared material's colour.
        var block = new MaterialPropertyBlock();
        Named(name).GetComponent<Renderer>().GetPropertyBlock(block);
        return block.GetColor("_Color");
    }

    [Fact]
    public void HitFlashesRedThenClearsAndTurnsGreyOnDeath()
    {
        Play();
        Of<Health>().TakeDamage(10f, Vector3.zero, DamageType.ENEMY);
        // A green of 0.15 marks the red hit flash; alpha 0 ten frames later shows the override
        // cleared; red of 0.25 after the fatal hit is the grey tint.
        Assert.Equal(0.15f, Tint("Body").g, 2);
        Run("wait 10");
        Assert.Equal(0f, Tint("Body").a);
        Of<Health>().TakeDamage(100f, Vector3.zero, DamageType.ENEMY);
        Run("wait 10");
        Assert.Equal(0.25f, Tint("Body").r, 2);
    }

    [Fact]
    public void DeathCostsALifePausesEnemiesAndRevivesThenTheLastLifeShowsGameOver()
    {
        Play();
        // The first death costs one of 2 lives, pauses the enemies and hides the arm while the
        // player is down.
        Of<Health>().TakeDamage(100f, Vector3.zero, DamageType.ENEMY);
        Run("wait 2");
        Assert.Equal(1, G.gameState.Lives);
        Assert.True(EnemyCoordinator.Instance.IsPaused);
        Assert.False(Of<PlayerController>().enabled);
        Assert.False(Named("ArmVisual").activeSelf);

        // Within about 170 frames the player is back at full health with control and enemies
        // restored.
        Run("wait 170");
        Assert.Equal(100f, Of<Health>().CurrentHealth);
        Assert.False(EnemyCoordinator.Instance.IsPaused);
        Assert.True(Of<PlayerController>().enabled);
        Assert.True(Named("ArmVisual").activeSelf);
        Assert.False(GameOverMenu.IsActive);

        Of<Health>().TakeDamage(100f, Vector3.zero, DamageType.ENEMY);
        Run("wait 2");
        Assert.True(GameOverMenu.IsActive);
        Assert.Equal(0f, Time.timeScale);
        Assert.NotNull(Named("Restart"));
    }

    [Fact]
    public void APlayerWithoutVisualsRevivesToo()
    {
        Play();
        // A bare object with only these four components, no sprites or arm slot, must still die
        // and revive; one frame lets them start up.
        var bare = new GameObject("Bare");
        bare.AddComponent<Rigidbody>();
        bare.AddComponent<Health>();
        bare.AddComponent<PlayerController>();
        bare.AddComponent<PlayerLives>();
        Run("wait 1");
        bare.GetComponent<Health>().TakeDamage(100f, Vector3.zero, DamageType.ENEMY);
        Run("wait 170");
        Assert.True(bare.GetComponent<PlayerController>().enabled);
        Assert.False(EnemyCoordinator.Instance.IsPaused);
    }

    [Fact]
    public void ModulesSwapRejectionGrowsWhileWornAndAmputationRemovesForGood()
    {
        Play();
        var body = Of<PlayerBody>();
        var inventory = Of<ModuleInventory>();
        var rejection = Of<ModuleRejection>();
        float before = rejection.ArmRejection;
        Run("wait 50");
        Assert.Equal(2f, rejection.ArmRejection - before, 1); // 2% a second

        // The swap returns the old arm to the inventory, resets arm rejection to 0 and leaves leg
        // rejection from the worn leg untouched.
        inventory.EquipFromInventory(Game.Assets.CatClaw, body, rejection);
        Assert.Equal(Game.Assets.CatClaw, body.equippedArm);
        Assert.Contains(Game.Assets.MannequinArm, inventory.Modules);
        Assert.DoesNotContain(Game.Assets.CatClaw, inventory.Modules);
        Assert.Equal(0f, rejection.ArmRejection);
        Assert.True(rejection.LegRejection > 1f);

        // The amputated arm is gone for good: it is not put back into the inventory, and arm
        // rejection stays 0 with nothing worn.
        Of<ModuleAmputation>().Amputate(ModuleSlot.Arm);
        Assert.Null(body.equippedArm);
        Assert.DoesNotContain(Game.Assets.CatClaw, inventory.Modules);
        Run("wait 50");
        Assert.Equal(0f, rejection.ArmRejection);
    }

    [Fact]
    public void VisualsFollowWalkingModulesAndTheChosenBody()
    {
        // The species chosen before Play decides the body sprite.
        G.gameState.StartNewRun("cat");
        Play();
        var animator = Named("Visual").GetComponent<Animator>();
        Assert.Equal("cat body", Named("Body").GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal("ArmSlot", Named("ArmVisual").transform.parent.name);
        Assert.False(Named("DefaultArm").activeSelf);

        Run("hold d", "wait 5");
        Assert.True(animator.GetBool("IsWalking"));
        Run("release d", "wait 5");
        Assert.False(animator.GetBool("IsWalking"));

        Run("press leftButton");
        // The attack enters the ArmAttack animator state on the same frame as the press.
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("ArmAttack"));

        Of<ModuleAmputation>().Amputate(ModuleSlot.Arm);
        Run("wait 1");
        // One frame after amputation the arm visual is gone and the default arm shows instead.
        Assert.Null(Named("ArmVisual"));
        Assert.True(Named("DefaultArm").activeSelf);
    }
}
