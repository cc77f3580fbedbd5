/*
 * Moves a physics-driven character from keyboard axes. Update samples raw input into a field and
 * handles pausing, while FixedUpdate turns that input into a rotated direction, eases the
 * rigidbody's horizontal velocity toward it, turns the body to face it, lifts it over low ledges
 * and fades a looping footstep sound by actual speed.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(AudioSource))]
public class PlayerMovement : MonoBehaviour
{
    private CapsuleCollider capsule;

    [SerializeField] private float speed = 5f;
    [SerializeField] private float acceleration = 20f;
    [SerializeField] private float rotationSpeedDeg = 720f;
    [SerializeField] private float directionOffset = 45f;

    /// <summary>
    /// Step-up tuning is fixed in code rather than exposed in the Inspector.
    /// </summary>
    private float stepHeight = 1f;
    private float stepCheckDistance = 1f;
    private float stepUpSpeed = 6f;

    [Header("Footsteps")]
    [SerializeField] private AudioClip footstepLoop;
    [SerializeField] private float minMoveSpeedToPlay = 0.15f;
    [SerializeField] private float maxVolume = 0.9f;

    private Animator animator;
    private Rigidbody rb;
    private AudioSource audioSource;

    private Vector2 movement;

    private void Start()
    {
        animator = GetComponent<Animator>();
        rb = GetComponent<Rigidbody>();
        audioSource = GetComponent<AudioSource>();
        capsule = GetComponent<CapsuleCollider>();

        if (animator != null)
            animator.applyRootMotion = false;

        // Interpolation smooths rendering between physics steps; rotation is frozen so collisions
        // can't tip the body, and facing changes only through MoveRotation.
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rb.constraints = RigidbodyConstraints.FreezeRotation;

        audioSource.playOnAwake = false;
        audioSource.loop = true;
        audioSource.clip = footstepLoop;
        audioSource.volume = 0f;
    }

    private void Update()
    {
        movement.x = Input.GetAxisRaw("Horizontal");
        movement.y = Input.GetAxisRaw("Vertical");

        // FixedUpdate doesn't run while Time.timeScale is 0, so the footsteps are paused here
        // instead.
        if (Time.timeScale == 0f)
        {
            audioSource.Pause();
        }
    }

    private void FixedUpdate()
    {
        // With directionOffset 45, pressing up (0,0,1) moves along about (0.71, 0, 0.71).
        Quaternion rot = Quaternion.Euler(0f, directionOffset, 0f);

        Vector3 inputDir = new Vector3(movement.x, 0f, movement.y);
        float mag = inputDir.magnitude;
        // Normalizing only above 1 stops diagonals being faster; the animator still gets the raw
        // magnitude, about 1.41 on a diagonal.
        if (mag > 1f) inputDir.Normalize();

        Vector3 moveDir = rot * inputDir;

        if (animator != null)
            animator.SetFloat("Speed", mag);

        Vector3 currentVelocity = rb.linearVelocity;
        Vector3 desiredVelocity =
            (moveDir.sqrMagnitude > 0.0001f)
            ? moveDir.normalized * speed
            : Vector3.zero;

        Vector3 targetVelocity = new Vector3(desiredVelocity.x, currentVelocity.y, desiredVelocity.z);

        // Frame-rate independent easing: with acceleration 20 and a 0.02 s step, accelT is 1 -
        // e^-0.4, closing about 0.33 of the gap per step. The target keeps the current vertical
        // velocity so gravity is not overridden.
        float accelT = 1f - Mathf.Exp(-acceleration * Time.fixedDeltaTime);
        Vector3 newVelocity = Vector3.Lerp(currentVelocity, targetVelocity, accelT);

        if (!rb.isKinematic)
            rb.linearVelocity = newVelocity;

        if (moveDir.sqrMagnitude > 0.0001f)
        {
            Quaternion targetRot = Quaternion.LookRotation(moveDir);
            // At 720 degrees per second and a 0.02 s step, facing turns at most 14.4 degrees per
            // physics step.
            float maxDegrees = rotationSpeedDeg * Time.fixedDeltaTime;
            Quaternion newRot = Quaternion.RotateTowards(rb.rotation, targetRot, maxDegrees);
            rb.MoveRotation(newRot);
        }

        if (moveDir.sqrMagnitude > 0.0001f)
            TryStepUp(moveDir.normalized);

        float actualSpeed = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z).magnitude;

        if (actualSpeed > minMoveSpeedToPlay && footstepLoop != null)
        {
            if (!audioSource.isPlaying && Time.timeScale > 0f)
                audioSource.Play();

            audioSource.volume = Mathf.Lerp(audioSource.volume, maxVolume, 10f * Time.fixedDeltaTime);
            // Pitch goes from 0.9 at rest to 1.1 at full speed; at 2.5 of speed 5 it is 1.0.
            audioSource.pitch = Mathf.Lerp(0.9f, 1.1f, Mathf.InverseLerp(0f, speed, actualSpeed));
        }
        else
        {
            audioSource.volume = Mathf.Lerp(audioSource.volume, 0f, 10f * Time.fixedDeltaTime);

            if ((audioSource.isPlaying && audioSource.volume < 0.02f) || Time.timeScale == 0f)
                audioSource.Stop();
        }
    }

    /// <summary>
    /// A low ray hit with a clear high ray means the obstacle ahead is shorter than about
    /// stepHeight, so the body is lifted by stepUpSpeed per second, 0.12 units at a 0.02 s step.
    /// </summary>
    private void TryStepUp(Vector3 moveDir)
    {
        if (capsule == null) return;

        Vector3 origin = rb.position;

        Vector3 lowOrigin = origin + Vector3.up * 0.05f;
        Vector3 highOrigin = origin + Vector3.up * (stepHeight + 0.05f);

        bool hitLow = Physics.Raycast(lowOrigin, moveDir, out _, stepCheckDistance);
        bool hitHigh = Physics.Raycast(highOrigin, moveDir, stepCheckDistance);

        if (hitLow && !hitHigh)
            rb.MovePosition(rb.position + Vector3.up * (stepUpSpeed * Time.fixedDeltaTime));
    }
}
