/*
 * Each frame, the loop compares every ninja with a snapshot from the frame before to report
 * deaths, returns and level-ups, and to add up axes picked up and thrown. Every 300 frames it
 * prints a summary and resets those two counters. A scoreboard follows when the time is up or the
 * player is gone.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

// The start: does the host's part. It starts the cross-promotion server stand-in, loads the
// scene, presses Play and runs the given simulated seconds (default 60) at 60 frames a second,
// steering the player through the input axes and tapping its shoot button every second.
float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 60;
// The seed comes from the second argument, or 1 when there is none.
UnityEngine.Random.InitState(args.Length > 1 ? int.Parse(args[1]) : 1);

// The server gets the client's own cipher so both ends agree; `using var` closes its listener when
// the program ends.
using var server = new CrossPromotionServer(Security.EncryptStringAES, Security.DecryptStringAES);
// These are set before Scene.Load, so they are in place while the scene's components wake and
// start.
Environment.SetEnvironmentVariable("CROSS_PROMOTION_URL", server.Url);
CrossPromotionHandler.OnCrossPromotionSuccess += app =>
    Console.WriteLine($"Cross promotion: {app.appName} ({app.appBundleId}, {app.appUrl}), image {app.texture.width}x{app.texture.height}");

Scene scene = Scene.Load();
GameManager game = scene.gameManager;
game.Play();
// The snapshot is taken after Play, so the first frame compares against the round's start.
var seen = game.ninjas.ToDictionary(n => n, n => (active: n.activeSelf, dead: false, level: n.GetComponent<Ninja>().level, axes: n.GetComponent<Ninja>().ownedAxes.Count));
int pickedUp = 0, thrown = 0;

float heading = 0;
int frames = (int)(seconds * 60);
// The loop also stops once the player is inactive, which getDeadSceneCourutine causes when the
// player dies.
for (int frame = 1; frame <= frames && scene.player.gameObject.activeSelf; frame++)
{
    Vector3 at = scene.player.transform.position;
    // Every 180 frames (3 s) the heading turns 70 degrees.
    if (frame % 180 == 0) heading += 70 * Mathf.Deg2Rad;
    // Past 35 on either axis, the player heads straight at the origin. For example, at (40, 0)
    // Atan2(0, -40) is π, which points left, inside the ±50 arena.
    if (Mathf.Abs(at.x) > 35 || Mathf.Abs(at.y) > 35) heading = (float)Math.Atan2(-at.y, -at.x);
    Input.SetAxis("Horizontal", (float)Math.Cos(heading));
    Input.SetAxis("Vertical", (float)Math.Sin(heading));
    if (frame % 60 == 0) scene.playerController.shootButton.Click();
    Engine.RunFrame();

    // What happened to each ninja in this frame.
    foreach (GameObject n in game.ninjas)
    {
        Ninja ninja = n.GetComponent<Ninja>();
        var was = seen[n];
        // Only one case counts per frame. Axes are tallied only on frames with no death, return or
        // level-up.
        if (ninja.isDead && !was.dead) Console.WriteLine($"[{Time.time,5:F1}s] {ninja.name} was killed at level {ninja.level}");
        else if (n.activeSelf && !was.active) Console.WriteLine($"[{Time.time,5:F1}s] {ninja.name} came back");
        else if (n.activeSelf && ninja.level > was.level) Console.WriteLine($"[{Time.time,5:F1}s] {ninja.name} reached level {ninja.level}");
        else if (n.activeSelf && was.active && !ninja.isDead)
        {
            // These are net changes per frame: picking up two axes and throwing one in the same
            // frame counts as one picked up.
            pickedUp += Math.Max(0, ninja.ownedAxes.Count - was.axes);
            thrown += Math.Max(0, was.axes - ninja.ownedAxes.Count);
        }
        seen[n] = (n.activeSelf, ninja.isDead, ninja.level, ninja.ownedAxes.Count);
    }
    if (frame % 300 == 0)
    {
        int alive = game.ninjas.Count(n => n != game.player && n.activeSelf && !n.GetComponent<Ninja>().isDead);
        int onGround = Enumerable.Range(0, game.idleAxesParent.childCount).Count(i => game.idleAxesParent.GetChild(i).GetComponent<Axe>().isIdle);
        Console.WriteLine($"[{Time.time,5:F1}s] player level {scene.player.level}, score {game.playerScore}, kills {game.playerKillCount}, axes {scene.player.ownedAxes.Count}; AIs alive {alive}; axes thrown {thrown}, picked up {pickedUp}, on the ground {onGround}");
        pickedUp = thrown = 0;
    }
}

Console.WriteLine(scene.player.gameObject.activeSelf ? $"Time is up after {Time.time:F1}s." : $"The player died after {Time.time:F1}s: {scene.playerController.deadText.text}");
Console.WriteLine("Scoreboard:");
foreach (Ninja ninja in game.ninjas.Select(n => n.GetComponent<Ninja>()).OrderByDescending(n => n.score))
{
    Console.WriteLine($"  {ninja.name,-18} level {ninja.level,2}  score {ninja.score,5}");
}
