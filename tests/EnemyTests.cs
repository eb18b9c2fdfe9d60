/*
 * Exercises enemies in a hosted match: wave progression to victory and reset, zombie chasing and
 * melee, crawler leaps, devil projectiles, death payouts with ragdoll and despawn, and the local
 * player's death and respawn. Most tests first clear the starting wave with KillAll and wait 2.1
 * seconds, longer than the roughly two seconds a dead enemy takes to despawn. They then spawn a
 * single enemy by prefab index, so no other enemy interferes.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class EnemyTests : Play
{
    /// <summary>
    /// Deals 1000 damage to every enemy found, far more than the 45 that kills a zombie, with the
    /// same 0 argument the tests use for the local player's hits.
    /// </summary>
    static void KillAll()
    {
        foreach (EnemyController enemy in All<EnemyController>())
        {
            enemy.TakeDamage(1000, 0, false);
        }
    }

    [Fact]
    public void WavesFollowTheTemplateUntilVictoryThenTheMatchResets()
    {
        Host();
        Assert.Equal(1, Gm.currentWave.Value);
        // Wave 1 starts with two zombies.
        Assert.Equal(new[] { "Zombie", "Zombie" }, All<EnemyController>().Select(e => e.name));
        KillAll();
        // Five seconds after the wave is cleared, wave 2 is up with four zombies and two crawlers.
        Run("wait 5");
        Assert.Equal("Wave: 2/5", Gm.waveCounterUI.text);
        Assert.Equal(4, All<EnemyController>().Count(e => e.name == "Zombie"));
        Assert.Equal(2, All<EnemyController>().Count(e => e.name == "Crawler"));
        // Lowering victoryWave to 3 makes clearing wave 2 end the match with a win.
        Gm.victoryWave = 3;
        KillAll();
        Run("wait 2.5");
        Assert.Equal("You Win!", Gm.winText.GetComponent<TextMeshProUGUI>().text);
        Assert.True(Gm.winText.activeSelf && Gm.matchOver.Value);
        Assert.Empty(All<EnemyController>());
        // The 90 gold is what all the kills in both waves paid to player 0.
        Assert.Equal(90, Gold);
        // Four seconds later the match resets: the win text is hidden, the wave is back to 1 and
        // gold is 0.
        Run("wait 4");
        Assert.False(Gm.winText.activeSelf);
        Assert.Equal(1, Gm.currentWave.Value);
        Assert.Equal(0, Gold);
    }

    [Fact]
    public void ZombieChasesThePlayerAndStrikesInReach()
    {
        Host();
        KillAll();
        Run("wait 2.1");
        EnemyController zombie = SpawnEnemy(0, new Vector3(0, 0, 12));
        Run("wait 1");
        // In one second the zombie covers about 2.5 to 4.5 units toward the player.
        Assert.InRange(zombie.transform.position.z, 7.5f, 9.5f);
        Assert.Equal(20, Player.health.Value);
        Run("wait 3");
        // It stops 1.5 units out, within striking reach, and the player's health drops below 20.
        Assert.Equal(1.5f, zombie.transform.position.z, 1);
        Assert.True(Player.health.Value < 20);
        Assert.Contains("[sound] footstep", Printed);
        // Killing the player while the zombie attacks must not produce a NullReferenceException on
        // the following frames.
        Player.TakeDamage(Player.health.Value, 0, false);
        Run("wait 1");
        Assert.DoesNotContain("NullReferenceException", Printed);
    }

    [Fact]
    public void CrawlerLeapsAndLands()
    {
        Host();
        KillAll();
        Run("wait 2.1");
        EnemyController crawler = SpawnEnemy(1, new Vector3(0, 0, 6));
        Animator anim = crawler.GetComponent<Animator>();
        float top = 0;
        // Steps single frames, up to 300, until the animator enters an InAir state, recording the
        // highest y reached along the way.
        for (int i = 0; i < 300 && !anim.GetCurrentAnimatorStateInfo(0).IsTag("InAir"); i++)
        {
            Run("wait 0");
            top = Mathf.Max(top, crawler.transform.position.y);
        }
        Assert.True(top > 0.5f);
        // The NavMeshAgent is off while the crawler is airborne and is turned back on once it
        // lands at y 0.
        Assert.False(crawler.GetComponent<NavMeshAgent>().enabled);
        // Up to 60 more frames for the InAir state to end.
        for (int i = 0; i < 60 && anim.GetCurrentAnimatorStateInfo(0).IsTag("InAir"); i++)
        {
            Run("wait 0");
        }
        Assert.Equal(0, crawler.transform.position.y, 2);
        Assert.True(crawler.GetComponent<NavMeshAgent>().enabled);
        Assert.True(Player.health.Value < 20);
    }

    [Fact]
    public void DevilThrowsAProjectileThatExplodesOnThePlayer()
    {
        Host();
        KillAll();
        Run("wait 2.1");
        EnemyController devil = SpawnEnemy(2, new Vector3(0, 0, 16));
        // The devil, 16 units away, has thrown by 2.5 seconds; its projectile homes at first and
        // stops tracking a second later.
        Run("wait 2.5");
        Projectile projectile = Object.FindObjectOfType<Projectile>();
        Assert.True(projectile.isTracking);
        Run("wait 1");
        Assert.False(projectile.isTracking);
        Run("wait 0.5");
        // Unity's overloaded == reports a destroyed object as null, so this checks that the
        // projectile was removed; 20 minus 10 health is what it cost the player.
        Assert.True(projectile == null);
        Assert.Equal(10, Player.health.Value);
        Assert.Equal(10, devil.transform.position.z, 0);
    }

    [Fact]
    public void DeadEnemyPaysItsKillerRagdollsAndDespawns()
    {
        Host();
        EnemyController zombie = All<EnemyController>()[0];
        // A zombie survives two 15-point hits and dies on the third, and only that killing hit
        // pays 10 gold.
        zombie.TakeDamage(15, 0, false);
        Assert.Equal(0, Gold);
        zombie.TakeDamage(15, 0, false);
        zombie.TakeDamage(15, 0, false);
        Assert.Equal(10, Gold);
        Assert.Contains("[sound] gold", Printed);
        Run("wait 0.1");
        Assert.False(zombie.GetComponent<Animator>().enabled);
        // Death turns off the animator, makes the head rigidbody non-kinematic and moves every
        // collider to layer 2.
        Assert.False(zombie.rc.head.GetComponent<Rigidbody>().isKinematic);
        Assert.All(zombie.GetComponentsInChildren<Collider>(), c => Assert.Equal(2, c.gameObject.layer));
        Run("wait 2");
        // About two seconds after death the object is destroyed, which Unity's == shows as null.
        Assert.True(zombie == null);
    }

    [Fact]
    public void PlayerIsHurtDiesAndRespawnsWithStarterKit()
    {
        Host();
        KillAll();
        Run("wait 2.1");
        Gm.AddGold(0, 200);
        Run("key B", "wait 0.1", "buy Rifle");
        // 5 damage from 20 health tints the overlay red at alpha 0.1 and shrinks the health bar to
        // a width of 75.
        Player.TakeDamage(5, 0, false);
        Run("wait 0");
        Assert.Equal(new Color(1, 0, 0, 0.1f), Gm.deathOverlayUI.color);
        Assert.Equal(75, Gm.playerHealthbar.sizeDelta.x);
        Player.TakeDamage(15, 0, false);
        Run("wait 0");
        // The zombie is spawned after the player has died; its staying at z 12 below shows it does
        // not chase a dead player.
        EnemyController zombie = SpawnEnemy(0, new Vector3(0, 0, 12));
        Assert.True(Player.isDead);
        Assert.Equal(0, Gm.playerMatchInfos[0].score);
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 0.8f), Gm.deathOverlayUI.color);
        // Movement input is ignored while dead.
        Run("input Move 0 1", "wait 1");
        Assert.Equal(0, Player.transform.position.z, 2);
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 0.8f), Gm.deathOverlayUI.color);
        Assert.Equal(12, zombie.transform.position.z, 1);
        // Two seconds later the player respawns at full health, 2 units from the origin on x. Gold
        // is reset from 100 to 0, and the bought rifle is gone, back to the starter weapons.
        Run("input Move 0 0", "wait 2");
        Assert.False(Player.isDead);
        Assert.Equal(20, Player.health.Value);
        Assert.Equal(0, Gold);
        Assert.Equal(2, Mathf.Abs(Player.transform.position.x), 2);
        Assert.Equal(Gm.starterWeapons, Gm.weapons);
        Assert.Equal(new Color(0, 0, 0, 0), Gm.deathOverlayUI.color);
    }
}
