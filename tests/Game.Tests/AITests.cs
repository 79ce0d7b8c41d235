/*
 * Drives the AI ninjas' Brain and the scene's AIManager through simulated frames and checks their
 * choices: entering the Targetting and Farming states, turning at the map edge, chasing or fleeing
 * a target, sparing a new player, and picking the nearest ninja and idle axe. Each test loads a
 * scene with a given number of AI ninjas, places them with Spawn or IdleAxe, and then advances
 * time with Run or single frames with Engine.RunFrame before reading the Brain's fields.
 */
using System;
using UnityEngine;
using Xunit;

public class AITests : SceneTest
{
    [Fact]
    public void Two_armed_AIs_close_together_target_chase_and_throw_at_each_other()
    {
        Load(2);
        Ninja a = Spawn(0, 20, 20), b = Spawn(1, 30, 20);
        Run(2.5f);
        Assert.Equal(Brain.AIState.Targetting, a.GetComponent<Brain>().state);
        a.GetComponent<Brain>().enabled = b.GetComponent<Brain>().enabled = true;
        Run(2);
        // Passes once either ninja is dead or the two hold fewer than two axes between them, as
        // after a throw.
        Assert.True(a.isDead || b.isDead || a.ownedAxes.Count + b.ownedAxes.Count < 2);
    }

    [Fact]
    public void An_AI_turns_back_inside_the_edge_margin_x_before_y()
    {
        Load(1);
        Ninja ai = Spawn(0, 45, -45);
        Brain brain = ai.GetComponent<Brain>();
        brain.enabled = true;
        Engine.RunFrame();
        // At (45, -45) both coordinates lie in the edge margin; the left turn shows that x is
        // handled before y.
        Assert.True(brain.isOnEdge);
        Assert.Equal(Vector2.left, brain.newDirection);
        ai.transform.position = new Vector3(0, -45);
        Engine.RunFrame();
        Assert.Equal(Vector2.up, brain.newDirection);
        // isOnEdge is true at 45 and false at 41, so the margin begins somewhere between them.
        ai.transform.position = new Vector3(41, 41);
        Engine.RunFrame();
        Assert.False(brain.isOnEdge);
    }

    [Fact]
    public void An_AI_runs_for_an_idle_axe_only_under_20_units_and_with_a_free_slot()
    {
        bool Farms(float axeDistance, int freeSlots)
        {
            // Each probe tears the engine down and loads a fresh scene, so no state carries over
            // from the earlier probes; up to 240 frames are allowed for the switch to Farming.
            Engine.Teardown();
            Load(1);
            Ninja ai = Spawn(0, 0, 0);
            ai.slotCount += freeSlots;
            IdleAxe(axeDistance, 0);
            for (int frame = 0; frame < 240; frame++)
            {
                Engine.RunFrame();
                if (ai.GetComponent<Brain>().state == Brain.AIState.Farming) return true;
            }
            return false;
        }

        // Farms at 10 units with a slot added; does not at 25, beyond 20 units, nor at 10 with no
        // slot added.
        Assert.True(Farms(10, 1));
        Assert.False(Farms(25, 1));
        Assert.False(Farms(10, 0));
    }

    [Fact]
    public void An_AI_chases_a_target_with_no_more_axes_and_otherwise_flees_one_time_in_five()
    {
        Load(2);
        Ninja ai = Spawn(0, 0, 0), target = Spawn(1, 6, 0);
        Brain brain = ai.GetComponent<Brain>();
        ai.nearestNinja = target.transform;
        brain.TargetAI(target.transform.position - ai.transform.position);
        // The target sits 6 units to the right, so chasing means moving right.
        Assert.Equal(Vector2.right, brain.newDirection);

        target.slotCount = 1;
        target.fullYourAxeSlots();
        int fled = 0;
        for (int i = 0; i < 200; i++)
        {
            brain.TargetAI(target.transform.position - ai.transform.position);
            if (brain.newDirection == Vector2.left) fled++;
        }
        // At one time in five, 200 calls flee about 40 times; the range 20 to 60 leaves room for
        // chance.
        Assert.InRange(fled, 20, 60);
    }

    [Fact]
    public void An_AI_spares_the_player_for_its_first_five_seconds()
    {
        Load(1);
        game.Play();
        Ninja ai = Spawn(0, player.transform.position.x + 6, player.transform.position.y);
        Brain brain = ai.GetComponent<Brain>();
        ai.nearestNinja = player.transform;
        brain.TargetAI(player.transform.position - ai.transform.position);
        // The player is 6 units to the left, so moving right keeps away from it.
        Assert.Equal(Vector2.right, brain.newDirection);
        game.playerDieTime = 5.5f;
        brain.TargetAI(player.transform.position - ai.transform.position);
        // With playerDieTime at 5.5, beyond five seconds, the AI heads left toward the player.
        Assert.Equal(Vector2.left, brain.newDirection);
    }

    [Fact]
    public void AIManager_finds_the_nearest_other_active_ninja_by_cached_position_and_the_nearest_idle_axe()
    {
        Load(3);
        scene.aiManager.locations[0] = new Vector3(1000, 1000);
        Ninja a = Spawn(0, 0, 0), b = Spawn(1, 3, 4), c = Spawn(2, -6, 0);
        // b at (3, 4) is 5 units from a, nearer than c at 6.
        Assert.Same(b.transform, scene.aiManager.requestClosestNinja(a.gameObject));
        b.transform.position = new Vector3(40, 40);
        // Still b: distances use the positions cached in locations, and only updatePosition
        // refreshes them.
        Assert.Same(b.transform, scene.aiManager.requestClosestNinja(a.gameObject));
        scene.aiManager.updatePosition(b.transform);
        Assert.Same(c.transform, scene.aiManager.requestClosestNinja(a.gameObject));
        c.gameObject.SetActive(false);
        // With c inactive, b is chosen even though it sits about 56.6 units away at (40, 40).
        Assert.Same(b.transform, scene.aiManager.requestClosestNinja(a.gameObject));
        // The first listed ninja, inactive but nearest, is not the answer.
        player.gameObject.SetActive(false);
        scene.aiManager.locations[0] = new Vector3(1, 0);
        Assert.Same(b.transform, scene.aiManager.requestClosestNinja(a.gameObject));

        Axe far = IdleAxe(9, 0), near = IdleAxe(0, -5);
        // near is 5 units from a and far is 9.
        Assert.Same(near.transform, scene.aiManager.requestClosestAxe(a.gameObject));
        scene.poolManager.returnObjectToPool("Axe", near.gameObject);
        scene.poolManager.returnObjectToPool("Axe", far.gameObject);
        Assert.Same(near.transform, scene.aiManager.requestClosestAxe(a.gameObject));
    }
}
