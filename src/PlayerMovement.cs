using UnityEngine;

/// <summary>
/// Drives and steers the chariot, spends its energy, watches the road and handles Nitroats, nudges,
/// Veruta throws and the respawn point of the last arch passed.
/// </summary>
public class PlayerMovement : MonoBehaviour
{
    [SerializeField] private float minSpeed = 5f;
    [SerializeField] private float maxSpeed = 20f;
    [SerializeField] private float acceleration = 2f;
    [SerializeField] private float turnSpeed = 60f;
    [SerializeField] private float energyDrainRate = 1f;
    [SerializeField] private float roadCheckDistance = 5f;
    [SerializeField] private float nitroatsBoost = 15f;
    [SerializeField] private float nitroatsDuration = 3f;
    [SerializeField] private float nudgeDuration = 0.25f;
    [SerializeField] private GameObject verutaPrefab;
    [SerializeField] private float verutaSpeed = 30f;
    [SerializeField] private float verutaLifetime = 3f;
    [SerializeField] private AudioClip wheelRepairSound;
    [SerializeField] private HUDManager hudManager;

    private Rigidbody rb;
    private AudioSource audioSource;
    private float currentSpeed;
    private float currentEnergy;
    private bool isOffRoad;
    private float nitroatsTimer;
    private float nudgeTimer;
    private bool isRaceEnded;
    private float lastArchTime;
    private Vector3 lastArchPosition;
    private float lastArchYRotation;

    /// <summary>
    /// Without an UpgradeManager the max energy is 100, as AppleCollectible reads it.
    /// </summary>
    private float MaxEnergy => UpgradeManager.Instance != null ? UpgradeManager.Instance.GetEnergyValue() : 100f;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        audioSource = GetComponent<AudioSource>();
        // Set here because HUDManager.Start reads speed and energy, maybe before this Start.
        currentSpeed = minSpeed;
        currentEnergy = MaxEnergy;
        lastArchTime = Time.time;
    }

    private void Start()
    {
        if (hudManager == null) hudManager = FindFirstObjectByType<HUDManager>();
        if (rb == null) Debug.LogError("Rigidbody missing on PlayerMovement!");
        if (hudManager == null) Debug.LogError("HUDManager not found for PlayerMovement!");
        // Until an arch is passed, a revive returns the chariot to its start.
        lastArchPosition = transform.position;
        lastArchYRotation = transform.eulerAngles.y;
        GameEvents.OnRaceEnded += HandleRaceEnded;
    }

    private void OnDestroy()
    {
        GameEvents.OnRaceEnded -= HandleRaceEnded;
    }

    private void Update()
    {
        if (isRaceEnded) return;
        float dt = Time.deltaTime;
        float steer = (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D) ? 1f : 0f)
                    - (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A) ? 1f : 0f);
        transform.Rotate(0f, steer * turnSpeed * dt, 0f);

        nitroatsTimer = Mathf.Max(0f, nitroatsTimer - dt);
        nudgeTimer = Mathf.Max(0f, nudgeTimer - dt);
        currentEnergy = Mathf.Max(0f, currentEnergy - energyDrainRate * dt);
        // With no energy left the chariot is held to its min speed.
        currentSpeed = currentEnergy > 0f ? Mathf.MoveTowards(currentSpeed, maxSpeed, acceleration * dt) : minSpeed;

        bool offRoad = !CheckOnRoad();
        if (offRoad != isOffRoad)
        {
            isOffRoad = offRoad;
            GameEvents.RaiseOffRoadStatusChanged(isOffRoad);
        }
        GameEvents.RaiseSpeedChanged(DriveSpeed());
        GameEvents.RaiseEnergyChanged(currentEnergy);
    }

    /// <summary>
    /// During a nudge the velocity is left to the impulse that was just applied.
    /// </summary>
    private void FixedUpdate()
    {
        if (isRaceEnded || rb == null || nudgeTimer > 0f) return;
        rb.linearVelocity = transform.forward * DriveSpeed();
    }

    private float DriveSpeed() => IsNitroatsActive() && currentEnergy > 0f ? currentSpeed + nitroatsBoost : currentSpeed;

    private bool CheckOnRoad()
    {
        return Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit, roadCheckDistance, ~0)
            && hit.collider.CompareTag("Road");
    }

    private void HandleRaceEnded()
    {
        isRaceEnded = true;
        if (rb != null) rb.linearVelocity = Vector3.zero;
    }

    public float GetMinSpeed() => minSpeed;
    public float GetCurrentSpeed() => currentSpeed;
    public void SetCurrentSpeed(float speed) => currentSpeed = Mathf.Clamp(speed, minSpeed, maxSpeed);
    public float GetCurrentEnergy() => currentEnergy;
    public bool IsOffRoad() => isOffRoad;
    public bool IsNitroatsActive() => nitroatsTimer > 0f;

    public void AddEnergy(float amount)
    {
        currentEnergy = Mathf.Min(currentEnergy + amount, MaxEnergy);
        GameEvents.RaiseEnergyChanged(currentEnergy);
    }

    /// <summary>
    /// Fails off the road or while a boost is running.
    /// </summary>
    public bool ActivateNitroats()
    {
        if (isOffRoad || IsNitroatsActive()) return false;
        nitroatsTimer = nitroatsDuration;
        GameEvents.RaiseBoostMessage("Nitroats Used!");
        return true;
    }

    public void ApplyNudge()
    {
        nudgeTimer = nudgeDuration;
    }

    public void ThrowVeruta()
    {
        int count = PlayerPrefs.GetInt("VerutaCount", 3);
        if (count <= 0)
        {
            GameEvents.RaiseBoostMessage("No More Veruta!");
            return;
        }
        if (verutaPrefab == null)
        {
            Debug.LogError("Veruta prefab not assigned on PlayerMovement!");
            return;
        }
        count--;
        PlayerPrefs.SetInt("VerutaCount", count);
        PlayerPrefs.Save();
        if (hudManager != null) hudManager.UpdateVerutaText(count);

        // Spawned ahead of the chariot so it does not start inside the chariot's collider.
        GameObject veruta = Instantiate(verutaPrefab, transform.position + transform.forward * 2f, transform.rotation, null);
        Rigidbody verutaRb = veruta.GetComponent<Rigidbody>();
        if (verutaRb != null) verutaRb.linearVelocity = transform.forward * (verutaSpeed + DriveSpeed());
        Destroy(veruta, verutaLifetime);
        Debug.Log($"Veruta thrown, {count} left");
    }

    /// <summary>
    /// Scaled race time since the last arch, or since the start before any arch.
    /// </summary>
    public float GetTimeSinceLastArch() => Time.time - lastArchTime;

    public void UpdateLastArch(Vector3 position, float yRotation)
    {
        lastArchPosition = position;
        lastArchYRotation = yRotation;
        lastArchTime = Time.time;
    }

    public Vector3 GetLastArchPosition() => lastArchPosition;

    /// <summary>
    /// Called after HUDManager has moved the chariot to its last arch.
    /// </summary>
    public void ResetForRevive()
    {
        transform.rotation = Quaternion.Euler(0f, lastArchYRotation, 0f);
        if (rb != null) rb.linearVelocity = Vector3.zero;
        currentSpeed = minSpeed;
        currentEnergy = MaxEnergy;
        nitroatsTimer = 0f;
        nudgeTimer = 0f;
        isOffRoad = !CheckOnRoad();
        GameEvents.RaiseOffRoadStatusChanged(isOffRoad);
        GameEvents.RaiseSpeedChanged(currentSpeed);
        GameEvents.RaiseEnergyChanged(currentEnergy);
    }

    public void PlayWheelRepairSound()
    {
        if (audioSource != null && wheelRepairSound != null)
        {
            audioSource.PlayOneShot(wheelRepairSound);
        }
        else
        {
            Debug.LogWarning("AudioSource or WheelRepairSound not assigned on PlayerMovement!");
        }
    }
}
