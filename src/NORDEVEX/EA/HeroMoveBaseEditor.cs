/*
 * Walks the hero over the XZ plane from keyboard or analog axis input, turning the input so that
 * "up" points along the camera's ground direction from GetDirectionOffset. Position is written
 * straight to the transform at a fixed 10 units per second, and FixedUpdate zeroes the Rigidbody
 * velocity so physics never carries the hero on its own. EAManager must call SetUp before the
 * first Update, because Update reads its lock flag and GetDirectionOffset reads its camera.
 */
using UnityEngine;

namespace NORDEVEX.EA
{
    public class HeroMoveBaseEditor : MonoBehaviour
    {
        [SerializeField] private Animator animator;
        [SerializeField] private float speedRotate = 15;
        [SerializeField] private float protoSpeed = 6;
        private readonly Plane _raycastPlane = new Plane(Vector3.up, Vector3.zero);
        private Rigidbody rg;

        private Camera _lookCamera;

        private void Awake()
        {
            rg = GetComponent<Rigidbody>();
        }
        /// <summary>
        /// Update counts this value down towards zero.
        /// </summary>
        private void UpdateMovementTimer()
        {
            _movementTimer = 0.1f;
        }

        private void FixedUpdate()
        {
            // Any velocity from collisions is cancelled every physics step, so the hero only moves
            // where Update places it.
            if (rg.velocity.magnitude > 0)
            {
                rg.velocity = Vector3.zero;
            }
        }

        /// <summary>
        /// Turns a value into its sign: -0.3 becomes -1, 0.8 becomes 1, and 0 stays 0.
        /// </summary>
        public static void Remap(ref float value)
        {
            if (value > 0)
            {
                value = 1;
            }
            else if (value < 0)
            {
                value = -1;
            }
        }

        /// <summary>
        /// Draws an orange sphere and a ray from the hero along the last movement vector, scaled by
        /// 10 so it is visible.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.color = new Color32(255, 128, 0, 255);
            Gizmos.DrawSphere(transform.position + _mappedMovement * 10f, 0.3f);
            Gizmos.DrawRay(transform.position, _mappedMovement * 10f);
        }
        
        /// <summary>
        /// Returns the signed angle in degrees about world up from the ground direction seen a
        /// quarter screen height above the hero to world +Z, so left and right are told apart.
        /// </summary>
        public float GetDirectionOffset()
        {
            var camera = _lookCamera;
            var anchorPos = transform.position.ToPinnedY();
            var screenSpaceAnchorPos = camera.WorldToScreenPoint(anchorPos) + new Vector3(0, Screen.height * 0.25f);
            var deviceDirection = Vector3.zero;
            var anchorForward = anchorPos + new Vector3(0, 0, 2);
    
            var ray = camera.ScreenPointToRay(screenSpaceAnchorPos);
            // Raycast fails when the ray runs parallel to or away from the ground plane; then the
            // screen point's world position is used instead.
            if (_raycastPlane.Raycast(ray, out var distanceToPlane))
            {
                deviceDirection = ray.GetPoint(distanceToPlane).ToPinnedY();
            }
            else
            {
                deviceDirection = camera.ScreenToWorldPoint(screenSpaceAnchorPos).ToPinnedY();
            }

            var playerDirection = (deviceDirection - anchorPos).normalized;
            var referenceDirection = (anchorForward - anchorPos).normalized;
            return Vector3.SignedAngle(playerDirection, referenceDirection, Vector3.up);
        }

        Vector3 _mappedMovement;
        float _movementTimer;
        Vector3 _currentMovementDirection;
        float _accelerationTimer;

        public bool UsingKeyBoard { get; private set; } = true;

        private EAManager _eaManager;
        private void Update()
        {
            // While locked, animator values are not updated either, so the hero keeps its last
            // animation state.
            if (_eaManager.IsLockMovement) return;
            
            if (_movementTimer > 0)
            {
                _movementTimer -= Time.deltaTime;
            }
            // Always evaluates to 10.
            var speed = Mathf.Max(0, 10);

            // Input mode is only re-decided while an axis is non-zero: a held key keeps raw
            // keyboard input, and axis motion with no key held, such as a stick, switches to
            // smoothed GetAxis.
            if (Input.GetAxisRaw("Horizontal") != 0f || Input.GetAxisRaw("Vertical") != 0f)
                UsingKeyBoard = Input.anyKey;
            
            var horizontal = UsingKeyBoard ? Input.GetAxisRaw("Horizontal") : Input.GetAxis("Horizontal");
            var vertical = UsingKeyBoard ? Input.GetAxisRaw("Vertical") : Input.GetAxis("Vertical");

            if (horizontal != 0 || vertical != 0)
            {
                var inputHorizontal = Input.GetAxis("Horizontal");
                var inputVertical = Input.GetAxis("Vertical");

                if (UsingKeyBoard)
                {
                    // Keyboard values snap to -1, 0 or 1 before normalising.
                    Remap(ref horizontal);
                    Remap(ref vertical);
                }

                var mapped = Vector3.zero;
                float totalLength = Mathf.Sqrt((horizontal * horizontal) + (vertical * vertical));

                // Each component is scaled by its own magnitude over the length, giving a vector
                // of length near 1. A keyboard diagonal (1, 1) has length 1.414 and becomes about
                // (0.707, 0.707); an analog (0.6, 0.6) has length 0.849 and becomes about (0.424,
                // 0.424). Lengths within 0.1 of 1, such as a single key, are left unchanged.
                if (totalLength > 0 && !Approximately(totalLength, 1, 0.1f))
                {
                    horizontal = (horizontal * Mathf.Abs(horizontal)) / totalLength;
                    vertical = (vertical * Mathf.Abs(vertical)) / totalLength;
                }
                
                mapped += Vector3.forward * vertical;
                mapped += Vector3.right * horizontal;

                var offset = GetDirectionOffset();
                // Rotating by the negative camera offset makes forward input move along the
                // camera's view across the ground instead of world +Z.
                mapped = Quaternion.Euler(0, -offset, 0) * mapped;

                
                var position = transform.position;
                // A point one second ahead, used only for the facing direction below.
                var endPosition = position + mapped * speed;
                animator.SetFloat("VelX", 0);
                animator.SetFloat("VelZ", 1);
                transform.position = position + mapped * speed * Time.deltaTime;
                // Turns the hero a fraction speedRotate * deltaTime towards the move direction
                // each frame, about 0.24 at 15 and 60 fps.
                if (endPosition != position)
                    transform.rotation = Quaternion.Lerp(transform.rotation,
                        Quaternion.LookRotation(endPosition - position, Vector3.up),
                        speedRotate * Time.deltaTime);

                _mappedMovement = mapped;

                // The timer grows while the direction stays within 0.1 on X and Z, and is reset on
                // any change.
                if (Approximately(_currentMovementDirection, mapped, 0.1f))
                {
                    _accelerationTimer += Time.deltaTime;
                }
                else
                {
                    _accelerationTimer = 0;
                }

                _currentMovementDirection = mapped;
            }
            else
            {
                animator.SetFloat("VelX", 0);
                animator.SetFloat("VelZ", 0);
                _accelerationTimer = 0;
                _currentMovementDirection = Vector3.zero;
            }

            animator.SetBool("Run", horizontal != 0 || vertical != 0);
            // Run follows whether any input was read this frame; MoveSpeed is fixed at 2.
            animator.SetFloat("MoveSpeed", 2);
        }
        
        public static bool Approximately(float v1, float v2, float allowedDifference)
        {
            return Mathf.Abs(v1 - v2) < allowedDifference;
        }
        
        /// <summary>
        /// Compares only X and Z; a difference in Y is ignored.
        /// </summary>
        public static bool Approximately(Vector3 v1, Vector3 v2, float allowedDifference)
        {
            return (Mathf.Abs(v1.x - v2.x) < allowedDifference) && (Mathf.Abs(v1.z - v2.z) < allowedDifference);
        }

        /// <summary>
        /// Must run before the first Update; EAManager calls it right after spawning the hero.
        /// </summary>
        public void SetUp(EAManager eaManager)
        {
            _eaManager = eaManager;
            _lookCamera = _eaManager.CameraMain;
        }
    }
}
