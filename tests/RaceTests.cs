// Race scene (ViaLatina), jobs 10-28 of jobs.md, then the rules and error paths they rest on. Every test drives
// the race through the start's commands as a player would; saved games are PlayerPrefs set before Load.
using System;
using System.Linq;
using EngineStandIn;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Run's commands are the ones these tests use: wait a number of seconds, hold a key for seconds,
/// press a key, click a labelled button, enter a trigger, collide two named objects, and inspect
/// one. Each HUD check reads the text of a named object.
/// </summary>
public class RaceTests : GameTest
{
    private static Transform At(string name) => Host.Find(name).transform;
    private static Vector3 Pos(string name) => At(name).position;
    private static Vector3 Velocity(string name) => Host.Find(name).GetComponent<Rigidbody>().linearVelocity;
    /// <summary>
    /// Counts every log line that contains the text, so a message logged twice counts 2. Job12 and
    /// Job18 use this to prove that something happened only once.
    /// </summary>
    private static int Count(string part) => Host.Logs.Count(l => l.Contains(part));
    /// <summary>
    /// The texts of the award popups, the pooled instances named GravitasText(Clone). The pool test
    /// counts them.
    /// </summary>
    private static string[] Popups() =>
        Host.SceneObjects.Where(o => o.name == "GravitasText(Clone)").Select(o => o.GetComponent<TMP_Text>().text).ToArray();
    /// <summary>
    /// Four wagon hits of 25 each take the chariot from 100 HP to 0, which either opens the revive
    /// popup or ends the race.
    /// </summary>
    private static string[] Wrecked() => Enumerable.Repeat("collide HayWagon Chariot", 4).ToArray();

    // ---- one test per job ----

    [Fact]
    public void Job10_RaceStartShowsTheHud()
    {
        // Only two counts are saved, so Wheels and Revives show the default 3. The workaround's
        // log line is expected once RunBeforeSceneLoad has been called for the game's assembly.
        PlayerPrefs.SetInt("NitroatsCount", 4);
        PlayerPrefs.SetInt("VerutaCount", 2);
        Host.RunBeforeSceneLoad(typeof(UIManager).Assembly);
        Load("ViaLatina");
        Assert.True(Logged("[HDRP Workaround] HDRenderPipeline not yet available"));
        Assert.Equal("Gravitas Earned - 0", Text("gravitasText"));
        Assert.Equal("Nitroats - 4", Text("nitroatsText"));
        Assert.Equal("Veruta - 2", Text("verutaText"));
        Assert.Equal("Wheels - 3", Text("wheelsText"));
        Assert.Equal("Revives - 3", Text("revivesText"));
        Assert.Equal("Energy - 100", Text("energyText"));
        Assert.Equal("HP - 100", Text("chariotHPText"));
        Assert.Equal("Speed - 5.0", Text("speedText"));
        // At load the timer already reads 04:59 of the five minutes, and the next arch is worth
        // 49.
        Assert.Equal("Time Remaining - 04:59", Text("timerText"));
        Assert.Equal("Next Mile Worth - 49", Text("awardText"));
        Assert.False(Shown("panelRevivePopup") || Shown("panelRaceEnd") || Shown("pausePanel") || Shown("offRoadWarningText"));
        // Left unassigned, the HUD's references are found before its first reads, and it still listens.
        Host.LoadScene("ViaLatina");
        // Scenes.Set clears the three fields by name. The wait of 0.02 s gives the HUD a frame
        // before the cache is entered, after which it must still show HP and the cache's 100
        // Gravitas.
        foreach (string field in new[] { "gameManager", "raceManager", "playerMovement" }) Scenes.Set(Get<HUDManager>(), field, null);
        Run("wait 0.02", "enter GravitasCache");
        Assert.Equal("HP - 100", Text("chariotHPText"));
        Assert.Equal("Gravitas Earned - 100", Text("gravitasText"));
        NoExceptions();
    }

    [Fact]
    public void Job11_DrivingMovesSteersAndDrainsEnergy()
    {
        Load("ViaLatina");
        // Two seconds take the speed from 5.0 to 9.0 and the energy from 100 to 98: about 2 speed
        // and 1 energy per second.
        Run("wait 2");
        Assert.True(Pos("Chariot").z > 10);
        Assert.Equal("Speed - 9.0", Text("speedText"));
        Assert.Equal("Energy - 98", Text("energyText"));
        Run("hold RightArrow 0.25", "wait 0.5");
        // A quarter second of RightArrow turns 15 degrees, about 60 per second. The matching
        // LeftArrow that follows undoes the turn.
        Assert.Equal(15f, At("Chariot").eulerAngles.y, 0);
        Assert.True(Pos("Chariot").x > 0.5f);
        Run("hold LeftArrow 0.25", "wait 72.15"); // 4510 frames: energy just under 25
        // Just under 25 still shows as 25, while the low-energy message is already up.
        Assert.Equal("Energy - 25", Text("energyText"));
        Assert.Contains("Low Energy!", Messages());
        var energy = Host.Find("energyText").GetComponent<TMP_Text>();
        float least = 1f;
        // Forty frames of 0.016 s span the pulse: the green channel dips below 0.2 while red stays
        // at 1.
        for (int i = 0; i < 40; i++) { Run("wait 0.016"); least = Math.Min(least, energy.color.g); }
        Assert.True(least < 0.2f && energy.color.r == 1f, "the energy text pulses red");
        NoExceptions();
    }

    [Fact]
    public void Job12_ArchPassAwardsTheTimeScaledGravitasOnce()
    {
        Load("ViaLatina");
        // After 5 s the award has dropped from 49 to 44, one per second, and the arch's own label
        // shows the same value.
        Run("wait 5");
        Assert.Equal("Next Mile Worth - 44", Text("awardText"));
        Assert.Equal("+44", At("Arch1").Find("AwardText").GetComponent<TMP_Text>().text);
        Run("enter Arch1");
        Assert.Equal("Gravitas Earned - 44", Text("gravitasText"));
        Assert.Equal(44, PlayerPrefs.GetInt("TotalGravitas"));
        Assert.Contains("+44 Gravitas", Popups());
        Assert.True(Logged("[Sound] Chariot plays Arch1Pass once"));
        // The arch's position becomes the revive point (Job23 revives near z 103), and the award
        // goes back to 49.
        Assert.Equal(new Vector3(0, 0.5f, 103), Get<PlayerMovement>().GetLastArchPosition());
        Assert.Equal("Next Mile Worth - 49", Text("awardText"));
        // A second entry a second later pays nothing, and the arch logs its trigger only once.
        Run("wait 1", "enter Arch1");
        Assert.Equal("Gravitas Earned - 44", Text("gravitasText"));
        Assert.Equal(44, PlayerPrefs.GetInt("TotalGravitas"));
        Assert.Equal(1, Count("Trigger entered for Arch 1"));
        NoExceptions();
    }

    [Fact]
    public void Job13_ExitArchFinishesAndBackSavesTheTotal()
    {
        PlayerPrefs.SetInt("TotalGravitas", 1000);
        Load("ViaLatina");
        // Arch1 at 3 s pays 49 - 3 = 46, and ArchExit at 5 s finishes the race. With no BestTime
        // saved, the message shows None and marks a new best.
        Run("wait 3", "enter Arch1", "wait 2", "enter ArchExit");
        Assert.Equal("Welcome to Capua!\nTime: 00:05 (Best: None (new personal best!))\nGravitas Earned: 46", Text("finishMessage"));
        // The saved best is the float run time, about 5.03, compared to one decimal.
        Assert.Equal(5.03f, PlayerPrefs.GetFloat("BestTime"), 1);
        Assert.False(Shown("timerText"));
        Vector3 stopped = Pos("Chariot");
        Run("wait 1");
        // Once the race is finished, the chariot no longer moves.
        Assert.Equal(stopped, Pos("Chariot"));
        Run("click Back to Menu");
        Assert.Equal("MainMenu", Host.ActiveScene);
        // Back to Menu saves the total: 1000 + 46.
        Assert.Equal(1046, PlayerPrefs.GetInt("TotalGravitas"));
        NoExceptions();
    }

    [Fact]
    public void Job14_AppleAddsEnergyUnlessFull()
    {
        Load("ViaLatina");
        // After 20 s the energy is 80, and the apple adds 10.
        Run("wait 20", "enter Apple1");
        Assert.Equal("Energy - 90", Text("energyText"));
        Assert.False(Shown("Apple1"));
        Assert.True(Logged("[Sound] Chariot plays AppleCrunch once"));
        // Paused, the energy no longer drains: one apple fills it, the next finds it full and stays.
        Load("ViaLatina");
        // Three seconds leave 97. While paused, one apple tops the energy up to 100, not 107, so
        // the second apple finds it full.
        Run("wait 3", "key Escape", "enter Apple1", "enter Apple2");
        Assert.False(Shown("Apple1"));
        Assert.True(Logged("Player at max energy - apple not collected"));
        Assert.True(Shown("Apple2"));
        NoExceptions();
    }

    [Fact]
    public void Job15_GravitasCacheAwardsOnceAndGoes()
    {
        Load("ViaLatina");
        // The cache needs no driving: entered at once, it pays 100, saves the total and
        // disappears.
        Run("enter GravitasCache");
        Assert.Equal("Gravitas Earned - 100", Text("gravitasText"));
        Assert.Equal(100, PlayerPrefs.GetInt("TotalGravitas"));
        Assert.Contains("+100 Gravitas", Messages());
        Assert.True(Logged("[Sound] Chariot plays GravitasChime once"));
        Assert.False(Shown("GravitasCache"));
        NoExceptions();
    }

    [Fact]
    public void Job16_LogPileSlowsNudgesDamagesAndVerutaScores()
    {
        Load("ViaLatina");
        Run("wait 5");
        // Speed is read just before the pile. The pile takes 5 off, and the frame of acceleration
        // that follows adds 2/60, the 2 per second of Job11 over a 1/60 s frame.
        float speed = Get<PlayerMovement>().GetCurrentSpeed();
        Run("enter LogPile1");
        Assert.Equal(speed - 5f + 2f / 60f, Get<PlayerMovement>().GetCurrentSpeed(), 3);
        // The pile also costs 25 HP, pays 50 Gravitas and pushes the chariot sideways.
        Assert.Equal("HP - 75", Text("chariotHPText"));
        Assert.Equal("Gravitas Earned - 50", Text("gravitasText"));
        Assert.NotEqual(0f, Velocity("Chariot").x);
        Assert.True(Logged("[Sound] Chariot plays LogCrash once"));
        Assert.False(Shown("LogPile1"));
        // The thrown Veruta entering LogPile2 pays another 50 without any damage, and both objects
        // disappear.
        Run("key Space", "enter LogPile2 Veruta(Clone)");
        Assert.Equal("Gravitas Earned - 100", Text("gravitasText"));
        Assert.Equal("HP - 75", Text("chariotHPText"));
        Assert.False(Shown("LogPile2") || Shown("Veruta(Clone)"));
        NoExceptions();
    }

    [Fact]
    public void Job17_HayWagonDrivesHitsCrushesAndFallsSilentAtZeroHp()
    {
        Load("ViaLatina");
        Run("wait 0.05");
        Assert.InRange(At("HayWagon").eulerAngles.y, 78f, 79.5f); // still facing Waypoint2 after its first steps
        Run("wait 3");
        float x1 = Pos("HayWagon").x;
        Run("wait 3");
        float x2 = Pos("HayWagon").x;
        Run("wait 3");
        // x is sampled at 3, 6 and 9 s and must rise and then fall.
        Assert.True(x1 < x2 && Pos("HayWagon").x < x2, "it drives to the last waypoint and back");
        Vector3 w = Pos("HayWagon");
        // The ground is taken as the terrain sample minus 1, and the wagon must ride 0.3 to 0.7
        // above it.
        float ground = Host.Find("Terrain").GetComponent<Terrain>().SampleHeight(w) - 1f;
        Assert.InRange(w.y - ground, 0.3f, 0.7f);
        // A wagon hit costs 25 HP and knocks the chariot sideways.
        Run("collide HayWagon Chariot");
        Assert.Equal("HP - 75", Text("chariotHPText"));
        Assert.NotEqual(0f, Velocity("Chariot").x);
        Assert.True(Logged("[Sound] Chariot plays WagonHit once"));
        // While Nitroats are active, a hit does no damage.
        Run("key N", "collide HayWagon Chariot");
        Assert.Equal("HP - 75", Text("chariotHPText"));
        // The wagon also breaks log piles.
        Run("collide HayWagon LogPile1");
        Assert.False(Shown("LogPile1"));
        // Three seconds later the boost is over, and three hits take 75 to 0. At zero the wagon
        // stops its rolling sound, and Revive starts it a second time.
        Run("wait 3", "collide HayWagon Chariot", "collide HayWagon Chariot", "collide HayWagon Chariot");
        Assert.Equal("HP - 0", Text("chariotHPText"));
        Assert.True(Logged("[Sound] HayWagon stops WagonRoll"));
        Run("click Revive");
        Assert.Equal(2, Count("[Sound] HayWagon plays WagonRoll"));
        NoExceptions();
    }

    [Fact]
    public void Job18_ColumnHazardFallsOnce()
    {
        Load("ViaLatina");
        // One second after the trigger, the first column is no longer kinematic and both columns
        // have moved past the x values checked.
        Run("enter HazardTrigger", "wait 1");
        Assert.False(Host.Find("Column1").GetComponent<Rigidbody>().isKinematic);
        Assert.True(Pos("Column1").x > -6f && Pos("Column2").x > 6f);
        Assert.Contains("Earthquake! The columns are falling!", Messages());
        // A second entry sets nothing off, so the log line is counted once.
        Run("enter HazardTrigger");
        Assert.Equal(1, Count("Column hazard set off"));
        NoExceptions();
    }

    [Fact]
    public void Job19_WheelRepairsAndCountsDown()
    {
        Load("ViaLatina");
        // From 75 after the hit, one wheel adds 10 (85), and the saved count drops from 3 to 2.
        Run("collide HayWagon Chariot", "key R");
        Assert.Equal("HP - 85", Text("chariotHPText"));
        Assert.Equal("Wheels - 2", Text("wheelsText"));
        Assert.Equal(2, PlayerPrefs.GetInt("WheelCount"));
        Assert.True(Logged("[Sound] Chariot plays WheelRepair once"));
        NoExceptions();
    }

    [Fact]
    public void Job20_NitroatsBoostOnTheRoadAndCountDown()
    {
        Load("ViaLatina");
        // One second in, N lifts the speed to 22.3 within 0.1 s and spends one of the three
        // Nitroats.
        Run("wait 1", "key N", "wait 0.1");
        Assert.Equal("Speed - 22.3", Text("speedText"));
        Assert.Equal("Nitroats - 2", Text("nitroatsText"));
        Assert.Equal(2, PlayerPrefs.GetInt("NitroatsCount"));
        Assert.Contains("Nitroats Used!", Messages());
        Run("wait 3");
        // Three seconds later the boost has ended, and the speed of 13.3 is below the boosted
        // value.
        Assert.Equal("Speed - 13.3", Text("speedText"));
        NoExceptions();
    }

    [Fact]
    public void Job21_SpaceThrowsAVerutaForward()
    {
        Load("ViaLatina");
        // One of the three Veruta is spent. It spawns ahead of the chariot and moves forward
        // faster than 30.
        Run("key Space");
        Assert.Equal("Veruta - 2", Text("verutaText"));
        Assert.Equal(2, PlayerPrefs.GetInt("VerutaCount"));
        Assert.True(Pos("Veruta(Clone)").z > Pos("Chariot").z);
        Assert.True(Velocity("Veruta(Clone)").z > 30f);
        Run("wait 3.1");
        // Three seconds and a tenth later it is gone.
        Assert.False(Shown("Veruta(Clone)"));
        NoExceptions();
    }

    [Fact]
    public void Job22_OffRoadWarnsCountsDownAndOpensTheRevivePopup()
    {
        Load("ViaLatina");
        // A second of RightArrow turns about 60 degrees and leaves the road. Half a second later
        // the countdown shows 5.
        Run("hold RightArrow 1", "wait 0.5");
        Assert.Equal("Return to the road! 5", Text("offRoadWarningText"));
        // Two seconds of turning back bring the countdown to 3. Half a second after that the
        // chariot is on the road again and the warning is hidden.
        Run("hold LeftArrow 2");
        Assert.Equal("Return to the road! 3", Text("offRoadWarningText"));
        Run("wait 0.5");
        Assert.False(Shown("offRoadWarningText"));
        // One more second of LeftArrow and six seconds of driving keep the chariot off the road
        // past the countdown. The warning goes, the revive popup opens and time stops.
        Run("hold LeftArrow 1", "wait 6");
        Assert.False(Shown("offRoadWarningText"));
        Assert.Equal("Off the road for too long!\nRevives Remaining: 3", Text("reviveMessageText"));
        Assert.Equal(0f, Time.timeScale);
        // After Revive the chariot is back at x 0, and six seconds later neither the popup nor the
        // warning is shown.
        Run("click Revive", "wait 6");
        Assert.False(Shown("panelRevivePopup") || Shown("offRoadWarningText"));
        Assert.Equal(0f, Pos("Chariot").x, 3);
        NoExceptions();
    }

    [Fact]
    public void Job23_ReviveRestartAndMainMenuFromThePopup()
    {
        Load("ViaLatina");
        // Passing Arch1 at 2 s makes its z of 103 the revive point.
        Run("wait 2", "enter Arch1", "wait 1");
        Run(Wrecked());
        // The popup counts the 3 revives held before this one is spent.
        Assert.Equal("Chariot Destroyed!\nRevives Remaining: 3", Text("reviveMessageText"));
        Assert.Equal(0f, Time.timeScale);
        // Revive refills HP and energy, spends and saves one revive, restarts time and puts the
        // chariot back at the arch, within 0.3 of z 103.
        Run("click Revive");
        Assert.False(Shown("panelRevivePopup"));
        Assert.Equal("HP - 100", Text("chariotHPText"));
        Assert.Equal("Energy - 100", Text("energyText"));
        Assert.Equal("Revives - 2", Text("revivesText"));
        Assert.Equal(2, PlayerPrefs.GetInt("RevivesCount"));
        Assert.Equal(1f, Time.timeScale);
        Assert.InRange(Pos("Chariot").z, 103f, 103.3f);
        Run(Wrecked());
        // Restart reloads the race at the start with time running, and hits still do damage there.
        Run("click Restart");
        Assert.Equal("ViaLatina", Host.ActiveScene);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Pos("Chariot").z < 1f);
        Run("wait 1", "collide HayWagon Chariot");
        Assert.Equal("HP - 75", Text("chariotHPText"));
        Run(Wrecked());
        // Main Menu from the popup also leaves time running.
        Run("click Main Menu");
        Assert.Equal("MainMenu", Host.ActiveScene);
        Assert.Equal(1f, Time.timeScale);
        NoExceptions();
    }

    [Fact]
    public void Job24_DestroyedWithoutRevivesEndsTheRace()
    {
        // With no revives the wreck ends the race at once: no popup appears, and the timer is
        // hidden.
        PlayerPrefs.SetInt("RevivesCount", 0);
        Load("ViaLatina");
        Run(Wrecked());
        Assert.Equal("Chariot Destroyed! Race Over.", Text("raceEndMessage"));
        Assert.False(Shown("panelRevivePopup") || Shown("timerText"));
        Run("click Back to Menu");
        Assert.Equal("MainMenu", Host.ActiveScene);
        NoExceptions();
    }

    [Fact]
    public void Job25_TimeUpEndsTheRace()
    {
        Load("ViaLatina");
        Run("wait 301"); // the run time, summed in float steps, reaches 300 s a few frames late
        // 05:00 and 0 Gravitas, because nothing was passed.
        Assert.Equal("Time's Up! Race Over.\nTime: 05:00\nGravitas Earned: 0", Text("finishMessage"));
        Assert.False(Shown("timerText"));
        Assert.True(Get<RaceManager>().IsRaceEnded());
        NoExceptions();
    }

    [Fact]
    public void Job26_PauseResumeAndConfirmedExit()
    {
        Load("ViaLatina");
        // Pausing freezes time. Hotkeys spend nothing, and the chariot stays put for a second.
        Run("wait 1", "key Escape");
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("Paused", Text("pauseTitleText"));
        Vector3 held = Pos("Chariot");
        Run("key N", "key R", "key Space", "wait 1");
        Assert.Equal(held, Pos("Chariot"));
        Assert.Equal("Nitroats - 3", Text("nitroatsText"));
        Assert.Equal("Veruta - 3", Text("verutaText"));
        // Escape toggles the pause off, and Resume does the same from the panel.
        Run("key Escape");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Shown("pausePanel"));
        Run("key Escape", "click Resume");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Shown("pausePanel"));
        // Main Menu asks first and hides the pause panel. Cancel returns to the panel, and Confirm
        // loads the menu with time running.
        Run("key Escape", "click Main Menu");
        Assert.StartsWith("Warning: All progress will be lost", Text("warningText"));
        Assert.False(Shown("pausePanel"));
        Run("click Cancel");
        Assert.True(Shown("pausePanel") && !Shown("confirmationPanel"));
        Run("click Main Menu", "click Confirm");
        Assert.Equal("MainMenu", Host.ActiveScene);
        Assert.Equal(1f, Time.timeScale);
        NoExceptions();
    }

    [Fact]
    public void Job27_CameraFollowsAndSnapsOnRevive()
    {
        Load("ViaLatina");
        // At load the camera is 4.5 up and about 8 behind the chariot, which starts near z 0.
        Assert.Equal(4.5f, Pos("Main Camera").y, 2);
        Assert.InRange(Pos("Main Camera").z, -8f, -7.9f);
        Run("wait 5");
        Vector3 chariot = Pos("Chariot"), camera = Pos("Main Camera");
        // Following after 5 s, the camera trails 7 to 12 behind at the same height.
        Assert.InRange(camera.z, chariot.z - 12f, chariot.z - 7f);
        Assert.Equal(4.5f, camera.y, 1);
        Run("enter Arch1", "wait 1");
        Run(Wrecked());
        Run("click Revive");
        // After Revive at Arch1's z of 103, the camera stands at z 95, 8 behind, with no easing
        // in.
        Assert.Equal(95f, Pos("Main Camera").z, 0);
        NoExceptions();
    }

    [Fact]
    public void Job28_SceneryMoves()
    {
        Load("ViaLatina");
        // The camera renders a depth texture.
        Assert.Equal(DepthTextureMode.Depth, Host.Find("Main Camera").GetComponent<Camera>().depthTextureMode);
        Vector3 sun = At("Sun").eulerAngles;
        // While moving, the deer settles 0.15 above the ground below it; idle, it is left where it is.
        float ground = Host.Find("Terrain").GetComponent<Terrain>().SampleHeight(Pos("Deer")) - 1f;
        var states = new System.Collections.Generic.HashSet<string>();
        float least = 9f, most = 0f;
        // The loop steps one second at a time for up to 240 seconds. It stops early once the deer
        // has shown two animator states and stands no more than 0.16 above the ground; each step
        // also records the fire's light range.
        for (int i = 0; i < 240 && (states.Count < 2 || Pos("Deer").y > ground + 0.16f); i++)
        {
            string deer = Run("wait 1", "inspect Deer");
            // The output of "inspect Deer" holds the state name after "Animator state ".
            states.Add(deer.Split("Animator state ")[1].Split(' ')[0]);
            float light = Host.Find("Fire").GetComponent<Light>().intensity;
            least = Math.Min(least, light);
            most = Math.Max(most, light);
        }
        Assert.True(states.Count >= 2, "the deer cross-fades between states");
        Assert.InRange(Pos("Deer").y, ground + 0.14f, ground + 0.16f);
        // The fire flickers between 1.5 and 2.5.
        Assert.True(least >= 1.5f && most <= 2.5f && most > least);
        Assert.True(Pos("Clouds").x > 1f);
        Assert.NotEqual(sun, At("Sun").eulerAngles);
        Load("MainMenu");
        float z = Pos("Main Camera").z;
        Run("wait 2");
        // The menu camera moves forward 1 unit in 2 seconds.
        Assert.Equal(z + 1f, Pos("Main Camera").z, 1);
        NoExceptions();
    }

    // ---- the rules and error paths the jobs rest on ----

    [Fact]
    public void ArchAwardDropsWithTimeSinceTheLastArchToAFloorOf10()
    {
        // Each second since the last arch takes one off 49. After 30 s the award is 19, and after
        // 60 s it would be -11, so it is held at 10.
        Load("ViaLatina");
        Run("wait 30");
        Assert.Equal("Next Mile Worth - 19", Text("awardText"));
        Run("wait 30");
        Assert.Equal("Next Mile Worth - 10", Text("awardText"));
        // Arch1 then pays 10. Ten seconds later the next arch is worth 49 - 10 = 39, as Arch2's
        // label shows.
        Run("enter Arch1", "wait 10");
        Assert.Equal("Gravitas Earned - 10", Text("gravitasText"));
        Assert.Equal("Next Mile Worth - 39", Text("awardText"));
        Assert.Equal("+39", At("Arch2").Find("AwardText").GetComponent<TMP_Text>().text);
        // Arch2 and Arch3 in the same frame pay 39 and 49, so 10 + 39 + 49 = 98, after which the
        // display shows 0.
        Run("enter Arch2", "enter Arch3");
        Assert.Equal("Gravitas Earned - 98", Text("gravitasText"));
        Assert.Equal("Next Mile Worth - 0", Text("awardText"));
        NoExceptions();
    }

    [Fact]
    public void GravitasPopupPoolGrowsWhenAllAreShownAndEmptiesAfter()
    {
        Load("ViaLatina");
        // Six awards in one frame (three arches, the cache and two log piles) need six popups at
        // once, so the pool grows to 6.
        Run("enter Arch1", "enter Arch2", "enter Arch3", "enter GravitasCache", "enter LogPile1", "enter LogPile2");
        Assert.True(Logged("Gravitas pool expanded to 6"));
        Assert.Equal(6, Popups().Length);
        // 2.1 s later every popup is gone.
        Run("wait 2.1");
        Assert.Empty(Popups());
        // The same for the HUD's messages: a sixth at once is shown too.
        PlayerPrefs.SetInt("WheelCount", 0);
        PlayerPrefs.SetInt("NitroatsCount", 0);
        PlayerPrefs.SetInt("VerutaCount", 0);
        Load("ViaLatina");
        Run("enter HazardTrigger", "enter GravitasCache", "key R", "key N", "key Space", "wait 0.5", "key R");
        Assert.True(Logged("Boost pool expanded to 6"));
        Assert.Equal(6, Messages().Length);
        NoExceptions();
    }

    [Fact]
    public void SecondInputManagerAndGameManagerDestroyThemselves()
    {
        Load("ViaLatina");
        Run("wait 3", "enter Arch1");
        // Both extras are added mid-race, after Arch1 has paid 46.
        new GameObject("ExtraInput").AddComponent<InputManager>();
        new GameObject("ExtraGame").AddComponent<GameManager>();
        Run("wait 0.1");
        // The extra InputManager logs and destroys itself, and the extra GameManager's whole
        // object is gone.
        Assert.True(Logged("Duplicate InputManager on ExtraInput, destroying this instance."));
        Assert.Null(Host.Find("ExtraGame"));
        Assert.Equal("Gravitas Earned - 46", Text("gravitasText"));
        // The first managers still work: a wheel repair goes through, and the cache brings the
        // total to 46 + 100 = 146.
        Run("collide HayWagon Chariot", "key R");
        Assert.Equal("HP - 85", Text("chariotHPText"));
        Assert.Equal("Wheels - 2", Text("wheelsText"));
        Run("enter GravitasCache");
        Assert.Equal("Gravitas Earned - 146", Text("gravitasText"));
        Assert.Equal(146, PlayerPrefs.GetInt("TotalGravitas"));
        NoExceptions();
        // Two in one scene wake together: one of them stays.
        Host.RegisterScene("TwoGameManagers", () => { new GameObject("GameA").AddComponent<GameManager>(); new GameObject("GameB").AddComponent<GameManager>(); });
        Load("TwoGameManagers");
        Assert.Single(UnityEngine.Object.FindObjectsByType<GameManager>(FindObjectsSortMode.None));
    }

    [Fact]
    public void LogPileUnderNitroatsIsSpentAndSpeedStaysAboveTheMinimum()
    {
        Load("ViaLatina");
        // Under Nitroats the pile is destroyed without damage or Gravitas, so entering it again
        // after the boost does nothing.
        Run("key N", "enter LogPile1", "wait 4", "enter LogPile1");
        Assert.Equal("HP - 100", Text("chariotHPText"));
        Assert.Equal("Gravitas Earned - 0", Text("gravitasText"));
        Load("ViaLatina");
        Run("enter LogPile2");
        // At the start the speed is 5, and the pile's -5 is held at the minimum of 5.
        Assert.InRange(Get<PlayerMovement>().GetCurrentSpeed(), 5f, 5.1f);
        Assert.Equal("HP - 75", Text("chariotHPText"));
        NoExceptions();
    }

    [Fact]
    public void BestTimeIsKeptWhenNotBeatenAndDamageIsIgnoredAfterTheFinish()
    {
        PlayerPrefs.SetFloat("BestTime", 3f);
        Load("ViaLatina");
        // A 5 s run does not beat 3 s, so the message shows the saved best and the saved value is
        // kept.
        Run("wait 5", "enter ArchExit");
        Assert.Equal("Welcome to Capua!\nTime: 00:05 (Best: 00:03)\nGravitas Earned: 0", Text("finishMessage"));
        Assert.Equal(3f, PlayerPrefs.GetFloat("BestTime"));
        // After the finish, hits are ignored, and 300 s later the time-up message does not replace
        // the finish message.
        Run("collide HayWagon Chariot", "wait 300");
        Assert.Equal("HP - 100", Text("chariotHPText"));
        Assert.StartsWith("Welcome to Capua!", Text("finishMessage"));
        NoExceptions();
    }

    [Fact]
    public void ConsumableRefusalsAndKeyCooldown()
    {
        PlayerPrefs.SetInt("NitroatsCount", 0);
        PlayerPrefs.SetInt("VerutaCount", 0);
        Load("ViaLatina");
        Run("key R", "key N", "key Space");
        // The messages are sorted, because their order is not checked.
        Assert.Equal(new[] { "Already at Max HP!", "No More Nitroats!", "No More Veruta!" }, Messages().OrderBy(m => m));
        Assert.False(Shown("Veruta(Clone)"));
        Assert.Equal("Wheels - 3", Text("wheelsText"));
        // Two presses within the half-second cooldown use one wheel; three wheels from 75 stop at 100.
        Run("collide HayWagon Chariot", "wait 0.5", "key R", "key R");
        Assert.Equal("HP - 85", Text("chariotHPText"));
        // Two more repairs half a second apart give 85 + 10 = 95 and then 100 rather than 105,
        // spending the last wheel.
        Run("wait 0.5", "key R", "wait 0.5", "key R");
        Assert.Equal("HP - 100", Text("chariotHPText"));
        Assert.Equal("Wheels - 0", Text("wheelsText"));
        // With no wheels left, R only shows the refusal, and the HP stays at 75.
        Run("collide HayWagon Chariot", "wait 0.5", "key R");
        Assert.Contains("No More Wheels!", Messages());
        Assert.Equal("HP - 75", Text("chariotHPText"));
        NoExceptions();
    }

    [Fact]
    public void NitroatsFailOffTheRoadAndAreNotSpentWhileBoosting()
    {
        Load("ViaLatina");
        // A second press during the boost is not spent, leaving 2 of 3.
        Run("key N", "wait 1", "key N");
        Assert.Equal("Nitroats - 2", Text("nitroatsText"));
        // Three seconds later, off the road after a turn, N fails, and the count stays 2 in both
        // the text and PlayerPrefs.
        Run("wait 3", "hold RightArrow 1", "wait 0.5", "key N");
        Assert.Contains("Nitroats Failed: Must Be On Road!", Messages());
        Assert.Equal("Nitroats - 2", Text("nitroatsText"));
        Assert.Equal(2, PlayerPrefs.GetInt("NitroatsCount"));
        NoExceptions();
    }

    [Fact]
    public void OffRoadTimeRestartsAfterReturningToTheRoad()
    {
        Load("ViaLatina");
        Run("hold RightArrow 1", "wait 0.5", "hold LeftArrow 2", "wait 0.5");
        Assert.False(Shown("offRoadWarningText"));
        // The left turn takes the chariot off the road again. 3.5 s later the warning is shown but
        // no popup, so the countdown started again instead of carrying on from the first stretch.
        Run("wait 3.5");
        Assert.False(Shown("panelRevivePopup"));
        Assert.StartsWith("Return to the road!", Text("offRoadWarningText"));
        NoExceptions();
    }

    [Fact]
    public void RevivePopupStopsHotkeysAndTheClock()
    {
        Load("ViaLatina");
        Run(Wrecked());
        Vector3 held = Pos("Chariot");
        string clock = Text("timerText");
        // While the popup is open, keys spend nothing and a hit leaves the HP unchanged.
        Run("key R", "key N", "key Space", "collide HayWagon Chariot");
        Assert.Equal("Wheels - 3", Text("wheelsText"));
        Assert.Equal("Nitroats - 3", Text("nitroatsText"));
        Assert.Equal("Veruta - 3", Text("verutaText"));
        Assert.Equal("HP - 0", Text("chariotHPText"));
        // The clock and the chariot are frozen as well.
        Assert.Equal(clock, Text("timerText"));
        Run("wait 1");
        Assert.Equal(held, Pos("Chariot"));
        NoExceptions();
    }

    [Fact]
    public void LastReviveSpentThenTheNextWreckEndsTheRace()
    {
        PlayerPrefs.SetInt("RevivesCount", 1);
        Load("ViaLatina");
        Run(Wrecked());
        // The popup still shows 1, because the revive is spent only on clicking.
        Assert.Equal("Chariot Destroyed!\nRevives Remaining: 1", Text("reviveMessageText"));
        Run("click Revive");
        Assert.Equal("Revives - 0", Text("revivesText"));
        // No arch was passed, so the revive puts the chariot back at the start, (0, 0.5, 0).
        Assert.True(Vector3.Distance(new Vector3(0, 0.5f, 0), Pos("Chariot")) < 0.2f, "back at the start");
        Run(Wrecked());
        // With 0 revives left, the next wreck ends the race.
        Assert.False(Shown("panelRevivePopup"));
        Assert.Equal("Chariot Destroyed! Race Over.", Text("raceEndMessage"));
        NoExceptions();
    }

    [Fact]
    public void UpgradesBoughtInTheMenuReachTheRace()
    {
        // Max Energy level 1 gives 120, as in Job7. Apple Energy level 2 makes an apple worth 20
        // (90 after 30 s, then 110). Wheel Repair level 1 repairs 15 (from 75 to 90).
        PlayerPrefs.SetInt("EnergyUpgradeLevel", 1);
        PlayerPrefs.SetInt("AppleEnergyUpgradeLevel", 2);
        PlayerPrefs.SetInt("WheelsRepairUpgradeLevel", 1);
        Load("MainMenu");
        Run("click Play", "click Via Latina", "wait 0.1");
        Assert.Equal("ViaLatina", Host.ActiveScene);
        Assert.Equal("Energy - 120", Text("energyText"));
        Run("wait 30", "enter Apple1");
        Assert.Equal("Energy - 110", Text("energyText"));
        Run("collide HayWagon Chariot", "key R");
        Assert.Equal("HP - 90", Text("chariotHPText"));
        NoExceptions();
    }
}
