using System.Linq;
using UnityEngine;
using Xunit;

public class EnemyTests : GameTest
{
    EnemyData Kind(string name) => Game.Assets.GetType().GetField(name).GetValue(Game.Assets) as EnemyData;

    static EnemyAI[] Enemies => Object.FindObjectsByType<EnemyAI>(FindObjectsSortMode.None);
    static EnemyAI[] Alive => Enemies.Where(e => e.GetComponent<Health>().IsAlive).ToArray();

    void KillAll()
    {
        foreach (var enemy in Enemies)
            enemy.GetComponent<Health>().TakeDamage(999f, Vector3.zero, DamageType.ARM);
    }

    [Fact]
    public void AnEnemyChasesAttacksIsKnockedDownGetsUpAndDies()
    {
        Play();
        var enemy = Spawn(Game.Assets.Default, 7f);
        int died = 0;
        enemy.OnDied += _ => died++;
        Run("wait 150");
        Assert.True(Of<Health>().CurrentHealth < 100f);
        Assert.Contains("→ Attack", Log.ToString());

        enemy.GetComponent<Health>().TakeDamage(1f, Vector3.zero, DamageType.LEG);
        Assert.False(enemy.GetComponent<Collider>().enabled);
        Run("wait 110");
        Assert.True(enemy.GetComponent<Collider>().enabled);

        enemy.GetComponent<Health>().TakeDamage(999f, Vector3.zero, DamageType.ARM);
        Assert.Equal(1, died);
        Run("wait 340");
        Assert.False(enemy == null);
        Run("wait 20");
        Assert.True(enemy == null);
    }

    [Theory]
    [InlineData("Default", "hits Player")]
    [InlineData("Cat", "[Cat] комбо")]
    [InlineData("Bird", "[Bird] ударила")]
    [InlineData("Octopus", "[Octopus] хватает")]
    [InlineData("RoboDog", "[RoboDog] приземлился")]
    public void EachKindAttacksThePlayerItsOwnWay(string kind, string move)
    {
        Play();
        Spawn(Kind(kind), 5f, 1f);
        Run("wait 300");
        Assert.Contains(move, Log.ToString());
        Assert.Contains("Player: -", Log.ToString());
    }

    [Fact]
    public void AZoneSpawnsItsWavesInOrderAtTheBordersAndTheCameraHoldsMeanwhile()
    {
        Play();
        var camera = Named("Main Camera").transform;
        Run("hold d", "wait 125", "release d", "wait 60");
        var zone = Object.FindFirstObjectByType<EnemyWaveController>();
        Assert.Contains("Волна 1/2 началась", Log.ToString());
        float held = camera.position.x;

        Assert.Equal(new[] { "cat", "default", "default" }, Alive.Select(e => e.Data.enemyName).OrderBy(n => n));
        KillAll();
        Run("wait 200");
        var first = Alive;
        Assert.Equal(3, first.Length); // wave 2 brings 4, at most 3 alive
        Assert.False(zone.IsCompleted);
        Run("hold d", "wait 30", "release d");
        Assert.Equal(held, camera.position.x);

        KillAll();
        Run("wait 30");
        Assert.Equal(new[] { "bird", "default", "octopus", "roboDog" },
            first.Concat(Alive).Select(e => e.Data.enemyName).OrderBy(n => n));
        KillAll();
        Run("wait 5");
        Assert.True(zone.IsCompleted);
        Run("hold a", "wait 30", "release a");
        Assert.True(camera.position.x < held - 0.5f);
    }

    [Fact]
    public void TheSpawnerKeepsToItsAliveLimitAndACompletedZoneDoesNotStart()
    {
        Play();
        Object.FindFirstObjectByType<EnemySpawner>().Set("maxEnemiesAlive", 1);
        Run("hold d", "wait 125", "release d");
        for (int i = 0; i < 3; i++)
        {
            Run("wait 40");
            Assert.Single(Alive);
            KillAll();
        }

        Restart();
        Play();
        int entered = Count("Игрок вошёл в зону");
        Object.FindFirstObjectByType<EnemyWaveController>().MarkAsCompleted();
        Run("hold d", "wait 125", "release d", "wait 50");
        Assert.Empty(Enemies);
        Assert.Equal(entered, Count("Игрок вошёл в зону"));
    }

    [Fact]
    public void TheCoordinatorQueuesAttackersSharesSlotsSpacesAttacksAndPauses()
    {
        Play();
        var coordinator = EnemyCoordinator.Instance;
        var a = Spawn(Game.Assets.Default, 20f);
        var b = Spawn(Game.Assets.Default, 22f);

        coordinator.RegisterAttacker(a);
        coordinator.RegisterAttacker(b);
        coordinator.RegisterAttacker(a);
        Assert.True(coordinator.TryBecomeAttacker(a));
        Assert.False(coordinator.TryBecomeAttacker(b));
        coordinator.ReleaseAttack(a);
        Assert.True(coordinator.TryBecomeAttacker(b));

        float slotA = coordinator.GetVerticalOffsetFor(a);
        Assert.Equal(slotA, coordinator.GetVerticalOffsetFor(a));
        Assert.NotEqual(slotA, coordinator.GetVerticalOffsetFor(b));
        coordinator.ReleaseSlot(a);
        Assert.Equal(slotA, coordinator.GetVerticalOffsetFor(Spawn(Game.Assets.Default, 24f)));

        coordinator.NotifyAttackStarted();
        Assert.False(coordinator.CanStartAttack());
        Run("wait 21");
        Assert.True(coordinator.CanStartAttack());

        coordinator.PauseAll();
        Spawn(Game.Assets.Default, 2f);
        Run("wait 150");
        Assert.Equal(100f, Of<Health>().CurrentHealth);
    }

    [Fact]
    public void TheCameraFollowsThePlayerWithLookAhead()
    {
        Play();
        var camera = Named("Main Camera").transform;
        Run("hold d", "wait 60");
        Assert.True(camera.position.x > 3f);
        Assert.True(camera.position.x > Player.transform.position.x - 1f);
        Run("release d", "wait 150");
        Assert.Equal(Player.transform.position.x, camera.position.x, 1);
    }
}
