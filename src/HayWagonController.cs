/*
 * Moves a physics wagon back and forth along a waypoint list over terrain and hurts the player on
 * contact. Start places it on the terrain at waypoint 0 facing waypoint 1, starts the horse
 * animations and sound, and subscribes to chariot HP changes. Each FixedUpdate steers the
 * rigidbody toward the current waypoint and lifts it to the highest terrain sampled just ahead.
 * Reaching either end reverses direction after a pause of turnDelay seconds. Collisions destroy
 * log piles and damage and shove the player unless Nitroats is active. The sound stops when HP
 * reaches zero and resumes through OnPlayerRevive.
 */
using UnityEngine;

public class HayWagonController : MonoBehaviour
{
    [SerializeField] private Terrain terrain;
    [SerializeField] private Transform[] waypoints;
    [SerializeField] private float speed = 7.5f;
    [SerializeField] private float turnSpeed = 25f;
    [SerializeField] private float waypointDistance = 1f;
    [SerializeField] private float turnDelay = 0.5f;
    [SerializeField] private Animator[] horseAnimators;
    [SerializeField] private AudioSource wagonSound;
    [SerializeField] private AudioClip wagonHitSound;
    /// <summary>
    /// Truncated to an int when applied, so 25.9 would deal 25.
    /// </summary>
    [SerializeField] private float damageAmount = 25f;
    /// <summary>
    /// Sideways impulse strength. slowFactor is the impulse applied against the player's forward
    /// direction.
    /// </summary>
    [SerializeField] private float bounceForce = 500f;
    [SerializeField] private float slowFactor = 50f;

    private Rigidbody rb;
    // Starts at 1: Start places the wagon on waypoint 0 and faces it toward waypoint 1.
    private int currentWaypointIndex = 1;
    private bool movingForward = true;
    /// <summary>
    /// Counts down in fixed steps after a turnaround. While it is positive, the wagon does not
    /// move.
    /// </summary>
    private float turnTimer;
    private RaceManager raceManager;
    private PlayerMovement playerMovement;

    private void Start()
    {
        rb = GetComponent<Rigidbody>();
        if (rb == null)
        {
            Debug.LogError("Rigidbody missing on HayWagon!");
        }

        if (terrain == null)
        {
            Debug.LogError("Terrain not assigned to HayWagon!");
        }

        if (waypoints.Length < 2)
        {
            Debug.LogError("Need at least 2 waypoints for HayWagon!");
        }

        if (horseAnimators.Length == 0)
        {
            Debug.LogWarning("No horse Animators assigned—animations won’t play!");
        }

        if (wagonSound == null)
        {
            Debug.LogWarning("No AudioSource assigned—wagon sound won’t play!");
        }

        if (wagonHitSound == null)
        {
            Debug.LogWarning("WagonHitSound AudioClip not assigned!");
        }

        raceManager = FindFirstObjectByType<RaceManager>();
        playerMovement = FindFirstObjectByType<PlayerMovement>();
        if (raceManager == null)
        {
            Debug.LogError("RaceManager not found!");
        }
        if (playerMovement == null)
        {
            Debug.LogError("PlayerMovement not found!");
        }

        Vector3 startPos = waypoints[0].position;
        // SampleHeight is relative to the terrain, so the terrain's world y is added, and the
        // wagon is placed 0.5 above the surface.
        float height = terrain.SampleHeight(startPos) + terrain.transform.position.y;
        transform.position = new Vector3(startPos.x, height + 0.5f, startPos.z);
        rb.isKinematic = false;
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
        rb.constraints = RigidbodyConstraints.None;
        
        // Waypoint 1 is flattened to the wagon's height, so the initial facing is level.
        Vector3 initialDir = (new Vector3(waypoints[1].position.x, transform.position.y, waypoints[1].position.z) - transform.position).normalized;
        transform.rotation = Quaternion.LookRotation(initialDir, Vector3.up);

        foreach (Animator animator in horseAnimators)
        {
            if (animator != null)
            {
                animator.Play("Trot");
                animator.speed = 1f;
            }
        }

        if (wagonSound != null)
        {
            wagonSound.Play();
        }

        GameEvents.OnChariotHPChanged += HandleChariotHPChanged;
    }

    private void OnDestroy()
    {
        GameEvents.OnChariotHPChanged -= HandleChariotHPChanged;
    }

    private void FixedUpdate()
    {
        if (turnTimer > 0)
        {
            turnTimer -= Time.fixedDeltaTime;
            // Returning here skips movement entirely, holding the wagon still at an end of the
            // path.
            return;
        }

        MoveWagon();
    }

    private void MoveWagon()
    {
        // The target is flattened to the current height, so the direction stays horizontal. Height
        // is handled separately below.
        Vector3 targetPos = new Vector3(waypoints[currentWaypointIndex].position.x, transform.position.y, waypoints[currentWaypointIndex].position.z);
        Vector3 direction = (targetPos - transform.position).normalized;

        Vector3 movement = direction * speed * Time.fixedDeltaTime;

        Quaternion targetRotation = Quaternion.LookRotation(direction, Vector3.up);
        // Keeps only the yaw. With fixedDeltaTime 0.02 and turnSpeed 25, the Slerp factor is 0.5,
        // so each step closes half the remaining turn.
        Quaternion flatRotation = Quaternion.Euler(0, targetRotation.eulerAngles.y, 0);
        rb.MoveRotation(Quaternion.Slerp(rb.rotation, flatRotation, Time.fixedDeltaTime * turnSpeed));

        Vector3 nextPos = rb.position + movement;
        Vector3 halfwayPos = rb.position + movement * 0.5f;
        // Terrain is sampled at the current, halfway, next and one-step-further points. The
        // highest value plus 0.5 lets the wagon climb a bump before reaching it.
        Vector3 predictedPos = nextPos + direction * speed * Time.fixedDeltaTime;

        float currentHeight = terrain.SampleHeight(rb.position) + terrain.transform.position.y;
        float centerHeight = terrain.SampleHeight(halfwayPos) + terrain.transform.position.y;
        float frontHeight = terrain.SampleHeight(nextPos) + terrain.transform.position.y;
        float predictedHeight = terrain.SampleHeight(predictedPos) + terrain.transform.position.y;
        float maxHeight = Mathf.Max(currentHeight, centerHeight, frontHeight, predictedHeight) + 0.5f;

        // Eases the height rather than snapping it. At 0.02 s per step the factor is 0.1, covering
        // a tenth of the gap per step.
        nextPos.y = Mathf.Lerp(rb.position.y, maxHeight, Time.fixedDeltaTime * 5f);

        rb.MovePosition(nextPos);

        // Arrival ignores height and uses only horizontal distance against waypointDistance.
        if (Vector3.Distance(new Vector3(rb.position.x, 0, rb.position.z), new Vector3(targetPos.x, 0, targetPos.z)) < waypointDistance)
        {
            if (movingForward)
            {
                currentWaypointIndex++;
                if (currentWaypointIndex >= waypoints.Length)
                {
                    movingForward = false;
                    // After passing the last waypoint, the wagon heads back toward the one before
                    // it, for example index 3 of 5 waypoints. Zeroing the velocity clears physics
                    // drift during the pause.
                    currentWaypointIndex = waypoints.Length - 2;
                    turnTimer = turnDelay;
                    rb.linearVelocity = Vector3.zero;
                }
            }
            else
            {
                currentWaypointIndex--;
                if (currentWaypointIndex < 0)
                {
                    movingForward = true;
                    // Mirrors the start: after reaching waypoint 0, the wagon heads to waypoint 1
                    // again.
                    currentWaypointIndex = 1;
                    turnTimer = turnDelay;
                    rb.linearVelocity = Vector3.zero;
                }
            }
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("LogPile"))
        {
            Destroy(collision.gameObject);
            return;
        }

        if (collision.gameObject.CompareTag("Player"))
        {
            PlayerMovement player = collision.gameObject.GetComponent<PlayerMovement>();
            Rigidbody playerRb = collision.gameObject.GetComponent<Rigidbody>();
            if (player != null && playerRb != null)
            {
                // During Nitroats the hit causes no damage, push or sound.
                if (player.IsNitroatsActive())
                {
                    Debug.Log("Player hit HayWagon during Nitroats - no damage applied");
                    return;
                }

                Debug.Log("Player hit HayWagon - applying damage and bounce");
                if (raceManager != null)
                {
                    raceManager.ReduceChariotHP((int)damageAmount, true);
                }

                Vector3 sideDir = Vector3.Cross(player.transform.forward, Vector3.up).normalized;
                float side = Random.Range(0, 2) == 0 ? 1 : -1;
                // Sideways on a random side, minus a backward share. For example, 500 along the
                // perpendicular and −50 along the player's forward direction.
                Vector3 forceDirection = sideDir * side * bounceForce - player.transform.forward * slowFactor;
                playerRb.AddForce(forceDirection, ForceMode.Impulse);

                player.ApplyNudge();

                AudioSource playerSource = player.GetComponent<AudioSource>();
                if (playerSource != null && wagonHitSound != null)
                {
                    playerSource.PlayOneShot(wagonHitSound);
                }
                else
                {
                    Debug.LogWarning("Player AudioSource or WagonHitSound not found!");
                }
            }
        }
    }

    private void HandleChariotHPChanged(int hp)
    {
        // HP at or below zero stops the wagon sound. OnPlayerRevive restarts it.
        if (hp <= 0 && wagonSound != null && wagonSound.isPlaying)
        {
            wagonSound.Stop();
        }
    }

    public void OnPlayerRevive()
    {
        if (wagonSound != null && !wagonSound.isPlaying)
        {
            wagonSound.Play();
        }
    }

    public float GetCurrentSpeed()
    {
        // Reports the rigidbody's velocity magnitude, which is 0 right after each turnaround.
        return rb.linearVelocity.magnitude;
    }
}
