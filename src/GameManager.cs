/*
 * Keeps the Gravitas score as a lifetime total saved in PlayerPrefs under "TotalGravitas" and a
 * per-run count that restarts at zero. The Add methods update both counts, save, show a pooled
 * floating text near the player that fades and goes back to the pool, then broadcast the run count
 * through GameEvents. Start fills missing references from the scene and subscribes to the race-end
 * event. When the race ends, running fades are stopped and active texts are returned to the pool.
 * A static instance field makes any second GameManager destroy itself.
 */
using UnityEngine;
using TMPro;
using System.Collections;

public class GameManager : MonoBehaviour
{
    private int totalGravitas;
    private int runGravitas;
    [SerializeField] private Transform playerTransform;
    [SerializeField] private RaceManager raceManager;
    private const float DISPLAY_DURATION = 2f;
    private MessagePoolManager poolManager;
    private bool isRaceEnded;
    private AudioSource playerAudioSource;
    private static GameManager instance;

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        // Loaded in Awake so the saved total is in place before other components' Start or trigger
        // code calls the Add methods.
        totalGravitas = PlayerPrefs.GetInt("TotalGravitas", 0);
        runGravitas = 0;
    }

    private void Start()
    {
        if (playerTransform == null)
        {
            playerTransform = FindFirstObjectByType<PlayerMovement>().transform;
        }
        poolManager = FindFirstObjectByType<MessagePoolManager>();
        if (raceManager == null)
        {
            raceManager = FindFirstObjectByType<RaceManager>();
        }
        var player = FindFirstObjectByType<PlayerMovement>();
        if (player != null)
        {
            playerAudioSource = player.GetComponent<AudioSource>();
        }
        if (playerTransform == null || poolManager == null || raceManager == null)
        {
            Debug.LogError("GameManager missing references!");
        }
        if (playerAudioSource == null)
        {
            Debug.LogError("Player AudioSource not found!");
        }
        // Publishes the zeroed run count so listeners start from 0.
        GameEvents.RaiseGravitasChanged(runGravitas);
        GameEvents.OnRaceEnded += HandleRaceEnded;
    }

    private void OnDestroy()
    {
        GameEvents.OnRaceEnded -= HandleRaceEnded;
    }

    /// <summary>
    /// Every call writes PlayerPrefs to disk. The popup is skipped once isRaceEnded is set, either
    /// by HandleRaceEnded or by AddArchGravitas.
    /// </summary>
    public void AddGravitas(int amount)
    {
        totalGravitas += amount;
        runGravitas += amount;
        PlayerPrefs.SetInt("TotalGravitas", totalGravitas);
        PlayerPrefs.Save();

        if (!isRaceEnded)
        {
            DisplayGravitasFeedback($"+{amount} Gravitas", Color.green, 0);
        }
        GameEvents.RaiseGravitasChanged(runGravitas);
    }

    /// <summary>
    /// Unlike AddGravitas, this shows the popup even after the race has ended.
    /// </summary>
    public void AddAirborneGravitas(int amount)
    {
        totalGravitas += amount;
        runGravitas += amount;
        PlayerPrefs.SetInt("TotalGravitas", totalGravitas);
        PlayerPrefs.Save();
        DisplayGravitasFeedback($"+{amount} Gravitas", Color.green, 0);
        GameEvents.RaiseGravitasChanged(runGravitas);
    }

    public void AddArchGravitas(int baseGravitas, float timeSinceLastArch, AudioClip sound = null)
    {
        // An exact zero gives the full base. Otherwise one point is lost per second, floored, with
        // a minimum of 10. Example: base 50 at 12.7 s gives floor(37.3) = 37, and at 45 s gives 5,
        // which is raised to 10.
        int gravitasGained = timeSinceLastArch == 0 ? baseGravitas : Mathf.Max(10, Mathf.FloorToInt(baseGravitas - timeSinceLastArch * 1));
        totalGravitas += gravitasGained;
        runGravitas += gravitasGained;
        PlayerPrefs.SetInt("TotalGravitas", totalGravitas);
        PlayerPrefs.Save();

        // Re-reads the race state so an arch passed after the finish still scores but shows no
        // popup and plays no sound.
        isRaceEnded = raceManager != null && raceManager.IsRaceEnded();

        if (!isRaceEnded)
        {
            DisplayGravitasFeedback($"+{gravitasGained} Gravitas", Color.green, 0);
            if (playerAudioSource != null && sound != null)
            {
                playerAudioSource.PlayOneShot(sound);
            }
            else
            {
                Debug.LogWarning("No AudioSource or sound assigned for arch pass!");
            }
        }
        GameEvents.RaiseGravitasChanged(runGravitas);
    }

    /// <summary>
    /// Same formula as AddArchGravitas, but it changes no state.
    /// </summary>
    public int GetCurrentArchGravitas(int baseGravitas, float timeSinceLastArch)
    {
        return timeSinceLastArch == 0 ? baseGravitas : Mathf.Max(10, Mathf.FloorToInt(baseGravitas - timeSinceLastArch * 1));
    }

    private void DisplayGravitasFeedback(string text, Color color, float yOffset)
    {
        if (playerTransform == null || poolManager == null) return;
        var feedback = poolManager.GetGravitasText();
        feedback.text = text;
        feedback.color = color;
        // The popup is anchored 3 units above the player and converted to screen pixels with
        // Camera.main.
        Vector3 playerScreenPos = Camera.main.WorldToScreenPoint(playerTransform.position + Vector3.up * 3);
        // Green texts get up to ±30 px of horizontal jitter and ±20 px of vertical jitter around
        // yOffset, so popups that overlap spread apart. Other colours are placed exactly.
        float randomX = color == Color.green ? UnityEngine.Random.Range(-30f, 30f) : 0;
        float randomY = color == Color.green ? yOffset + UnityEngine.Random.Range(-20f, 20f) : yOffset;
        feedback.rectTransform.position = playerScreenPos + new Vector3(randomX, randomY, 0);
        StartCoroutine(FadeAndReturn(feedback, DISPLAY_DURATION));
    }

    private IEnumerator FadeAndReturn(TMP_Text text, float duration)
    {
        float elapsed = 0;
        while (elapsed < duration)
        {
            // Unscaled time makes the fade last 2 real seconds even when Time.timeScale is slowed
            // or 0.
            elapsed += Time.unscaledDeltaTime;
            text.alpha = Mathf.Lerp(1, 0, elapsed / duration);
            yield return null;
        }
        // On the last frame elapsed is at least duration, so Lerp leaves alpha at 0 before the
        // text is returned.
        poolManager.ReturnText(text);
    }

    private void HandleRaceEnded()
    {
        isRaceEnded = true;
        // The fades stop here, so a text returned below is not returned again while a later
        // popup uses it.
        StopAllCoroutines();
        if (poolManager != null)
        {
            foreach (var text in poolManager.GetGravitasPool())
            {
                // Only active texts are returned; inactive pool entries are left as they are.
                if (text.gameObject.activeSelf)
                {
                    poolManager.ReturnText(text);
                }
            }
        }
    }

    public int GetTotalGravitas() => totalGravitas;
    public int GetRunGravitas() => runGravitas;
    public MessagePoolManager GetMessagePoolManager() => poolManager;
}
