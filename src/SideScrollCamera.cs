/*
 * Follows a target along X only, easing toward a point ahead of its direction of travel. Height
 * and depth stay fixed at offset.y and offset.z, whatever the target's own height. SetDeadZone
 * freezes the camera until it is unlocked.
 */
using UnityEngine;

public class SideScrollCamera : MonoBehaviour
{
    [SerializeField] private Transform target;

    [SerializeField] private Vector3 offset = new Vector3(0f, 4f, -14f);

    [SerializeField] private float smoothSpeed = 8f;

    [Header("Look Ahead")]
    [SerializeField] private float lookAheadDistance = 2f;
    [SerializeField] private float lookAheadSmooth = 4f;

    private float currentLookAheadX;

    private float lastTargetX;

    private Rigidbody targetRb;

    private bool deadZoneLocked;

    private void Start()
    {
        if (target == null)
            return;

        targetRb = target.GetComponent<Rigidbody>();

        lastTargetX = target.position.x;

        // Snaps to the target at start, so the first frames do not pan in from the camera's placed
        // position.
        transform.position = new Vector3(
                target.position.x + offset.x,
                offset.y,
                offset.z
            );
    }

    private void LateUpdate()
    {
        // While locked, lastTargetX is not updated. A target without a Rigidbody therefore reports
        // one large jump on the first frame after unlocking.
        if (target == null || deadZoneLocked)
            return;

        // Without a Rigidbody, speed is estimated from the X distance moved since the last frame.
        float targetVelocityX =
            targetRb != null
            ? targetRb.linearVelocity.x
            : (target.position.x - lastTargetX) / Time.deltaTime;

        // Speeds at or below 0.1 count as standing still, so the look-ahead eases back to zero.
        float desiredLookAhead =
            Mathf.Abs(targetVelocityX) > 0.1f
                ? Mathf.Sign(targetVelocityX) * lookAheadDistance
                : 0f;

        currentLookAheadX = Mathf.Lerp(
            currentLookAheadX,
            desiredLookAhead,
            lookAheadSmooth * Time.deltaTime);

        float rawX =
            target.position.x
            + offset.x
            + currentLookAheadX;

        // The blend factor scales with frame time. For example, smoothSpeed 8 at 0.016 s closes
        // about 13% of the remaining gap each frame.
        float smoothedX = Mathf.Lerp(
            transform.position.x,
            rawX,
            smoothSpeed * Time.deltaTime);


        transform.position = new Vector3(
            smoothedX,
            offset.y,
            offset.z);

        lastTargetX = target.position.x;
    }
    public void SetDeadZone(bool locked)
    {
        deadZoneLocked = locked;
    }
}
