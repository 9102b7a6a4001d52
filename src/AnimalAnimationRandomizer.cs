/*
 * Makes the attached Animator wander through a list of named states at random intervals. Start
 * checks for an Animator and at least one state name, cross-fades into a random state and
 * schedules the first decision. Update waits until Time.time reaches the scheduled time, then
 * MakeDecision either keeps the current state or cross-fades to a different one, and a new wait is
 * drawn. currentState carries the last played name between calls, so a switch avoids repeating it.
 */
using UnityEngine;

public class AnimalAnimationRandomizer : MonoBehaviour
{
    [Header("Animation States")]
    [Tooltip("List of animation state names the animal can randomly play")]
    [SerializeField] private string[] animationStates = { "Idle", "Walk", "Run", "Eat", "LookAround" };

    [Header("Behavior")]
    [Range(0f, 1f)]
    [Tooltip("Chance the animal stays in the current animation instead of switching (0 = always switch, 1 = never switch)")]
    [SerializeField] private float chanceToStay = 0.35f;

    [Header("Timing")]
    [SerializeField] private float minTimeBetweenDecisions = 5f;
    [SerializeField] private float maxTimeBetweenDecisions = 15f;

    [SerializeField] private float crossFadeDuration = 0.7f;

    private Animator animator;
    private string currentState;
    private float nextDecisionTime;

    void Start()
    {
        animator = GetComponent<Animator>();

        if (animator == null)
        {
            Debug.LogError("No Animator found on " + gameObject.name);
            // Disabling the component stops Update, which would otherwise reach CrossFade on a
            // missing Animator as soon as Time.time passes the initial decision time of zero.
            enabled = false;
            return;
        }

        if (animationStates.Length == 0)
        {
            Debug.LogError("No animation states assigned on " + gameObject.name);
            enabled = false;
            return;
        }

        // Play random starting animation
        PlayRandomAnimation(isFirstTime: true);
        ScheduleNextDecision();
    }

    void Update()
    {
        if (Time.time >= nextDecisionTime)
        {
            MakeDecision();
            ScheduleNextDecision();
        }
    }

    void MakeDecision()
    {
        // Random.value lies between 0 and 1, so with chanceToStay 0.35 about 35% of decisions keep
        // the current state; the next decision is still scheduled either way.
        if (Random.value < chanceToStay)
        {
            // Stay in current animation
            return;
        }

        PlayRandomAnimation(isFirstTime: false);
    }

    void PlayRandomAnimation(bool isFirstTime)
    {
        if (animationStates.Length == 0) return;

        string nextState;

        if (isFirstTime)
        {
            // Any animation allowed on first run
            nextState = animationStates[Random.Range(0, animationStates.Length)];
        }
        else
        {
            // Enforce randomness: don't repeat same state unless it's the only one
            do
            {
                nextState = animationStates[Random.Range(0, animationStates.Length)];
            }
            while (nextState == currentState && animationStates.Length > 1);
        }

        currentState = nextState;
        animator.CrossFade(nextState, crossFadeDuration);
    }

    void ScheduleNextDecision()
    {
        // The float overload of Random.Range can return either end, so the defaults give waits
        // from 5 to 15 seconds inclusive.
        float waitTime = Random.Range(minTimeBetweenDecisions, maxTimeBetweenDecisions);
        nextDecisionTime = Time.time + waitTime;
    }
}
