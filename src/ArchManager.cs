using UnityEngine;

/// <summary>
/// Keeps the number of the next arch to pass, awards arch Gravitas and finishes the race at the
/// exit arch (number 0).
/// </summary>
public class ArchManager : MonoBehaviour
{
    [SerializeField] private RaceManager raceManager;
    [SerializeField] private GameManager gameManager;
    [SerializeField] private PlayerMovement playerMovement;

    private int currentArchIndex = 1;

    private void Start()
    {
        if (raceManager == null) raceManager = FindFirstObjectByType<RaceManager>();
        if (gameManager == null) gameManager = FindFirstObjectByType<GameManager>();
        if (playerMovement == null) playerMovement = FindFirstObjectByType<PlayerMovement>();
        if (raceManager == null || gameManager == null || playerMovement == null)
        {
            Debug.LogError("ArchManager missing references!");
        }
    }

    public int GetCurrentArchIndex() => currentArchIndex;

    /// <summary>
    /// Called by ArchController before it updates the player's last arch, so the award uses the
    /// time since the previous one.
    /// </summary>
    public void OnArchPassed(ArchController arch, int archNumber, int gravitasReward, AudioClip sound)
    {
        if (archNumber == 0)
        {
            Debug.Log("Exit arch passed - finishing the race");
            raceManager.FinishRace();
            return;
        }
        gameManager.AddArchGravitas(gravitasReward, playerMovement.GetTimeSinceLastArch(), sound);
        currentArchIndex = archNumber + 1;
    }
}
