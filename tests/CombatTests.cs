/*
 * Drives the local player through scripted input after hosting a match, and checks movement,
 * shooting, scoping, medkit healing, tower deployment and door use. Results are read from
 * positions, health, HUD text and printed sound lines. Moving forward raises z, so the player
 * starts facing +z, and any enemy in these tests is spawned by the test itself.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class CombatTests : Play
{
    [Fact]
    public void PlayerMovesLooksJumpsAndDashes()
    {
        Host();
        Run("input Move 0 1", "wait 1", "input Move 0 0");
        Assert.InRange(Player.transform.position.z, 5.5f, 6.5f);
        // Look -18 turns the yaw to 270, that is -90 degrees, so one look unit is 5 degrees at the
        // default sensitivity.
        Run("input Look -18 0", "wait 0.1");
        Assert.Equal(270, Player.transform.eulerAngles.y, 1);
        Run("input Jump", "wait 0.2");
        float top = Player.transform.position.y;
        Assert.True(top > 0.5f);
        // A second Jump while airborne must not carry the player above 2.
        Run("input Jump", "wait 0.3");
        Assert.True(Player.transform.position.y < 2);
        Run("wait 1.5");
        Assert.Equal(0, Player.transform.position.y, 2);
        float x = Player.transform.position.x;
        // Facing 270 degrees, forward is -x, so the dash is measured as a drop in x of about 10.
        Run("input Dash", "wait 0.5");
        Assert.InRange(x - Player.transform.position.x, 9, 11);
    }

    [Fact]
    public void ShotsHitHeadsAndBodiesAndTheMagazineReloads()
    {
        Host();
        EnemyController zombie = SpawnEnemy(0, new Vector3(0, 0, 8));
        // One pistol shot at the zombie 8 units straight ahead is expected to be a headshot that
        // kills it and leaves 14 of 15 rounds.
        Run("wait 0.1", "input Fire 1", "input Fire 0");
        Assert.Contains("[sound] headshot", Printed);
        Assert.Equal(0, zombie.health.Value);
        Assert.Equal("14/15", Gm.magCounter.text);
        zombie = SpawnEnemy(0, new Vector3(0, 0, 2));
        // Look 0 -6 tilts the aim down onto the closer zombie's body, which leaves it at 10 health
        // instead of dead.
        Run("wait 0.5", "input Look 0 -6", "input Fire 1", "input Fire 0");
        Assert.Contains("[sound] hit", Printed);
        Assert.Equal(10, zombie.health.Value);
        Run("input Reload", "wait 0.2");
        Assert.Equal("15/15", Gm.magCounter.text);
        Assert.True(Player.anim.GetCurrentAnimatorStateInfo(0).IsTag("Reloading"));
        // Firing while the Reloading animation state is active does no damage.
        Run("input Fire 1", "input Fire 0");
        Assert.Equal(10, zombie.health.Value);
    }

    [Fact]
    public void ScopeNarrowsTheRiflesView()
    {
        Host();
        Camera cam = Player.cameraHolder.GetComponent<Camera>();
        Run("input Scope 1", "wait 1");
        Assert.Equal(110, cam.fieldOfView);
        // The pistol in the first slot ignores Scope, while the rifle in slot 2 narrows the field
        // of view from 110 to 60.
        Run("input WeaponSwap2", "input Scope 1", "wait 1");
        Assert.Equal(60, cam.fieldOfView);
        // Scoped, one second of walking covers about 3 units instead of the roughly 6 seen in the
        // movement test.
        Run("input Move 0 1", "wait 1", "input Move 0 0");
        Assert.InRange(Player.transform.position.z, 2.5f, 3.5f);
        Run("input Scope 0", "wait 1");
        Assert.Equal(110, cam.fieldOfView);
    }

    [Fact]
    public void MedkitHealsOnceUntilItsCooldownEnds()
    {
        Host();
        Gm.AddGold(0, 100);
        // With 100 gold, buy Medkit is issued twice, yet Assert.Single below expects one utility
        // item after that and one use.
        Run("key B", "wait 0.1", "buy Medkit", "key B", "buy Medkit");
        // 20 health minus 15 leaves 5, and the medkit brings it to 15.
        Player.TakeDamage(15, 0, false);
        Run("input WeaponSwap4");
        Assert.Equal(15, Player.health.Value);
        Assert.Contains("[sound] heal", Printed);
        // Used again within its cooldown, the medkit heals nothing.
        Run("input WeaponSwap4");
        Assert.Equal(15, Player.health.Value);
        Assert.Single(Gm.utilityItems);
        // After 15 seconds the cooldown is over; 15 plus 10 would be 25, but health stops at 20.
        Run("wait 15", "input WeaponSwap4");
        Assert.Equal(20, Player.health.Value);
    }

    [Fact]
    public void DeployedTowerShootsEnemiesInRange()
    {
        Host();
        Gm.AddGold(0, 100);
        Player.transform.position = new Vector3(60, 0, 60);
        EnemyController zombie = SpawnEnemy(0, new Vector3(60, 0, 85));
        // Speed 0 keeps the zombie where it was spawned, 25 units ahead of the player.
        zombie.GetComponent<NavMeshAgent>().speed = 0;
        Run("key B", "wait 0.1", "buy Tower", "input Deploy", "wait 0.1");
        Tower tower = Object.FindObjectOfType<Tower>();
        // Deploy places the tower one unit ahead of the player, at z 61, and takes it out of the
        // player's deployables.
        Assert.Equal(61, tower.transform.position.z, 2);
        Assert.Empty(Player.deployables);
        Run("wait 3");
        Assert.Equal(0, zombie.health.Value);
        // 100 gold minus 100 for the tower plus 10 for the kill leaves 10.
        Assert.Equal(10, Gold);
    }

    [Fact]
    public void InteractOpensAndClosesTheDoor()
    {
        Host();
        Door door = Object.FindObjectOfType<Door>();
        Run("input Look -18 0", "input Interact", "wait 1");
        Assert.True(door.isOpen.Value);
        Assert.Equal(250, door.doorHinge.localRotation.eulerAngles.y, 1);
        Run("input Interact", "wait 1");
        Assert.False(door.isOpen.Value);
        // Turning back to yaw 0 faces away from the door, so Interact leaves it closed.
        Run("input Look 18 0", "input Interact");
        Assert.False(door.isOpen.Value);
    }

}
