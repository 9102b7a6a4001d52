/*
 * Runs a pause menu with a second confirmation panel for leaving to the main menu. Escape and
 * TogglePause switch between paused and running by setting isPaused, the global time scale and the
 * panels' visibility. The main menu button swaps the pause panel for the confirmation panel, and
 * Cancel swaps back. Confirm restores normal time before loading the MainMenu scene. InputManager
 * reads IsPaused to hold off its own input.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class PauseManager : MonoBehaviour {
    [SerializeField] private GameObject pausePanel;
    [SerializeField] private Button resumeButton;
    [SerializeField] private Button mainMenuButton;
    [SerializeField] private TMP_Text pauseTitleText;
    [SerializeField] private GameObject confirmationPanel;
    [SerializeField] private TMP_Text warningText;
    [SerializeField] private Button cancelButton;
    [SerializeField] private Button confirmButton;
    /// <summary>
    /// Tracks the menu state apart from Time.timeScale. ConfirmExit also resets the time scale
    /// without touching this flag.
    /// </summary>
    private bool isPaused = false;

    private void Start() {
        if (pausePanel != null) {
            pausePanel.SetActive(false);
        }
        if (confirmationPanel != null) {
            confirmationPanel.SetActive(false);
        }

        if (pauseTitleText != null) {
            pauseTitleText.text = "Paused";
        }
        if (warningText != null) {
            warningText.text = "Warning: All progress will be lost if you return to the main menu.";
        }

        if (resumeButton != null) {
            // Listeners are attached once in Start, so the buttons do nothing before Start runs.
            resumeButton.onClick.AddListener(ResumeGame);
        }
        if (mainMenuButton != null) {
            mainMenuButton.onClick.AddListener(ShowConfirmation);
        }
        if (cancelButton != null) {
            cancelButton.onClick.AddListener(CancelExit);
        }
        if (confirmButton != null) {
            confirmButton.onClick.AddListener(ConfirmExit);
        }
    }

    private void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (isPaused) {
                // With the confirmation open, Escape acts like Cancel and returns to the pause
                // panel, so resuming from there takes two presses.
                if (confirmationPanel != null && confirmationPanel.activeSelf) {
                    CancelExit();
                } else {
                    ResumeGame();
                }
            } else {
                PauseGame();
            }
        }
    }

    public void PauseGame() {
        isPaused = true;
        // A time scale of 0 halts scaled time and physics steps, but Update still runs, so Escape
        // keeps working while paused.
        Time.timeScale = 0f;
        if (pausePanel != null) {
            pausePanel.SetActive(true);
        }
    }

    public void ResumeGame() {
        isPaused = false;
        Time.timeScale = 1f;
        if (pausePanel != null) {
            pausePanel.SetActive(false);
        }
        // Both panels are hidden, so resuming from either menu state leaves no panel open.
        if (confirmationPanel != null) {
            confirmationPanel.SetActive(false);
        }
    }

    public void TogglePause() {
        if (isPaused) {
            ResumeGame();
        } else {
            PauseGame();
        }
    }

    private void ShowConfirmation() {
        if (confirmationPanel != null) {
            confirmationPanel.SetActive(true);
        }
        if (pausePanel != null) {
            pausePanel.SetActive(false);
        }
    }

    private void CancelExit() {
        if (confirmationPanel != null) {
            confirmationPanel.SetActive(false);
        }
        if (pausePanel != null) {
            pausePanel.SetActive(true);
        }
    }

    private void ConfirmExit() {
        // Time scale is global and carries into the next scene, so it is set back to 1 before
        // loading; otherwise the menu would start frozen.
        Time.timeScale = 1f;
        SceneManager.LoadScene("MainMenu");
    }

    public bool IsPaused() {
        return isPaused;
    }
}
