/*
 * Makes a one-time trigger obstacle that reacts differently to the player and to an object tagged
 * Veruta. A player hit with Nitroats active does nothing. Any other player hit cuts speed, shoves
 * the rigidbody, costs chariot HP, awards Gravitas and plays a sound. A Veruta hit awards Gravitas
 * and destroys both objects. The hasBeenHit flag stops any further trigger on this pile from
 * applying effects again, including triggers that arrive before Destroy takes effect.
 */
using UnityEngine;

public class LogPile : MonoBehaviour {
    [SerializeField] private RaceManager raceManager;
    private GameManager gameManager;
    [SerializeField] private float sideNudgeForce = 500f;
    [SerializeField] private float forwardSlowFactor = 50f;
    [SerializeField] private AudioClip logPileHitSound;
    private MessagePoolManager poolManager;
    private bool hasBeenHit = false;
    /// <summary>
    /// Taken from the player at Start so the hit sound plays from the player, which keeps sounding
    /// after this pile is destroyed.
    /// </summary>
    private AudioSource playerAudioSource;

    private void Start() {
        gameManager = FindFirstObjectByType<GameManager>();
        poolManager = FindFirstObjectByType<MessagePoolManager>();
        PlayerMovement player = FindFirstObjectByType<PlayerMovement>();
        if (player != null) {
            playerAudioSource = player.GetComponent<AudioSource>();
        }
    }

    private void OnTriggerEnter(Collider other) {
        if (other.CompareTag("Player") && !hasBeenHit) {
            // Set before the Nitroats check, so a pile passed under Nitroats stays in the scene
            // but reacts to nothing afterward.
            hasBeenHit = true;
            PlayerMovement player = other.GetComponent<PlayerMovement>();
            Rigidbody playerRb = other.GetComponent<Rigidbody>();
            if (player != null && playerRb != null) {
                // Check if Nitroats are active
                if (player.IsNitroatsActive()) {
                    return; // Skip all penalties if Nitroats are active
                }

                // Immediate speed reduction
                float currentSpeed = player.GetCurrentSpeed();
                // Example: at speed 12 with a minimum of 8, 12 - 5 = 7 is raised back to 8.
                float newSpeed = Mathf.Max(player.GetMinSpeed(), currentSpeed - 5f); // Subtract a fixed 5
                player.SetCurrentSpeed(newSpeed);

                // Local-space nudge: force sideways while slowing down
                Vector3 nudgeRight = Vector3.Cross(player.transform.forward, Vector3.up).normalized;
                float xDirection = Random.Range(0, 2) == 0 ? 1f : -1f; // Random left or right
                Vector3 nudgeForce = nudgeRight * xDirection * sideNudgeForce - (player.transform.forward * forwardSlowFactor);
                // Impulse mode applies the whole shove at once. With the defaults, that is 500
                // along the side axis and 50 backward.
                playerRb.AddForce(nudgeForce, ForceMode.Impulse);
                player.ApplyNudge();

                // Reduce HP, add Gravitas, and set no recovery
                if (raceManager != null) {
                    raceManager.ReduceChariotHP(25, true); // Enable noRecoveryAfterPenalty
                    gameManager.AddAirborneGravitas(50);
                } else {
                    Debug.LogError("raceManager is null - cannot reduce HP!");
                }
                if (playerAudioSource != null && logPileHitSound != null) {
                    playerAudioSource.PlayOneShot(logPileHitSound);
                } else {
                    Debug.LogError("Player AudioSource or LogPileHitSound not assigned!");
                }

                Destroy(gameObject);
            } else {
                Debug.LogError($"Player components missing - PlayerMovement: {player != null}, Rigidbody: {playerRb != null}");
            }
        } else if (other.CompareTag("Veruta") && !hasBeenHit) {
            hasBeenHit = true;
            Debug.Log("Veruta hit LogPile - awarding Gravitas");
            if (gameManager != null) {
                gameManager.AddAirborneGravitas(50);
            } else {
                Debug.LogError("gameManager is null - cannot award Gravitas!");
            }
            if (playerAudioSource != null && logPileHitSound != null) {
                playerAudioSource.PlayOneShot(logPileHitSound);
            } else {
                Debug.LogError("Player AudioSource or LogPileHitSound not assigned for Veruta hit!");
            }
            Destroy(gameObject);
            // The Veruta is destroyed as well, so the thrown object is used up by the pile it
            // hits.
            Destroy(other.gameObject);
        }
    }
}
