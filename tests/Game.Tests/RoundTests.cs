/*
 * Round tests for GameManager: starting a round with spawn spacing and arming, an AI's death, axe
 * return and respawn, and the player's death ending the round with an interstitial. The static
 * OnGameStart and OnGameEnd handlers are attached only around the call under test and removed
 * right after, so later tests find no leftover handlers.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RoundTests : SceneTest
{
    [Fact]
    public void Play_spawns_the_player_apart_and_every_ninja_armed_then_starts_the_round()
    {
        Load();
        // Before Play every ninja object is inactive.
        Assert.All(game.ninjas, n => Assert.False(n.activeSelf));
        int started = 0;
        GameManager.GameAction onStart = () => started++;
        GameManager.OnGameStart += onStart;
        game.Play();
        GameManager.OnGameStart -= onStart;

        Assert.Equal(1, started);
        Assert.Single(player.ownedAxes);
        // Inactive ninjas count here too: all of them stand at least 12 units from the player, and
        // active AIs stand at least 15 units away within ±40.
        Assert.True(game.ninjas.Where(n => n != game.player).Min(n => Vector2.Distance(n.transform.position, player.transform.position)) >= 12);
        foreach (Ninja ai in game.ninjas.Where(n => n != game.player && n.activeSelf).Select(n => n.GetComponent<Ninja>()))
        {
            Assert.True(Vector2.Distance(ai.transform.position, player.transform.position) >= 15);
            Assert.InRange(ai.transform.position.x, -40, 40);
            Assert.InRange(ai.transform.position.y, -40, 40);
            Assert.True(ai.ownedAxes.Count == 1 || ai.ownedAxes.Count == ai.slotCount);
        }
    }

    [Fact]
    public void A_killed_AI_breaks_into_pieces_returns_its_axes_and_comes_back_with_one_axe_away_from_the_player()
    {
        Load(2);
        game.Play();
        player.transform.position = new Vector3(-30, -30);
        Ninja killer = Spawn(0, 20, 20);
        Ninja victim = Spawn(1, 20, 24);
        victim.slotCount = 3;
        victim.fullYourAxeSlots();
        Assert.Equal(4, victim.ownedAxes.Count);

        killer.direction = Vector2.up;
        killer.throwAxe();
        Run(0.3f);
        Assert.True(victim.isDead);
        // A level-1 victim breaks into level + 2 = 3 active pieces.
        Assert.Equal(victim.level + 2, ActivePieces());
        Run(1);
        Assert.False(victim.gameObject.activeSelf);
        Assert.Equal(0, victim.axesParent.childCount);

        // Seeding Random fixes the respawn spot, so the checks below are repeatable.
        UnityEngine.Random.InitState(1);
        Run(3);
        Assert.True(victim.gameObject.activeSelf);
        Assert.Single(victim.ownedAxes);
        Assert.Equal(1, victim.axesParent.childCount);
        Vector3 offset = victim.transform.position - player.transform.position;
        // The distance rule for the respawn is checked per axis: x or y must be at least 15 away.
        Assert.True(Mathf.Abs(offset.x) >= 15 || Mathf.Abs(offset.y) >= 15);
        Assert.InRange(victim.transform.position.x, -40, 40);
    }

    [Fact]
    public void The_players_death_shows_the_killer_ends_the_round_and_shows_an_interstitial()
    {
        Load(1);
        game.Play();
        AI(0).GetComponent<Brain>().enabled = false;
        Run(31);
        int ended = 0;
        GameManager.GameAction onEnd = () => ended++;
        GameManager.OnGameEnd += onEnd;
        player.die("Whirlwind Master");
        Run(2);
        GameManager.OnGameEnd -= onEnd;

        // The killer's name is cut to its first 14 characters and ends with a dot.
        Assert.Equal("Killed by 'Whirlwind Mast.'", scene.playerController.deadText.text);
        Assert.Equal(1, ended);
        Assert.Contains("AMR: show interstitial", log.ToString());
        Assert.False(player.gameObject.activeSelf);
    }
}
