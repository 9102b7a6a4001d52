/*
 * Runs the race HUD. Start loads the stored item counts from PlayerPrefs, finds any unassigned
 * managers in the scene, and fills the readouts once. It then subscribes to GameEvents, so later
 * changes push new values into the texts, and OnDestroy removes the same handlers. Update
 * recomputes the next-arch reward every frame. Short messages are borrowed from a pool, stacked,
 * faded by a coroutine and returned. The revive popup pauses time until a button restores it, and
 * the three end-of-race methods switch the end panel to a finish or failure message.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class HUDManager : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI gravitasText;
    [SerializeField] private TextMeshProUGUI nitroatsText;
    [SerializeField] private TextMeshProUGUI verutaText;
    [SerializeField] private TextMeshProUGUI wheelsText;
    [SerializeField] private TextMeshProUGUI revivesText;
    [SerializeField] private TextMeshProUGUI energyText;
    [SerializeField] private TextMeshProUGUI chariotHPText;
    [SerializeField] private TextMeshProUGUI speedText;
    [SerializeField] private PlayerMovement playerMovement;
    [SerializeField] private GameObject panelRaceEnd;
    [SerializeField] private TextMeshProUGUI raceEndMessage;
    [SerializeField] private TextMeshProUGUI finishMessage;
    [SerializeField] private Button backToMenuButton;
    [SerializeField] private GameObject panelRevivePopup;
    [SerializeField] private TextMeshProUGUI reviveMessageText;
    [SerializeField] private Button reviveButton;
    [SerializeField] private Button restartButton;
    [SerializeField] private Button mainMenuButton;
    [SerializeField] private TextMeshProUGUI timerText;
    [SerializeField] private TextMeshProUGUI offRoadWarningText;
    [SerializeField] private TextMeshProUGUI awardText;
    [SerializeField] private CameraFollow cameraFollow;
    [SerializeField] private GameManager gameManager;
    [SerializeField] private RaceManager raceManager;
    [SerializeField] private ArchManager archManager;
    [SerializeField] private MessagePoolManager poolManager;

    /// <summary>
    /// Captured in Start before any low-energy tint is applied, so UpdateEnergyText can restore it
    /// once energy rises above 25.
    /// </summary>
    private Color defaultEnergyColor;
    /// <summary>
    /// Local copies of the stored counts. UseWheel and UseNitroats decrement them and write them
    /// back to PlayerPrefs, and UpdateWheelText can overwrite wheelCount from outside.
    /// </summary>
    private int wheelCount;
    private int nitroatsCount;
    /// <summary>
    /// Set by ShowBoostMessage only when the message is exactly "Low Energy!", so any later message
    /// clears it and lets the warning show again on the next low reading. It is also cleared when
    /// energy rises above 25.
    /// </summary>
    private bool isLowEnergyWarningActive = false;

    private void Start()
    {
        // Both counts default to 3 when no value has been saved yet.
        wheelCount = PlayerPrefs.GetInt("WheelCount", 3);
        nitroatsCount = PlayerPrefs.GetInt("NitroatsCount", 3);
        // The fallbacks run first, because the reads below use gameManager, raceManager and
        // playerMovement.
        if (raceManager == null) raceManager = FindFirstObjectByType<RaceManager>();
        if (gameManager == null) gameManager = FindFirstObjectByType<GameManager>();
        if (cameraFollow == null) cameraFollow = FindFirstObjectByType<CameraFollow>();
        if (playerMovement == null) playerMovement = FindFirstObjectByType<PlayerMovement>();
        if (poolManager == null) poolManager = FindFirstObjectByType<MessagePoolManager>();
        if (archManager == null) archManager = FindFirstObjectByType<ArchManager>();
        gravitasText.text = $"Gravitas Earned - {gameManager.GetRunGravitas()}";
        nitroatsText.text = $"Nitroats - {nitroatsCount}";
        verutaText.text = $"Veruta - {PlayerPrefs.GetInt("VerutaCount", 3)}";
        wheelsText.text = $"Wheels - {wheelCount}";
        revivesText.text = $"Revives - {PlayerPrefs.GetInt("RevivesCount", 3)}";
        // F0 rounds energy to a whole number and F1 keeps one decimal for speed, for example 24.6
        // shows as 25 and 12.34 shows as 12.3.
        energyText.text = $"Energy - {playerMovement.GetCurrentEnergy():F0}";
        chariotHPText.text = $"HP - {raceManager.GetChariotHP()}";
        speedText.text = $"Speed - {playerMovement.GetCurrentSpeed():F1}";
        // Before any run-time event arrives, the timer shows the full allowed time.
        timerText.text = $"Time Remaining - {FormatTime(raceManager.GetMaxRunTime())}";
        awardText.text = $"Next Mile Worth - 0";
        defaultEnergyColor = energyText.color;

        panelRaceEnd.SetActive(false);
        if (backToMenuButton != null)
        {
            // Clearing script-added listeners first leaves exactly one runtime ReturnToMainMenu
            // handler on the button.
            backToMenuButton.onClick.RemoveAllListeners();
            backToMenuButton.onClick.AddListener(ReturnToMainMenu);
        }
        else
        {
            Debug.LogError("backToMenuButton is null in Start!");
        }
        panelRevivePopup.SetActive(false);
        offRoadWarningText.gameObject.SetActive(false);

        // These events are static, so every handler added here must be removed in OnDestroy.
        // Otherwise the events keep calling into a destroyed HUD after a scene change.
        GameEvents.OnGravitasChanged += UpdateGravitasText;
        GameEvents.OnSpeedChanged += UpdateSpeedText;
        GameEvents.OnEnergyChanged += UpdateEnergyText;
        GameEvents.OnChariotHPChanged += UpdateChariotHPText;
        GameEvents.OnRunTimeChanged += UpdateTimerText;
        GameEvents.OnOffRoadStatusChanged += UpdateOffRoadWarning;
        GameEvents.OnOffRoadTimerChanged += UpdateOffRoadTimerText;
        GameEvents.OnBoostMessage += ShowBoostMessage;
        GameEvents.OnRaceEnded += HandleRaceEnd;
    }

    private void Update()
    {
        // Polled every frame, because the reward depends on the time since the last arch, which
        // changes continuously without any event.
        UpdateAwardText();
    }

    private void OnDestroy()
    {
        GameEvents.OnGravitasChanged -= UpdateGravitasText;
        GameEvents.OnSpeedChanged -= UpdateSpeedText;
        GameEvents.OnEnergyChanged -= UpdateEnergyText;
        GameEvents.OnChariotHPChanged -= UpdateChariotHPText;
        GameEvents.OnRunTimeChanged -= UpdateTimerText;
        GameEvents.OnOffRoadStatusChanged -= UpdateOffRoadWarning;
        GameEvents.OnOffRoadTimerChanged -= UpdateOffRoadTimerText;
        GameEvents.OnBoostMessage -= ShowBoostMessage;
        GameEvents.OnRaceEnded -= HandleRaceEnd;
    }

    private void UpdateGravitasText(int gravitas)
    {
        gravitasText.text = $"Gravitas Earned - {gravitas}";
    }

    private void UpdateSpeedText(float speed)
    {
        speedText.text = $"Speed - {speed:F1}";
    }

    private void UpdateEnergyText(float energy)
    {
        energyText.text = $"Energy - {energy:F0}";

        // The warning is queued only on the first low reading and not on every energy update while
        // energy stays low.
        if (energy <= 25f && !isLowEnergyWarningActive)
        {
            ShowBoostMessage("Low Energy!");
        }
        else if (energy > 25f && isLowEnergyWarningActive)
        {
            isLowEnergyWarningActive = false;
        }

        if (energy <= 25f)
        {
            // The tint is recomputed only when an energy event arrives, so the pulse advances only
            // as those updates keep coming. Here t = |sin(5·time)| repeats about every 0.63 s and
            // swings the color between red (t = 0) and the default color (t = 1).
            energyText.color = Color.Lerp(Color.red, defaultEnergyColor, Mathf.Abs(Mathf.Sin(Time.time * 5f)));
        }
        else
        {
            energyText.color = defaultEnergyColor;
        }
    }

    private void UpdateChariotHPText(int hp)
    {
        chariotHPText.text = $"HP - {hp}";
    }

    private void UpdateTimerText(float runTime)
    {
        // Converts elapsed time into time left. For example, a maximum of 300 and a run time of
        // 125.4 leave 174.6, which shows as 02:54.
        float remainingTime = raceManager.GetMaxRunTime() - runTime;
        timerText.text = $"Time Remaining - {FormatTime(remainingTime)}";
    }

    private string FormatTime(float time)
    {
        // Both parts are floored, so 174.6 becomes 2 minutes (174.6/60 = 2.91) and 54 seconds
        // (174.6 % 60 = 54.6), and D2 pads each part to "02:54".
        int minutes = Mathf.FloorToInt(time / 60f);
        int seconds = Mathf.FloorToInt(time % 60f);
        return $"{minutes:D2}:{seconds:D2}";
    }

    private void UpdateOffRoadWarning(bool isOffRoad)
    {
        offRoadWarningText.gameObject.SetActive(isOffRoad);
        if (isOffRoad)
        {
            // On entering off-road, the countdown is read directly from RaceManager, so the
            // warning shows a number before the first timer event arrives.
            float remainingTime = raceManager.GetMaxOffRoadTime() - raceManager.GetOffRoadTimer();
            // The cast truncates and then adds 1, so 2.3 seconds left shows "3" and 0.4 shows "1".
            offRoadWarningText.text = $"Return to the road! {(int)remainingTime + 1}";
        }
    }

    private void UpdateOffRoadTimerText(float remainingTime)
    {
        // Updated only while the warning is visible, so timer events that fire while on the road
        // do not reveal it.
        if (offRoadWarningText.gameObject.activeSelf)
        {
            offRoadWarningText.text = $"Return to the road! {(int)remainingTime + 1}";
        }
    }

    public void ShowBoostMessage(string message)
    {
        TMP_Text boostText = poolManager.GetBoostText();
        boostText.text = message;
        // The substring tests run in order and the first match wins, so any message containing
        // "Energy" is red even if it also mentions a pickup.
        boostText.color = message.Contains("Energy") ? new Color(1f, 0f, 0f, 0.7f) : // Red for energy warnings
                          (message.Contains("Wheel") || message.Contains("Gravitas")) ? new Color(0.75f, 1f, 0f, 0.7f) : // Yellow-green for pickups
                          message.Contains("Nitroats Used") ? new Color(0f, 1f, 1f, 0.7f) : // Cyan for Nitroats
                          message.Contains("Earthquake") ? new Color(1f, 0.6f, 0f, 0.85f) : new Color(1f, 0.4f, 0f, 0.7f); // Orange for earthquake, default for totals
        // Every message starts at 0.7 opacity whatever alpha its color had, matching the starting
        // value of the fade in FadeAndReturn.
        boostText.alpha = 0.7f;

        // Messages stack downward by 50 units for each active pooled text. For example, 2 active
        // texts give y = 450 − 100 = 350.
        boostText.rectTransform.anchoredPosition3D = new Vector3(0, 450 - (poolManager.GetActiveBoostCount() * 50), 0);
        isLowEnergyWarningActive = message == "Low Energy!";
        // Messages containing "Earthquake" last 3 s, those containing "Total" last 2 s, and all
        // others last 1 s.
        StartCoroutine(FadeAndReturn(boostText, message.Contains("Earthquake") ? 3f : (message.Contains("Total") ? 2f : 1f)));
    }

    /// <summary>
    /// Fades alpha from 0.7 to 0 over the given duration using scaled Time.deltaTime. While the
    /// revive popup holds timeScale at 0, the fade stalls and the text stays out of the pool.
    /// </summary>
    private System.Collections.IEnumerator FadeAndReturn(TMP_Text text, float duration)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            text.alpha = Mathf.Lerp(0.7f, 0f, elapsed / duration);
            yield return null;
        }
        poolManager.ReturnText(text);
    }

    private void HandleRaceEnd()
    {
    }

    private void UpdateAwardText()
    {
        if (archManager != null && gameManager != null && playerMovement != null)
        {
            int currentArchNumber = archManager.GetCurrentArchIndex();
            // Searches every ArchController in the scene each frame and takes the first one whose
            // number equals the current arch index.
            ArchController[] allArches = FindObjectsByType<ArchController>(FindObjectsSortMode.None);
            ArchController targetArch = null;
            foreach (ArchController arch in allArches)
            {
                if (arch.GetArchNumber() == currentArchNumber)
                {
                    targetArch = arch;
                    break;
                }
            }

            if (targetArch != null)
            {
                int baseReward = targetArch.GetGravitasReward();
                float timeSince = playerMovement.GetTimeSinceLastArch();
                int nextAward = gameManager.GetCurrentArchGravitas(baseReward, timeSince);
                awardText.text = $"Next Mile Worth - {nextAward}";
            }
            else if (currentArchNumber >= allArches.Length)
            {
                awardText.text = $"Next Mile Worth - 0";
            }
        }
    }

    public int GetTotalGravitas()
    {
        return gameManager.GetTotalGravitas();
    }

    public int GetRunGravitas()
    {
        return gameManager.GetRunGravitas();
    }

    public void SpendGravitas(int amount)
    {
        Debug.LogWarning("SpendGravitas not implemented!");
    }

    public void TriggerRevivePopup(string reason)
    {
        // PAUSE THE GAME
        Time.timeScale = 0f;
        
        panelRevivePopup.SetActive(true);

        // The count is read once here. The revive button is hidden when it is 0, leaving only
        // restart and main menu.
        int revivesCount = PlayerPrefs.GetInt("RevivesCount", 3);
        reviveMessageText.text = $"{reason}\nRevives Remaining: {revivesCount}";
        reviveButton.gameObject.SetActive(revivesCount > 0);

        reviveButton.onClick.RemoveAllListeners();
        // The lambda captures the count as read at this moment. OnReviveClicked decrements that
        // captured copy and saves it, without reading PlayerPrefs again.
        reviveButton.onClick.AddListener(() => OnReviveClicked(revivesCount));

        restartButton.onClick.RemoveAllListeners();
        restartButton.onClick.AddListener(OnRestartClicked);

        mainMenuButton.onClick.RemoveAllListeners();
        mainMenuButton.onClick.AddListener(OnMainMenuClicked);

        offRoadWarningText.gameObject.SetActive(false);
    }

    private void OnReviveClicked(int revivesCount)
    {
        if (revivesCount > 0)
        {
            revivesCount--;
            PlayerPrefs.SetInt("RevivesCount", revivesCount);
            revivesText.text = $"Revives - {revivesCount}";

            // The player is moved before the reset and the camera snap, so SnapToPlayer targets
            // the revive position.
            playerMovement.transform.position = playerMovement.GetLastArchPosition();
            playerMovement.ResetForRevive();
            cameraFollow.SnapToPlayer();

            panelRevivePopup.SetActive(false);
            raceManager.ResumeRaceAfterRevive(100);
        }
    }

    private void OnRestartClicked()
    {
        // UNPAUSE THE GAME before restarting
        Time.timeScale = 1f;
        // Time.timeScale is global and carries over into the loaded scene, which is why it is
        // reset before the load.
        SceneManager.LoadScene("ViaLatina");
    }

    private void OnMainMenuClicked()
    {
        // If RaceManager refuses the transition, the click does nothing and the game stays paused
        // behind the popup.
        if (raceManager.CanTransitionToMainMenu())
        {
            // UNPAUSE THE GAME before going to main menu
            Time.timeScale = 1f;
            SceneManager.LoadScene("MainMenu");
        }
    }

    /// <summary>
    /// Handler for the end-panel button. Unlike OnMainMenuClicked, it stores the total gravitas in
    /// PlayerPrefs and flushes it with Save before leaving.
    /// </summary>
    private void ReturnToMainMenu()
    {
        Debug.Log("ReturnToMainMenu called");
        if (raceManager.CanTransitionToMainMenu())
        {
            // UNPAUSE THE GAME before going to main menu
            Time.timeScale = 1f;
            
            PlayerPrefs.SetInt("TotalGravitas", gameManager.GetTotalGravitas());
            PlayerPrefs.Save();
            SceneManager.LoadScene("MainMenu");
        }
        else
        {
            Debug.LogWarning("Cannot transition to MainMenu!");
        }
    }

    public void UseWheel()
    {
        // CHECK IF ALREADY AT MAX HP
        if (raceManager.GetChariotHP() >= 100)
        {
            GameEvents.RaiseBoostMessage("Already at Max HP!");
            return; // Don't use wheel - save it for later!
        }

        if (wheelCount > 0)
        {
            wheelCount--;
            PlayerPrefs.SetInt("WheelCount", wheelCount);
            wheelsText.text = $"Wheels - {wheelCount}";
            
            // USE UPGRADE MANAGER FOR WHEELS VALUE
            int repairAmount = UpgradeManager.Instance != null ? 
                UpgradeManager.Instance.GetWheelsRepairValue() : 10;
            
            // A negative amount makes the reduction a repair. For example, a repair value of 10
            // calls ReduceChariotHP(-10, true).
            raceManager.ReduceChariotHP(-repairAmount, true);
            playerMovement.PlayWheelRepairSound();
        }
        else
        {
            GameEvents.RaiseBoostMessage("No More Wheels!");
        }
    }

    public void UseNitroats()
    {
        if (nitroatsCount > 0)
        {
            // A Nitroat is spent only when ActivateNitroats reports success. A failed activation
            // while on the road shows no message and leaves the count unchanged.
            bool activated = playerMovement.ActivateNitroats();
            if (activated)
            {
                nitroatsCount--;
                PlayerPrefs.SetInt("NitroatsCount", nitroatsCount);
                nitroatsText.text = $"Nitroats - {nitroatsCount}";
            }
            else
            {
                if (playerMovement.IsOffRoad())
                {
                    GameEvents.RaiseBoostMessage("Nitroats Failed: Must Be On Road!");
                }
            }
        }
        else
        {
            GameEvents.RaiseBoostMessage("No More Nitroats!");
        }
    }

    public bool IsRevivePopupActive()
    {
        return panelRevivePopup.activeSelf;
    }

    public void UpdateVerutaText(int count)
    {
        verutaText.text = $"Veruta - {count}";
    }

    /// <summary>
    /// Also syncs the local count that UseWheel decrements, but does not write PlayerPrefs.
    /// </summary>
    public void UpdateWheelText(int count)
    {
        wheelsText.text = $"Wheels - {count}";
        wheelCount = count;
    }

    public void EndRaceWithFinish(float runTime, float bestTime, int earnedGravitas)
    {
        panelRaceEnd.SetActive(true);
        // float.MaxValue marks that no best time exists yet. That case shows "None" and always
        // counts as a new record.
        string bestTimeText = bestTime == float.MaxValue ? "None" : FormatTime(bestTime);
        string newRecord = (runTime < bestTime || bestTime == float.MaxValue) ? " (new personal best!)" : "";
        // For example, a run time of 250 with a best of 260 reads "Time: 04:10 (Best: 04:20 (new
        // personal best!))".
        finishMessage.text = $"Welcome to Capua!\nTime: {FormatTime(runTime)} (Best: {bestTimeText}{newRecord})\nGravitas Earned: {earnedGravitas}";
        finishMessage.fontSize = 48f;
        finishMessage.gameObject.SetActive(true);
        raceEndMessage.gameObject.SetActive(false);

        timerText.gameObject.SetActive(false);
        offRoadWarningText.gameObject.SetActive(false);

        if (backToMenuButton != null)
        {
            backToMenuButton.gameObject.SetActive(true);
            backToMenuButton.interactable = true;
        }
        else
        {
            Debug.LogError("backToMenuButton is null in EndRaceWithFinish!");
        }
    }

    public void EndRaceByTimeLimit(float maxRunTime, int chariotHP)
    {
        panelRaceEnd.SetActive(true);
        
        // Shows the time limit itself as the run time and reads the gravitas from GameManager, not
        // from a parameter.
        finishMessage.text = $"Time's Up! Race Over.\nTime: {FormatTime(maxRunTime)}\nGravitas Earned: {gameManager.GetRunGravitas()}";
        finishMessage.gameObject.SetActive(true);
        raceEndMessage.gameObject.SetActive(false);

        timerText.gameObject.SetActive(false);
        offRoadWarningText.gameObject.SetActive(false);

        backToMenuButton.gameObject.SetActive(true);
        backToMenuButton.interactable = true;
    }

    public void EndRaceNoRevives()
    {
        panelRaceEnd.SetActive(true);
        // The opposite of the other two endings: raceEndMessage carries the text and finishMessage
        // is hidden.
        raceEndMessage.text = "Chariot Destroyed! Race Over.";
        raceEndMessage.gameObject.SetActive(true);
        finishMessage.gameObject.SetActive(false);

        timerText.gameObject.SetActive(false);
        offRoadWarningText.gameObject.SetActive(false);

        backToMenuButton.gameObject.SetActive(true);
        backToMenuButton.interactable = true;
    }
}
