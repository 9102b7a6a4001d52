// Main menu jobs 1-9 (shared/jobs.md), each driven through the start's commands as a player would,
// then the rules and error paths they rest on.
using System.Linq;
using EngineStandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Values are seeded with Saved before Load so the menu reads them as it starts. After that, the
/// tests act only through Run commands and check only what the screen, the log and PlayerPrefs
/// show.
/// </summary>
public class MenuTests : GameTest
{
    /// <summary>
    /// Up compares the shown panels in this order, so a caller naming several shown panels must
    /// keep this order (panelBanker before panelConvertWarning).
    /// </summary>
    private static readonly string[] Panels = { "panelMain", "panelSettings", "panelAccount", "panelCompetition",
        "panelCourseSelection", "panelStore", "upgradesPanel", "panelConsumables", "panelBanker", "panelConvertWarning",
        "panelAppearance", "panelChariotAppearance" };
    /// <summary>
    /// Kept in the same order as the four count texts checked in Job5, so a Select over it lines up
    /// with an expected array of four flags.
    /// </summary>
    private static readonly string[] BuyButtons = { "Buy Nitroats", "Buy Wheels", "Buy Veruta", "Buy Revives" };
    /// <summary>
    /// The position of a skin in this array is the ChariotSkinIndex that Confirm saves: Bronze
    /// saves 1 in Job8 and Gilded saves 2 in the locked-skin test.
    /// </summary>
    private static readonly string[] Skins = { "Oak Chariot", "Bronze Chariot", "Gilded Chariot" };

    /// <summary>Runs the commands and fails if one of them was refused.</summary>
    private static void Do(params string[] lines) =>
        Assert.Empty(Run(lines).Split('\n').Where(l => l.Trim().Length > 0 && !l.StartsWith("> ")));

    /// <summary>
    /// The shown panels are filtered out of Panels and compared as a sequence. The check fails both
    /// on a panel that should be hidden and on one that is missing, and Up() with no names asserts
    /// that none of the twelve is shown.
    /// </summary>
    private static void Up(params string[] panels) => Assert.Equal(panels, Panels.Where(Shown));

    /// <summary>The shown button of that name, or else the shown button with that label.</summary>
    private static Button Btn(string name)
    {
        Button[] all = Object.FindObjectsByType<Button>(FindObjectsSortMode.None);
        // A name match wins. Otherwise Single needs exactly one button whose first active TMP_Text
        // child has that label, so a missing or repeated label throws instead of picking a button.
        return all.FirstOrDefault(b => b.name == name) ?? all.Single(b => b.GetComponentInChildren<TMP_Text>()?.text == name);
    }

    /// <summary>
    /// A button that is off comes back from Run as "not interactable" when clicked, which is how
    /// the refusal tests recognise a refused purchase.
    /// </summary>
    private static bool On(string button) => Btn(button).interactable;

    private static void Header(int gravitas, int denarii)
    {
        // Both the HUD text and the saved PlayerPrefs value are checked, so a pass shows that the
        // display and the stored balance agree; a missing key counts as 0.
        Assert.Equal($"Gravitas: {gravitas}", Text("textGravitas"));
        Assert.Equal($"Denarii: {denarii}", Text("textDenarii"));
        Assert.Equal(gravitas, PlayerPrefs.GetInt("TotalGravitas", 0));
        Assert.Equal(denarii, PlayerPrefs.GetInt("Denarii", 0));
    }

    /// <summary>
    /// Writes straight to PlayerPrefs, so it only shapes a scene when it is called before Load, as
    /// every test here does.
    /// </summary>
    private static void Saved(string key, int value) => PlayerPrefs.SetInt(key, value);

    /// <summary>
    /// Non-default balances (1234, 56) prove that the header shows the saved values rather than
    /// zeros.
    /// </summary>
    [Fact]
    public void Job1_MenuOpensWithTitleBalancesAndOnlyTheMainPanel()
    {
        Saved("TotalGravitas", 1234);
        Saved("Denarii", 56);
        Load("MainMenu");
        Assert.Equal("Escape from Rome", Text("textMainTitle"));
        Header(1234, 56);
        Up("panelMain");
        NoExceptions();
    }

    [Fact]
    public void Job2_ScreensOpenAndCloseOneAtATimeAndPlaceholdersOnlyLog()
    {
        Load("MainMenu");
        (string click, string panel)[] steps =
        {
            ("Settings", "panelSettings"), ("Audio", "panelSettings"), ("Graphics", "panelSettings"),
            ("Account", "panelAccount"), ("Login", "panelAccount"), ("Profile", "panelAccount"),
            ("Back", "panelSettings"), ("Back", "panelMain"),
            ("Competition", "panelCompetition"), ("Leaderboard", "panelCompetition"), ("Events", "panelCompetition"),
            ("Back", "panelMain"),
            ("Appearance", "panelAppearance"), ("Avatar skin", "panelAppearance"), ("Horses skin", "panelAppearance"),
            ("Back", "panelMain"),
            ("Store", "panelStore"), ("Chariots", "panelStore"), ("Consumables", "panelConsumables"), ("Back", "panelStore"),
            ("Banker", "panelBanker"), ("Purchase", "panelBanker"), ("Back", "panelStore"), ("Back", "panelMain"),
            ("Play", "panelCourseSelection"), ("Back", "panelMain"),
        };
        // After each click exactly that one panel must be shown. Placeholder buttons keep the
        // current panel. Back returns to the screen a panel was opened from: Account's Back leads
        // to Settings, and Consumables' Back leads to the Store.
        foreach (var (click, panel) in steps)
        {
            Do("click " + click);
            Up(panel);
        }
        // A placeholder's only effect is a log line of the form "<name> clicked!".
        foreach (string log in new[] { "Audio settings", "Graphics settings", "Login button", "Profile button", "Leaderboard button",
                     "Events button", "Avatar Skin button", "Horses Skin button", "Chariots button", "Purchase button" })
            Assert.True(Logged(log + " clicked!"), log);
        NoExceptions();
    }

    [Fact]
    public void Job3_PlayViaLatinaRemovesTheMenuAndLoadsTheRace()
    {
        Load("MainMenu");
        Do("click Play", "click Via Latina");
        Assert.Equal("ViaLatina", Host.ActiveScene);
        Assert.False(Shown("mainMenuCanvas"));
        // A null UIManager shows that the menu's manager did not survive the load. The
        // CurrencyManager, by contrast, does survive, as the last test checks.
        Assert.Null(Get<UIManager>());
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Shown("Chariot"));
        NoExceptions();
    }

    [Fact]
    public void Job4_QuitEndsTheProgram()
    {
        Load("MainMenu");
        Do("click Quit");
        Assert.True(Host.QuitRequested);
        NoExceptions();
    }

    [Fact]
    public void Job5_ConsumablesSpendGravitasAndAddOneEach()
    {
        // 500 Gravitas covers each purchase alone but not all of them: Revives 200, Nitroats 100
        // and Wheels 100 leave 100, too little for Revives. Veruta's 50 then leaves 50, which only
        // Veruta can still buy.
        Saved("TotalGravitas", 500);
        Load("MainMenu");
        Do("click Store", "click Consumables");
        Up("panelConsumables");
        // A count that was never saved starts at 3. Each purchase adds one while the cost stays
        // fixed, so every item ends at 4.
        Assert.Equal("Nitroats: 3 - Cost: 100", Text("nitroatsText"));
        Assert.True(BuyButtons.All(On));

        Do("click Buy Revives", "click Buy Nitroats", "click Buy Wheels");
        // The Denarii balance stays 0, because consumables are paid in Gravitas only.
        Header(100, 0);
        Assert.False(On("Buy Revives"));
        Do("click Buy Veruta");
        Header(50, 0);
        Assert.Equal(new[] { false, false, true, false }, BuyButtons.Select(On));
        Assert.Equal(new[] { "Nitroats: 4 - Cost: 100", "Wheels: 4 - Cost: 100", "Veruta: 4 - Cost: 50", "Revives: 4 - Cost: 200" },
            new[] { "nitroatsText", "wheelsText", "verutaText", "revivesText" }.Select(Text));
        Assert.Equal(new[] { 4, 4, 4, 4 },
            new[] { "NitroatsCount", "WheelCount", "VerutaCount", "RevivesCount" }.Select(k => PlayerPrefs.GetInt(k, -1)));
        // A refused click changes nothing, so the saved Revives count stays 4.
        Assert.Contains("not interactable", Run("click Buy Revives"));
        Assert.Equal(4, PlayerPrefs.GetInt("RevivesCount", -1));
        NoExceptions();
    }

    [Fact]
    public void Job6_BankerConvertsAThousandGravitasIntoTenDenarii()
    {
        // 1500 is above the 1000 rate but not a multiple of it. One conversion leaves 500, below
        // the rate, so Convert turns off afterwards. The Cancel path first shows that closing the
        // warning keeps both balances.
        Saved("TotalGravitas", 1500);
        Load("MainMenu");
        Do("click Store", "click Banker");
        Up("panelBanker");
        Do("click Convert");
        Up("panelBanker", "panelConvertWarning");
        Assert.Contains("exchanged for 10 Denarii", Text("convertWarningText"));
        Do("click Cancel");
        Up("panelBanker");
        Header(1500, 0);

        Do("click Convert", "click Yes");
        Up("panelBanker");
        Header(500, 10);
        Assert.False(On("Convert"));
        NoExceptions();
    }

    [Fact]
    public void Job7_UpgradesSpendDenariiAndTheRaceReadsTheValue()
    {
        // 15 Denarii pay for one 10-Denarii level and leave 5, too little for any of the three
        // upgrades, so all three buttons turn off. Max Energy reads 100 at level 0 and 120 at
        // level 1, and the cost stays 10.
        Saved("Denarii", 15);
        Load("MainMenu");
        Do("click Store", "click Upgrades");
        Up("upgradesPanel");
        Assert.Equal("Max Energy: 100 (Level 0) - Cost: 10 Denarii", Text("energyText"));
        Assert.Equal("Apple Energy: 10 (Level 0) - Cost: 10 Denarii", Text("appleEnergyText"));
        Assert.Equal("Wheel Repair: 10 (Level 0) - Cost: 10 Denarii", Text("wheelsRepairText"));

        Do("click Buy Max Energy");
        Assert.Equal("Max Energy: 120 (Level 1) - Cost: 10 Denarii", Text("energyText"));
        Header(0, 5);
        Assert.False(On("Buy Max Energy") || On("Buy Apple Energy") || On("Buy Wheel Repair"));
        Do("click Back");
        Up("panelStore");

        // The race reads the bought level: a tenth of a second into ViaLatina the HUD already
        // shows 120 energy.
        Do("click Back", "click Play", "click Via Latina", "wait 0.1");
        Assert.Equal("Energy - 120", Text("energyText"));
        NoExceptions();
    }

    [Fact]
    public void Job8_ChariotSkinButtonsFollowUnlocksAndConfirmSavesTheChoice()
    {
        // Only the key for index 1 is saved. Oak (index 0) is enabled without any key, and Gilded
        // stays locked.
        Saved("CosmeticUnlocked_chariot_1", 1);
        Load("MainMenu");
        Do("click Appearance", "click Chariot skin");
        Up("panelChariotAppearance");
        Assert.Equal(new[] { true, true, false }, Skins.Select(On));
        Do("click Bronze Chariot", "click Confirm");
        Assert.Equal(1, PlayerPrefs.GetInt("ChariotSkinIndex", -1));
        NoExceptions();
    }

    [Fact]
    public void Job9_TestKeysGrantUnlockAndReset()
    {
        // From zero, F grants 1000 Gravitas and 50 Denarii, and U unlocks every skin. R clears
        // both balances and locks the skins again, which shows once the two Backs reach the main
        // panel and the skin screen is opened anew.
        Load("MainMenu");
        Do("key F");
        Header(1000, 50);
        Do("key U", "click Appearance", "click Chariot skin");
        Assert.True(On("Gilded Chariot"));
        Do("click Back", "click Back", "key R");
        Header(0, 0);
        Do("click Appearance", "click Chariot skin");
        Assert.False(On("Gilded Chariot"));
        NoExceptions();
    }

    [Fact]
    public void PurchaseWithoutFundsChangesNothing()
    {
        Saved("RevivesCount", 0); // the last race used them all
        Load("MainMenu");
        Do("click Store", "click Consumables");
        // A saved 0 shows as 0, not as the default 3. With no Gravitas, every buy button is off.
        Assert.Equal("Revives: 0 - Cost: 200", Text("revivesText"));
        Assert.False(BuyButtons.Any(On));
        Assert.Contains("not interactable", Run("click Buy Veruta"));

        // Gravitas granted, the screen shown again, then reset while it stays open.
        Do("key F", "click Back", "click Consumables", "key R");
        // Run rather than Do, because either outcome passes, refused or handled. What matters is
        // that nothing is bought once R has left the balance at 0.
        Run("click Buy Revives");
        Header(0, 0);
        Assert.Equal("Revives: 0 - Cost: 200", Text("revivesText"));
        Assert.Equal(0, PlayerPrefs.GetInt("RevivesCount", -1));
        // -1 is the GetInt default here, so VerutaCount was never written: the refused Veruta
        // click saved nothing.
        Assert.Equal(-1, PlayerPrefs.GetInt("VerutaCount", -1));
        NoExceptions();
    }

    [Fact]
    public void ConvertNeedsAThousandGravitasAndFailsWithoutThem()
    {
        // 999 is one short of the 1000 that a conversion needs.
        Saved("TotalGravitas", 999);
        Load("MainMenu");
        Do("click Store", "click Banker");
        Assert.False(On("Convert"));
        Assert.Contains("not interactable", Run("click Convert"));
        Up("panelBanker");

        // The warning is open when the balance drops (R): Yes must not convert.
        Do("key F", "click Convert", "key R", "click Yes");
        // F raised the balance to 1999, but R cleared it while the warning was open. Yes therefore
        // checks the balance again and refuses, instead of trusting the state from when Convert
        // was clicked.
        Assert.True(Logged("Not enough Gravitas to convert!"));
        Up("panelBanker");
        Header(0, 0);

        Do("key F"); // exactly 1000
        Assert.True(On("Convert"));
        Do("click Convert", "click Yes");
        // After R the balance was 0, so F left exactly 1000 Gravitas and 50 Denarii. Converting at
        // the threshold gives 0 Gravitas and 50 + 10 = 60 Denarii, and with nothing left Convert
        // is off again.
        Header(0, 60);
        Assert.False(On("Convert"));
        NoExceptions();
    }

    [Fact]
    public void LockedSkinsCannotBeChosenUntilUnlockedAndResetLocksThemAgain()
    {
        Load("MainMenu");
        Do("click Appearance", "click Chariot skin");
        // A fresh save enables only Oak. Confirm without a choice saves index 0.
        Assert.Equal(new[] { true, false, false }, Skins.Select(On));
        Assert.Contains("not interactable", Run("click Gilded Chariot"));
        Do("click Confirm");
        Assert.Equal(0, PlayerPrefs.GetInt("ChariotSkinIndex", -1));

        Do("key U"); // while the screen is open
        // The open screen follows U at once, without being reopened.
        Assert.True(On("Gilded Chariot"));
        Do("click Gilded Chariot", "click Confirm");
        Assert.Equal(2, PlayerPrefs.GetInt("ChariotSkinIndex", -1));

        Do("click Back", "click Chariot skin"); // rebuilt: still one button per skin
        // The labels must be exactly the three skins in order, so the rebuild leaves no buttons
        // over from the first build.
        Assert.Equal(Skins, Object.FindObjectsByType<Button>(FindObjectsSortMode.None)
            .Where(b => b.name.StartsWith("SkinButton")).Select(b => b.GetComponentInChildren<TMP_Text>().text));
        // R locks Gilded again but leaves the saved choice of 2 untouched.
        Do("key R");
        Assert.False(On("Gilded Chariot"));
        Assert.Equal(2, PlayerPrefs.GetInt("ChariotSkinIndex", -1));
        NoExceptions();
    }

    [Fact]
    public void ResetOnTheUpgradesScreenClearsLevelsAndCurrency()
    {
        Load("MainMenu");
        // F's 50 Denarii pay for both 10-Denarii levels, and Wheel Repair goes from 10 at level 0
        // to 15 at level 1.
        Do("key F", "click Store", "click Upgrades", "click Buy Max Energy", "click Buy Wheel Repair");
        Assert.Equal("Wheel Repair: 15 (Level 1) - Cost: 10 Denarii", Text("wheelsRepairText"));
        Do("key R");
        // R clears both currencies and sets both bought levels back to 0 in PlayerPrefs, and the
        // open screen's texts follow at once. With 0 Denarii, Buy Max Energy is off.
        Header(0, 0);
        Assert.Equal("Max Energy: 100 (Level 0) - Cost: 10 Denarii", Text("energyText"));
        Assert.Equal("Wheel Repair: 10 (Level 0) - Cost: 10 Denarii", Text("wheelsRepairText"));
        Assert.Equal(new[] { 0, 0 }, new[] { "EnergyUpgradeLevel", "WheelsRepairUpgradeLevel" }.Select(k => PlayerPrefs.GetInt(k, -1)));
        Assert.False(On("Buy Max Energy"));
        NoExceptions();
    }

    [Fact]
    public void BackFromARaceKeepsTheFirstManagersAndTheEarningsAreSpendable()
    {
        Load("MainMenu");
        Do("key F");
        // The menu's CurrencyManager is kept so it can be compared by reference after the round
        // trip.
        CurrencyManager first = CurrencyManager.Instance;
        // One second in, Arch1 pays an award and ArchExit then finishes the race. Back to Menu
        // returns to MainMenu.
        Do("click Play", "click Via Latina", "wait 1", "enter Arch1", "enter ArchExit", "click Back to Menu", "wait 0.1");
        Assert.Equal("MainMenu", Host.ActiveScene);
        // The same instance survives the race, and loading the menu again adds no second one.
        Assert.Same(first, CurrencyManager.Instance);
        Assert.Single(Object.FindObjectsByType<CurrencyManager>(FindObjectsSortMode.None));
        int total = PlayerPrefs.GetInt("TotalGravitas");
        Assert.InRange(total, 1010, 1050); // 1000 from F plus the arch's award
        // Denarii stay at F's 50, because the race only pays Gravitas.
        Header(total, 50);

        Do("click Store", "click Consumables", "click Buy Revives");
        // The 200 for Revives comes out of the total that includes the race's award.
        Header(total - 200, 50);
        NoExceptions();
    }
}
