/*
 * Scene tests for how ninjas behave: throwing, picking up and pooling axes, scoring and levelling,
 * dashing, raging, and the player's input, colour and skin. Most tests load one or two AIs and pin
 * each with Spawn at level 1, standing still at a chosen spot. Others go through Play, which also
 * starts the round. Each test then drives the engine with Run or Engine.RunFrame and checks state
 * afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using GameAnalyticsSDK;
using UnityEngine;
using Xunit;

public class NinjaTests : SceneTest
{
    [Fact]
    public void A_thrown_axe_kills_the_ninja_it_hits_scores_its_owner_and_lands_there()
    {
        Load(2);
        // The target stands 4 units straight above the owner, in the path of the upward throw.
        Ninja owner = Spawn(0, 0, 0), target = Spawn(1, 0, 4);
        owner.direction = Vector2.up;
        Axe axe = owner.ownedAxes[0];
        owner.throwAxe();
        // The axe leaves ownedAxes at the moment of the throw, before any frame runs.
        Assert.Empty(owner.ownedAxes);
        Run(0.3f);
        Assert.True(target.isDead);
        // The target is at level 1, so the expected score is 50.
        Assert.Equal(50 * target.level, owner.score);
        Assert.True(axe.isIdle);
        // The axe lands where the target stood, at y 4, within the range 2 to 5.
        Assert.InRange(axe.transform.position.y, 2, 5);
    }

    [Fact]
    public void An_idle_axe_is_picked_up_only_into_a_free_slot()
    {
        Load(1);
        Ninja ai = Spawn(0, 10, 10);
        Axe axe = IdleAxe(10, 10);
        Engine.RunFrame();
        // The first frame leaves the axe on the ground because the AI's one slot already holds its
        // own axe.
        Assert.True(axe.isIdle);
        ai.slotCount = 2;
        // As after a throw or a level-up, the body collider is switched off and on.
        ai.bodyCollider.enabled = false;
        ai.bodyCollider.enabled = true;
        // With a second slot free, the overlap found after the collider toggle moves the axe under
        // axesParent.
        Engine.RunFrame();
        Assert.False(axe.isIdle);
        Assert.Equal(2, ai.ownedAxes.Count);
        Assert.Same(ai.axesParent, axe.transform.parent);
    }

    [Fact]
    public void Carried_axes_line_up_by_count_and_the_first_one_is_thrown()
    {
        Load(1);
        Ninja ai = Spawn(0, 0, 0);
        ai.slotCount = 3;
        // With slotCount 3, fullYourAxeSlots leaves four carried axes, as the loop below reads, so
        // the four-axe lineup applies.
        ai.fullYourAxeSlots();
        Engine.RunFrame();
        for (int i = 0; i < 4; i++) Assert.Equal((Vector3)ai.fourAxedLineup[i], ai.ownedAxes[i].transform.localPosition);
        Axe first = ai.ownedAxes[0], second = ai.ownedAxes[1];
        ai.throwAxe();
        // A thrown axe is reparented to idleAxesParent at once, while it is still flying.
        Assert.Same(game.idleAxesParent, first.transform.parent);
        Assert.Same(second, ai.ownedAxes[0]);
        // The remaining three axes each move down one place and take the three-axe lineup.
        Assert.Equal((Vector3)ai.threeAxedLineup[0], second.transform.localPosition);
    }

    [Fact]
    public void A_thrown_axe_lands_after_0_45_s_or_as_soon_as_it_leaves_the_arena()
    {
        Load(2);
        // The edge ninja stands at x 48 and throws right, so its axe soon leaves the arena, while
        // the middle one throws up across open ground.
        Ninja middle = Spawn(0, 0, 0), edge = Spawn(1, 48, -20);
        middle.direction = Vector2.up;
        edge.direction = Vector2.right;
        Axe a = middle.ownedAxes[0], b = edge.ownedAxes[0];
        middle.throwAxe();
        edge.throwAxe();
        Run(0.25f);
        Assert.False(a.isIdle);
        // After 0.25 s only the axe that left the arena has landed, at x 51 to 53.
        Assert.True(b.isIdle);
        Assert.InRange(b.transform.position.x, 51, 53);
        Run(0.25f);
        Assert.True(a.isIdle);
        // By 0.5 s, past the 0.45 s flight, the middle axe has landed 6 to 8 units up.
        Assert.InRange(a.transform.position.y, 6, 8);
    }

    [Fact]
    public void A_raging_ninja_reflects_other_ninjas_axes()
    {
        Load(2);
        Ninja thrower = Spawn(0, 0, 0), rager = Spawn(1, 0, 4);
        // Rage starts before the throw, so the axe reaches a ninja that is already raging 4 units
        // up.
        rager.rage();
        thrower.direction = Vector2.up;
        Axe axe = thrower.ownedAxes[0];
        thrower.throwAxe();
        Run(0.2f);
        Assert.False(rager.isDead);
        // A downward velocity means the axe was sent back toward the thrower.
        Assert.True(axe.GetComponent<Rigidbody2D>().velocity.y < 0);
    }

    [Fact]
    public void Idle_axes_go_back_to_the_pool_after_12_5_s_once_offscreen()
    {
        Load(1);
        Axe seen = IdleAxe(0, 0), hidden = IdleAxe(30, 30);
        // At 12 s both axes remain; at 13 s the one at (30, 30) is back in pool 0's holder while
        // the one at the origin stays active.
        Run(12);
        Assert.True(hidden.gameObject.activeSelf);
        Run(1);
        Assert.False(hidden.gameObject.activeSelf);
        Assert.Same(scene.poolManager.pools[0].holder, hidden.transform.parent);
        Assert.True(seen.gameObject.activeSelf);
    }

    [Fact]
    public void An_AI_scores_50_per_enemy_level_and_its_level_ups_chain_at_once()
    {
        Load(1);
        Ninja ai = Spawn(0, 0, 0);
        float speed = ai.movementSpeed;
        // 10 points at 50 each give 500, enough to chain two level-ups in one call: level 3, three
        // slots, three axes.
        ai.gainScore(10, false, true, true);
        Assert.Equal(500, ai.score);
        Assert.Equal(3, ai.level);
        Assert.Equal(3, ai.slotCount);
        Assert.Equal(3, ai.ownedAxes.Count);
        // Each level-up multiplies scale by 1.065 and speed by 0.95, so two level-ups give these
        // squares.
        Assert.Equal(1.065f * 1.065f, ai.transform.localScale.x, 4);
        Assert.Equal(speed * 0.95f * 0.95f, ai.movementSpeed, 4);
    }

    [Fact]
    public void AI_levels_and_slots_stop_at_max_level()
    {
        Load(1);
        Ninja ai = Spawn(0, 0, 0);
        // 200 points cap both level and slots at maxLevel; the extra 50 points still add score,
        // 250 × 50 = 12500.
        ai.gainScore(200, false, false, false);
        Assert.Equal(game.maxLevel, ai.level);
        Assert.Equal(game.maxLevel, ai.slotCount);
        ai.gainScore(50, false, false, false);
        Assert.Equal(game.maxLevel, ai.level);
        Assert.Equal(12500, ai.score);
    }

    [Fact]
    public void The_players_level_up_shows_LEVEL_UP_and_a_slot_zooms_out_and_ends_at_MAX_LEVEL()
    {
        PlayerController pc = Play();
        // A gain while the bar is still moving adds to where it is heading.
        player.gainScore(1, false, false, false);
        Engine.RunFrame();
        player.gainScore(1, false, false, false);
        Run(2);
        // After two points the bar is about two thirds full, compared to one decimal place.
        Assert.Equal(2 / 3f, pc.levelProgressBar.fillAmount, 1);
        // The third point, with the level-up flag set, starts the level-up.
        player.gainScore(1, false, true, false);
        Engine.RunFrame();
        Assert.Equal("LEVEL UP", pc.infoText.text);
        Run(1);
        // One second after "LEVEL UP" the text changes to "+1 SLOT", and a second later the level
        // text updates.
        Assert.Equal("+1 SLOT", pc.infoText.text);
        Run(1);
        Assert.Equal(2, player.level);
        Assert.Equal("Level  2", pc.levelText.text);
        Assert.Equal(2, player.ownedAxes.Count);
        // The camera zooms out from 12 by a factor of 1.055, and the player grows by 1.065.
        Assert.Equal(12 * 1.055f, scene.camera.orthographicSize, 3);
        Assert.Equal(1.065f, player.transform.localScale.x, 3);
        // A gain during the level-up tween counts at the new level, not against the old target.
        player.gainScore(4, false, false, false);
        Engine.RunFrame();
        player.gainScore(4.5f, false, false, false);
        Run(4);
        Assert.Equal(3, player.level);

        // Setting level just below maxLevel lets one more level-up reach the cap.
        player.level = game.maxLevel - 1;
        player.gainScore(10, false, false, false);
        Run(3);
        Assert.Equal("MAX LEVEL", pc.levelText.text);
    }

    [Fact]
    public void A_dash_pushes_for_0_1_s_then_cools_down_for_3_s_on_the_dash_button()
    {
        PlayerController pc = Play();
        Engine.RunFrame();
        float y = player.transform.position.y;
        // Clicking starts the dash at once and disables the button for the cooldown.
        pc.dashButton.Click();
        Assert.True(player.isDashing);
        Assert.False(pc.dashButton.enabled);
        Run(0.2f);
        Assert.False(player.isDashing);
        // 0.2 s covers the 0.1 s push, which moves the player 4 to 6 units along y.
        Assert.InRange(player.transform.position.y - y, 4, 6);
        Run(1.3f);
        // At 1.5 s into the 3 s cooldown the image is about half full.
        Assert.InRange(pc.dashCooldownImage.fillAmount, 0.4f, 0.6f);
        Run(1.6f);
        Assert.True(player.canDash);
        Assert.True(pc.dashButton.enabled);
    }

    [Fact]
    public void An_AI_rages_at_10_points_throws_a_rage_axe_each_loop_and_ends_rearmed_at_its_old_speed()
    {
        Load(1);
        Ninja ai = Spawn(0, 0, 0);
        ai.throwAxe();
        // A throw adds 1 rage point, and after 1 s it has decayed to 0.5.
        Assert.Equal(1, ai.aiRagePoint);
        Run(1);
        Assert.Equal(0.5f, ai.aiRagePoint, 2);
        // Setting aiRagePoint directly lets a single gain, with its third argument true, start the
        // rage.
        ai.aiRagePoint = 6;
        float speed = ai.movementSpeed;
        ai.gainScore(1, false, true, false);
        Assert.True(ai.isRaging);
        // Raging raises speed by a quarter.
        Assert.Equal(speed * 1.25f, ai.movementSpeed, 3);

        int throws = 0;
        var flying = new HashSet<Transform>();
        // Each frame collects the rage axes under idleAxesParent and counts those absent the frame
        // before as new throws; 120 frames should give 5 to 7.
        for (int frame = 0; frame < 120; frame++)
        {
            Engine.RunFrame();
            var now = Enumerable.Range(0, game.idleAxesParent.childCount).Select(game.idleAxesParent.GetChild).Where(t => t.GetComponent<Axe>().isRageAxe).ToHashSet();
            throws += now.Count(t => !flying.Contains(t));
            flying = now;
        }
        Assert.InRange(throws, 5, 7);
        // The rage ends within 3.1 s more, restoring the saved speed and leaving one axe.
        Run(3.1f);
        Assert.False(ai.isRaging);
        Assert.Equal(speed, ai.movementSpeed, 3);
        Assert.Single(ai.ownedAxes);
    }

    [Fact]
    public void The_player_rages_when_its_rage_bar_fills_and_the_bar_drains_until_it_ends()
    {
        PlayerController pc = Play();
        // One point short of the target shows a 0.9 fill without rage; the last point starts the
        // rage at once.
        pc.getRagePoint(pc.targetRagePoint - 1);
        Engine.RunFrame();
        Assert.False(player.isRaging);
        Assert.Equal(0.9f, pc.rageBarFillerSprite.fillAmount, 2);
        pc.getRagePoint(1);
        Assert.True(player.isRaging);
        Run(2.5f);
        // The bar drains while the rage lasts: about half full after 2.5 s and empty once the rage
        // ends.
        Assert.InRange(pc.rageBarFillerSprite.fillAmount, 0.4f, 0.6f);
        Run(3);
        Assert.False(player.isRaging);
        Assert.Equal(0, pc.rageBarFillerSprite.fillAmount);
    }

    [Fact]
    public void The_player_moves_on_its_input_and_its_shoot_button_throws_while_it_holds_an_axe()
    {
        PlayerController pc = Play();
        Vector3 start = player.transform.position;
        // One second of full right input moves the player initialMoveSpeed units, compared to
        // whole units. The half second with no input checks that it stops, and lastDirection keeps
        // the last input.
        Input.SetAxis("Horizontal", 1);
        Run(1);
        Input.SetAxis("Horizontal", 0);
        Run(0.5f);
        Assert.Equal(game.initialMoveSpeed, player.transform.position.x - start.x, 0);
        Assert.Equal(Vector2.right, pc.lastDirection);

        Axe axe = player.ownedAxes[0];
        // Throwing the only axe disables the shoot button and dims its image to lowAlphaWhite.
        pc.shootButton.Click();
        Assert.Empty(player.ownedAxes);
        Assert.False(pc.shootButton.enabled);
        Assert.Equal(pc.lowAlphaWhite, pc.shootButtonImage.color);
        Run(0.3f);
        Assert.True(axe.transform.position.x > player.transform.position.x + 3);

        // An idle axe at the player's position is picked up on the next frame, which re-enables
        // the button.
        IdleAxe(player.transform.position.x, player.transform.position.y);
        Engine.RunFrame();
        Assert.Single(player.ownedAxes);
        Assert.True(pc.shootButton.enabled);
    }

    [Fact]
    public void The_player_takes_its_colour_or_its_skin_from_PlayerPrefs()
    {
        // Colour id 2 picks colorList[2] with skin "0" and logs a design event. Once the object is
        // re-enabled, equipped skin 4 takes over with skinColorList[4] and skin "4".
        PlayerPrefs.SetInt("PlayerColorId", 2);
        Play();
        Assert.Equal(game.colorList[2], player.ninjaColor);
        Assert.Equal("0", player.bodyAnimation.Skeleton.Skin);
        Assert.Contains("GD_Player_ColorID:2", GameAnalytics.DesignEvents);

        PlayerPrefs.SetInt("EquippedSkinId", 4);
        player.gameObject.SetActive(false);
        player.gameObject.SetActive(true);
        Assert.Equal(game.skinColorList[4], player.ninjaColor);
        Assert.Equal("4", player.bodyAnimation.Skeleton.Skin);
    }

    /// <summary>A round with one AI that stands still.</summary>
    private PlayerController Play()
    {
        Load(1);
        game.Play();
        // Turning off the Brain keeps AI 0 standing still, as Spawn does.
        AI(0).GetComponent<Brain>().enabled = false;
        return scene.playerController;
    }
}
