/*
 * Turns three key presses into game actions each frame: R and N call into the HUD manager, and
 * Space calls into player movement. Start fills any collaborator left unset in the Inspector by
 * searching the scene. Update ignores every key while the pause manager reports paused or the HUD
 * shows its revive popup. Each key keeps its own last-use time, so a press counts only once the
 * cooldown has passed since that key last fired.
 */
using UnityEngine;

public class InputManager : MonoBehaviour {
    [SerializeField] private HUDManager hudManager;
    [SerializeField] private PlayerMovement playerMovement;
    [SerializeField] private PauseManager pauseManager;
    /// <summary>
    /// Holds the first instance that ran Awake; later duplicates destroy only this component, not
    /// their GameObject.
    /// </summary>
    private static InputManager instance;

    /// <summary>
    /// Seconds between accepted presses of the same key. The last-use times start at -1, so an
    /// early first press passes: for example, 0.2 &gt;= -1 + 0.5.
    /// </summary>
    private float inputCooldown = 0.5f;
    private float lastRInputTime = -1f;
    private float lastNInputTime = -1f;
    private float lastSpaceInputTime = -1f;
    private bool isProcessingInput = false;
    private int frameCount = 0;

    private void Awake() {
        if (instance != null && instance != this) {
            Debug.LogWarning($"Duplicate InputManager on {gameObject.name}, destroying this instance.");
            Destroy(this);
            return;
        }
        instance = this;
    }

    private void Start() {
        if (hudManager == null) {
            hudManager = FindFirstObjectByType<HUDManager>();
        }
        if (playerMovement == null) {
            playerMovement = FindFirstObjectByType<PlayerMovement>();
        }
        if (pauseManager == null) {
            pauseManager = FindFirstObjectByType<PauseManager>();
        }
        if (hudManager == null) {
            Debug.LogError("HUDManager not found!");
        }
        if (playerMovement == null) {
            Debug.LogError("PlayerMovement not found!");
        }
        if (pauseManager == null) {
            Debug.LogError("PauseManager not found!");
        }
    }

    private void Update() {
        frameCount++;

        if (pauseManager != null && pauseManager.IsPaused()) {
            return;
        }

        if (hudManager != null && hudManager.IsRevivePopupActive()) {
            return;
        }

        if (isProcessingInput) return;
        isProcessingInput = true;

        try {
            // Unscaled time ignores Time.timeScale, so the cooldown runs on real seconds even when
            // the time scale is changed.
            if (Input.GetKeyDown(KeyCode.R) && Time.unscaledTime >= lastRInputTime + inputCooldown) {
                hudManager.UseWheel();
                lastRInputTime = Time.unscaledTime;
            }

            if (Input.GetKeyDown(KeyCode.N) && Time.unscaledTime >= lastNInputTime + inputCooldown) {
                hudManager.UseNitroats();
                lastNInputTime = Time.unscaledTime;
            }

            if (Input.GetKeyDown(KeyCode.Space) && Time.unscaledTime >= lastSpaceInputTime + inputCooldown) {
                playerMovement.ThrowVeruta();
                lastSpaceInputTime = Time.unscaledTime;
            }
        } finally {
            isProcessingInput = false;
        }
    }

    private void OnDestroy() {
        // Clears the static slot only when it points at this instance, so destroying a duplicate
        // leaves the live one registered.
        if (instance == this) {
            instance = null;
        }
    }
}
