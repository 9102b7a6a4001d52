/*
 * A collectible that spins about its own up axis. When an object tagged "Player" enters its
 * trigger, it plays a sound on the player's AudioSource, credits gravitasReward through
 * GameManager.AddGravitas, raises a boost message and destroys itself. Start finds the player and
 * GameManager in the scene and writes the reward onto a child TextMeshPro label, so the label and
 * the award come from one value.
 */
using UnityEngine;
using TMPro;

public class GravitasCache : MonoBehaviour
{
    [SerializeField] private int gravitasReward = 100;
    [SerializeField] private float rotationSpeed = 90f;
    [SerializeField] private Transform textMeshProTransform;
    [SerializeField] private AudioClip gravitasSound; // Assign in Inspector

    private PlayerMovement playerMovement;
    private HUDManager hudManager;
    private GameManager gameManager;
    private AudioSource playerAudioSource;
    private bool isCollected;

    private void Start()
    {
        playerMovement = FindFirstObjectByType<PlayerMovement>();
        hudManager = FindFirstObjectByType<HUDManager>();
        gameManager = FindFirstObjectByType<GameManager>();
        // The null-conditional leaves the audio source null instead of throwing when no player is
        // found; the checks below log that case.
        playerAudioSource = playerMovement?.GetComponent<AudioSource>();

        if (playerMovement == null) Debug.LogError("PlayerMovement not found for GravitasCache!");
        if (hudManager == null) Debug.LogError("HUDManager not found for GravitasCache!");
        if (gameManager == null) Debug.LogError("GameManager not found for GravitasCache!");
        if (playerAudioSource == null) Debug.LogError("Player AudioSource not found for GravitasCache!");
        if (textMeshProTransform == null) Debug.LogWarning("TextMeshPro Transform not assigned for GravitasCache!");
        if (gravitasSound == null) Debug.LogWarning("GravitasSound not assigned—sound won’t play!");

        if (textMeshProTransform != null)
        {
            TextMeshPro textMesh = textMeshProTransform.GetComponent<TextMeshPro>();
            if (textMesh != null)
            {
                // The label shows the serialized reward, e.g. "+100 Gravitas" with the default
                // value.
                textMesh.text = $"+{gravitasReward} Gravitas";
            }
        }
    }

    private void Update()
    {
        // Scaling by deltaTime keeps the spin at rotationSpeed degrees per second whatever the
        // frame rate; the default 90 is a quarter turn per second.
        transform.Rotate(0, rotationSpeed * Time.deltaTime, 0, Space.Self);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") && !isCollected)
        {
            isCollected = true;
            Debug.Log("Player collected GravitasCache");
            if (playerAudioSource != null && gravitasSound != null)
            {
                Debug.Log("Playing Gravitas sound for GravitasCache collection");
                playerAudioSource.PlayOneShot(gravitasSound);
            }
            else
            {
                Debug.LogWarning("Player AudioSource or GravitasSound not assigned for GravitasCache!");
            }
            if (gameManager != null)
            {
                // GameManager also shows its own popup unless the race has ended. The boost
                // message below is raised even without a GameManager.
                gameManager.AddGravitas(gravitasReward);
            }
            GameEvents.RaiseBoostMessage($"+{gravitasReward} Gravitas");
            // Destroy is deferred to the end of the frame; isCollected keeps a second trigger
            // contact before then from awarding twice.
            Destroy(gameObject);
        }
    }
}
