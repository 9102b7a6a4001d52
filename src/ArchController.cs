/*
 * Drives one arch checkpoint. Start finds an AwardText label and a respawn point, falling back to
 * the arch's own transform. While ArchManager reports this arch as current, Update shows a reward
 * that GameManager recomputes each frame from the base reward and the player's time since the last
 * arch, and it hides the label once the arch is passed. The first Player trigger entry marks the
 * arch passed, reports it to ArchManager and stores the respawn position and player yaw on
 * PlayerMovement. Arch number 0 shows no reward text.
 */
using UnityEngine;
using TMPro;

public class ArchController : MonoBehaviour
{
    [SerializeField] protected int archNumber;
    [SerializeField] protected int gravitasReward = 50;
    [SerializeField] protected HUDManager hudManager;
    [SerializeField] protected ArchManager archManager;
    [SerializeField] private PlayerMovement playerMovement;
    [SerializeField] private Transform spawnPoint; // Assign custom respawn point here
    [SerializeField] protected AudioClip archPassSound; // Optional sound for passing this arch

    /// <summary>
    /// Set on the first player entry and never reset in this class, so each arch is reported once.
    /// </summary>
    protected bool hasBeenPassed = false;
    private TextMeshPro awardText;

    void Start()
    {
        awardText = transform.Find("AwardText")?.GetComponent<TextMeshPro>();
        if (awardText != null)
        {
            // Arch 0 gets a blank label; others show the base reward, such as "+50", until Update
            // replaces it.
            awardText.text = archNumber == 0 ? "" : $"+{GetGravitasReward()}";
        }
        else if (archNumber != 0) // Warn only if not the exit arch
        {
            Debug.LogWarning($"AwardText not found on Arch {archNumber} at {transform.position}");
        }

        // Validate SpawnPoint
        if (spawnPoint == null)
        {
            spawnPoint = transform.Find("SpawnPoint");
            if (spawnPoint == null)
            {
                Debug.LogWarning($"No SpawnPoint assigned or found for Arch {archNumber}—using arch position.");
                // Falling back to the arch's transform keeps spawnPoint non-null for later reads.
                spawnPoint = transform;
            }
            else
            {
                // Optional: Warn if any inactive "SpawnPoint" objects exist
                Transform[] allChildren = GetComponentsInChildren<Transform>(true); // Including inactive
                // The search includes inactive children and the arch's own transform, which is
                // counted if it is also named SpawnPoint.
                int count = 0;
                foreach (Transform child in allChildren)
                {
                    if (child.name == "SpawnPoint") count++;
                }
                if (count > 1)
                {
                    Debug.LogWarning($"Arch {archNumber} has {count} 'SpawnPoint' objects—using first found at {spawnPoint.position}");
                }
            }
        }
    }

    void Update()
    {
        if (awardText != null && playerMovement != null && archManager != null && archNumber != 0)
        {
            int activeIndex = archManager.GetCurrentArchIndex();
            // Once passed, the label is hidden and no reward is computed again.
            if (hasBeenPassed)
            {
                awardText.gameObject.SetActive(false);
                return;
            }
            if (activeIndex == archNumber)
            {
                // FindFirstObjectByType searches the scene every frame while this arch is the
                // current one.
                GameManager gm = FindFirstObjectByType<GameManager>();
                if (gm != null)
                {
                    float timeSinceLastArch = playerMovement.GetTimeSinceLastArch();
                    // The shown reward depends on the base reward and the elapsed time; the
                    // formula belongs to GameManager.
                    int currentReward = gm.GetCurrentArchGravitas(GetGravitasReward(), timeSinceLastArch);
                    awardText.text = $"+{currentReward}";
                }
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") && !hasBeenPassed)
        {
            // Set before the calls below, so a second trigger entry cannot report the arch twice.
            hasBeenPassed = true;
            Debug.Log($"Trigger entered for Arch {archNumber}");
            archManager.OnArchPassed(this, archNumber, GetGravitasReward(), archPassSound);
            Vector3 respawnPos = spawnPoint != null ? spawnPoint.position : transform.position;
            // The respawn facing copies the player's yaw on entry, not the arch's rotation.
            float respawnYRot = other.transform.eulerAngles.y;
            playerMovement.UpdateLastArch(respawnPos, respawnYRot);
            Debug.Log($"Last arch position updated to: {respawnPos}, YRot: {respawnYRot}");
        }
    }

    public int GetArchNumber()
    {
        return archNumber;
    }

    /// <summary>
    /// Virtual so a subclass can change the reward; the label, Update and ArchManager all read it
    /// through this method.
    /// </summary>
    public virtual int GetGravitasReward()
    {
        return gravitasReward;
    }

    /// <summary>
    /// Runs in the editor when values change and only logs warnings; nothing is assigned here.
    /// </summary>
    private void OnValidate()
    {
        if (spawnPoint == null)
        {
            Debug.LogWarning($"SpawnPoint not set for Arch {archNumber} on {gameObject.name}. Using transform.position instead.");
        }
        if (archPassSound == null)
        {
            Debug.LogWarning($"ArchPassSound not set for Arch {archNumber} on {gameObject.name}. No sound will play!");
        }
    }
}
