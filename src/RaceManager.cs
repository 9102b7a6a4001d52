/*
 * Advances a race clock each frame, counts off-road time and keeps chariot HP between 0 and 100,
 * reporting each change through GameEvents. Two flags gate Update: isRaceEnded stops it for good,
 * while isStoppedAtPopup pauses it until ResumeRaceAfterRevive clears the flag. Too long off the
 * road, or HP reaching zero with revives left, stops at the HUD's revive popup. The time limit and
 * destruction with no revives end the race through EndRace, and the finish ends it through
 * FinishRace.
 */
using UnityEngine;

/// <summary>
/// Runs the race clock, the chariot's HP and the off-road limit, and ends the race by time, by
/// destruction or at the finish. While stopped at the revive popup nothing counts.
/// </summary>
public class RaceManager : MonoBehaviour
{
    [SerializeField] private float maxRunTime = 300f;
    [SerializeField] private float maxOffRoadTime = 5f;
    [SerializeField] private PlayerMovement playerMovement;
    [SerializeField] private HUDManager hudManager;
    [SerializeField] private GameManager gameManager;

    private const int MAX_HP = 100;
    private int chariotHP = MAX_HP;
    private float runTime;
    private float offRoadTimer;
    private bool isRaceEnded;
    private bool isStoppedAtPopup;

    private void Start()
    {
        if (playerMovement == null) playerMovement = FindFirstObjectByType<PlayerMovement>();
        if (hudManager == null) hudManager = FindFirstObjectByType<HUDManager>();
        if (gameManager == null) gameManager = FindFirstObjectByType<GameManager>();
        if (playerMovement == null || hudManager == null || gameManager == null)
        {
            Debug.LogError("RaceManager missing references!");
        }
    }

    private void Update()
    {
        if (isRaceEnded || isStoppedAtPopup) return;

        runTime += Time.deltaTime;
        if (runTime >= maxRunTime)
        {
            // Clamped so the last reported time is exactly the limit: at 299.99 plus a 0.02 frame
            // it reads 300, not 300.01.
            runTime = maxRunTime;
            GameEvents.RaiseRunTimeChanged(runTime);
            hudManager.EndRaceByTimeLimit(maxRunTime, chariotHP);
            EndRace();
            return;
        }
        GameEvents.RaiseRunTimeChanged(runTime);

        if (playerMovement != null && playerMovement.IsOffRoad())
        {
            offRoadTimer += Time.deltaTime;
            // Seconds left off the road: with a 5 s limit and 1.5 s counted this sends 3.5; on the
            // stopping frame it can dip just below zero.
            GameEvents.RaiseOffRoadTimerChanged(maxOffRoadTime - offRoadTimer);
            if (offRoadTimer >= maxOffRoadTime)
            {
                StopAtRevivePopup("Off the road for too long!");
            }
        }
        else
        {
            // Any frame back on the road restores the whole allowance.
            offRoadTimer = 0f;
        }
    }

    private void StopAtRevivePopup(string reason)
    {
        isStoppedAtPopup = true;
        Debug.Log($"Race stopped: {reason}");
        hudManager.TriggerRevivePopup(reason);
    }

    private void EndRace()
    {
        isRaceEnded = true;
        GameEvents.RaiseRaceEnded();
    }

    /// <summary>
    /// A negative amount repairs. The flag is accepted but unused: the race has no HP recovery.
    /// </summary>
    public void ReduceChariotHP(int amount, bool noRecoveryAfterPenalty)
    {
        if (isRaceEnded) return;
        // At 30 HP a hit of 50 leaves 0, not -20; at 90 a repair of -20 gives 100.
        chariotHP = Mathf.Clamp(chariotHP - amount, 0, MAX_HP);
        GameEvents.RaiseChariotHPChanged(chariotHP);
        // A second fatal hit while the popup is up neither opens another popup nor ends the race.
        if (chariotHP > 0 || isStoppedAtPopup) return;

        // An unset RevivesCount counts as 3; no revive is spent here.
        if (PlayerPrefs.GetInt("RevivesCount", 3) > 0)
        {
            StopAtRevivePopup("Chariot Destroyed!");
        }
        else
        {
            hudManager.EndRaceNoRevives();
            EndRace();
        }
    }

    public void ResumeRaceAfterRevive(int hp)
    {
        chariotHP = hp;
        GameEvents.RaiseChariotHPChanged(chariotHP);
        // Cleared so the revived player gets the full off-road allowance again.
        offRoadTimer = 0f;
        isStoppedAtPopup = false;
        Time.timeScale = 1f;
        foreach (HayWagonController wagon in FindObjectsByType<HayWagonController>(FindObjectsSortMode.None))
        {
            wagon.OnPlayerRevive();
        }
    }

    /// <summary>
    /// Called by ArchManager for the exit arch; a beaten best time is saved.
    /// </summary>
    public void FinishRace()
    {
        if (isRaceEnded) return;
        isRaceEnded = true;
        // float.MaxValue when nothing is saved, so the first finish always sets the best time.
        float bestTime = PlayerPrefs.GetFloat("BestTime", float.MaxValue);
        hudManager.EndRaceWithFinish(runTime, bestTime, gameManager.GetRunGravitas());
        if (runTime < bestTime)
        {
            PlayerPrefs.SetFloat("BestTime", runTime);
            PlayerPrefs.Save();
        }
        GameEvents.RaiseRaceEnded();
    }

    public int GetChariotHP() => chariotHP;
    public float GetMaxRunTime() => maxRunTime;
    public float GetOffRoadTimer() => offRoadTimer;
    public float GetMaxOffRoadTime() => maxOffRoadTime;
    public bool IsRaceEnded() => isRaceEnded;
    public bool CanTransitionToMainMenu() => isRaceEnded || isStoppedAtPopup;
}
