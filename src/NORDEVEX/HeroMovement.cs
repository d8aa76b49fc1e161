/*
 * Each frame Update reads the left stick through UIGetInputRewired when the movement provider lets
 * the hero move (alive, not locked, not stopped, not dashing), shapes it, turns it by the camera's
 * heading from GetDirectionOffset, and moves the transform at MoveSpeed, clamped to the level
 * layout during a run. The hero turns toward its movement, or in twin-stick mode toward the aiming
 * target. Update also tracks how long one direction is held and raises OnChangedStatMovement when
 * the direction changes or the hero starts or stops. DenySpace and ClampWithinSpace let other code
 * push the hero out of a circle or pull it back toward one.
 */
using System;
using NORDEVEX.FSM;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Walks the hero on the XZ plane from the left stick (or keys), relative to the camera, at the
    /// character's move speed, and turns it toward its movement or, in twin-stick mode, its aim.
    /// </summary>
    public class HeroMovement : MonoBehaviour
    {
        /// <summary>
        /// Found in the children at Awake when unassigned; it may still be null, so Update checks
        /// it before setting parameters.
        /// </summary>
        [SerializeField] private Animator animator;
        /// <summary>
        /// A Lerp factor per second: at 15 and 60 fps each frame moves a quarter of the way to the
        /// target rotation.
        /// </summary>
        [SerializeField] private float speedRotate = 15;
        /// <summary>
        /// The plane at y = 0 that GetDirectionOffset casts onto; GetCurrentLookTargetWorldPosition
        /// builds its own plane at the hero's height instead.
        /// </summary>
        private readonly Plane _raycastPlane = new Plane(Vector3.up, Vector3.zero);

        [Inject] private IHeroMovementProvider _movementProvider;
        [Inject] private IInputModeCombatManger _inputModeCombatManager;
        [Inject] private ICharacterControlModeProvider _controlModeProvider;
        [Inject] private ILevelLayoutProvider _levelLayoutProvider;

        /// <summary>
        /// Raised once per moving frame, after the position, rotation and timer are updated.
        /// </summary>
        public event Action OnMovement;
        /// <summary>
        /// Raised when a movement value that stats read (stationary, acceleration) changes.
        /// </summary>
        public event Action OnChangedStatMovement;

        private Vector3 _mappedMovement;
        /// <summary>
        /// Last frame's movement direction, used to tell whether the direction changed; zero while
        /// stopped.
        /// </summary>
        private Vector3 _currentMovementDirection;
        /// <summary>
        /// Seconds the same direction has been held, within 0.1 on x and z; reset on any change or
        /// on stopping.
        /// </summary>
        private float _accelerationTimer;
        /// <summary>
        /// Starts true, so the first moving frame flips it and raises OnChangedStatMovement.
        /// </summary>
        private bool _isStationary = true;
        /// <summary>
        /// Chooses raw axes snapped by Remap over the smoothed axes of a stick.
        /// </summary>
        private bool _usingKeyBoard = true;

        public float AccelerationTimer => _accelerationTimer;

        public bool IsStationary => _isStationary;

        private void Awake()
        {
            if (animator == null)
            {
                animator = GetComponentInChildren<Animator>();
            }
        }

        /// <summary>
        /// Snaps a value to its sign: 0.3 becomes 1, -0.2 becomes -1, and 0 stays 0.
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
        /// Returns the signed angle in degrees about world up from the ground direction seen a
        /// quarter screen height above the hero to world +Z. Without a camera it is 0.
        /// </summary>
        public float GetDirectionOffset()
        {
            var camera = Camera.main;
            if (camera == null)
            {
                return 0f;
            }

            var anchorPos = transform.position.ToPinnedY();
            // A screen point a quarter of the screen height above the hero, so the returned angle
            // gives the ground direction of screen-up.
            var screenSpaceAnchorPos = camera.WorldToScreenPoint(anchorPos) + new Vector3(0, Screen.height * 0.25f);
            var deviceDirection = Vector3.zero;
            var anchorForward = anchorPos + new Vector3(0, 0, 2);

            var ray = camera.ScreenPointToRay(screenSpaceAnchorPos);
            // Where the ray misses the ground plane, ScreenToWorldPoint gives the point instead.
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
            // Example: if screen-up lands on world +X, the angle from +X to +Z is -90, and Update
            // turns the stick by +90, so pushing up moves the hero along +X.
            return Vector3.SignedAngle(playerDirection, referenceDirection, Vector3.up);
        }

        /// <summary>
        /// The ground point under the mouse, at the hero's height; in front of the hero when there
        /// is no camera or the ray misses.
        /// </summary>
        public Vector3 GetCurrentLookTargetWorldPosition()
        {
            // One unit in front of the hero.
            var fallback = (transform.position + transform.forward).ToPinnedY();
            var camera = Camera.main;
            if (camera == null)
            {
                return fallback;
            }

            var plane = new Plane(Vector3.up, new Vector3(0, transform.position.y, 0));
            var ray = camera.ScreenPointToRay(Input.mousePosition);
            return plane.Raycast(ray, out var distance) ? ray.GetPoint(distance).ToPinnedY() : fallback;
        }

        /// <summary>
        /// Pushes the hero out of the circle at once when it stands inside it.
        /// </summary>
        public void DenySpace(Vector3 position, float radius)
        {
            var offset = (transform.position - position).ToPinnedY();
            var distance = offset.magnitude;
            if (distance >= radius)
            {
                return;
            }

            // A hero exactly on the centre is pushed backward. Example: radius 3, hero 1 away, and
            // it is set 3 away in the same direction, keeping its height.
            var direction = distance > 0.0001f ? offset / distance : -transform.forward.ToPinnedY().normalized;
            var target = position + direction * radius;
            transform.position = new Vector3(target.x, transform.position.y, target.z);
        }

        /// <summary>
        /// Pulls the hero back toward the circle at the given speed when it stands outside it.
        /// </summary>
        public void ClampWithinSpace(Vector3 position, float radius, float speed)
        {
            var offset = (transform.position - position).ToPinnedY();
            var distance = offset.magnitude;
            if (distance <= radius)
            {
                return;
            }

            // The step never overshoots the edge: distance 5, radius 3, speed 4 and a 0.1 s frame
            // give a step of 0.4.
            var step = Mathf.Min(distance - radius, speed * Time.deltaTime);
            transform.position -= offset / distance * step;
        }

        private void Update()
        {
            // Without the input singleton canMove is false and the hero is handled as stopped.
            var input = UIGetInputRewired.Instance;
            bool canMove = input != null && _movementProvider != null
                && !_movementProvider.IsHeroDead && !_movementProvider.IsMovementLocked
                && !_movementProvider.StopInput && !_movementProvider.IsDashing;

            float horizontal = 0f;
            float vertical = 0f;
            if (canMove)
            {
                UpdateInputMode(input);

                if (input.GetAxisRaw("Left Horizontal") != 0f || input.GetAxisRaw("Left Vertical") != 0f)
                {
                    // Raw keys are used while Input.anyKey is held as the stick moves; otherwise
                    // the smoothed axes are used.
                    _usingKeyBoard = Input.anyKey;
                }

                horizontal = _usingKeyBoard ? input.GetAxisRaw("Left Horizontal") : input.GetAxis("Left Horizontal");
                vertical = _usingKeyBoard ? input.GetAxisRaw("Left Vertical") : input.GetAxis("Left Vertical");
            }

            bool moving = horizontal != 0 || vertical != 0;
            if (moving)
            {
                if (_usingKeyBoard)
                {
                    Remap(ref horizontal);
                    Remap(ref vertical);
                }

                // Diagonals keep unit length: keys (1,1) become about (0.707, 0.707).
                float totalLength = Mathf.Sqrt((horizontal * horizontal) + (vertical * vertical));
                // Inputs already within 0.1 of unit length are left alone. A half-tilted stick
                // (0.5, 0.5), length 0.707, becomes about (0.354, 0.354), length 0.5, so partial
                // tilt moves slower.
                if (totalLength > 0 && !Approximately(totalLength, 1, 0.1f))
                {
                    horizontal = (horizontal * Mathf.Abs(horizontal)) / totalLength;
                    vertical = (vertical * Mathf.Abs(vertical)) / totalLength;
                }

                var mapped = Vector3.forward * vertical + Vector3.right * horizontal;
                mapped = Quaternion.Euler(0, -GetDirectionOffset(), 0) * mapped;

                // A negative MoveSpeed is treated as zero.
                var speed = Mathf.Max(0, _movementProvider.MoveSpeed);
                var position = transform.position + mapped * speed * Time.deltaTime;
                // On a floor the hero stays inside the level layout; the hub has none.
                if (_levelLayoutProvider != null && TAGameManager.Instance.CurrentMasterGameState == MasterGameState.MainGame)
                {
                    position = _levelLayoutProvider.ClampPosition(position);
                }

                transform.position = position;

                // In twin-stick mode the aim block below turns the hero instead.
                if (_controlModeProvider == null || !_controlModeProvider.IsTwinStickMode)
                {
                    transform.rotation = Quaternion.Lerp(transform.rotation,
                        Quaternion.LookRotation(mapped, Vector3.up), speedRotate * Time.deltaTime);
                }

                _mappedMovement = mapped;

                // Compared with last frame's direction; from a stop the last direction is zero, so
                // the first moving frame always counts as a change.
                if (Approximately(_currentMovementDirection, mapped, 0.1f))
                {
                    _accelerationTimer += Time.deltaTime;
                }
                else
                {
                    _accelerationTimer = 0;
                    OnChangedStatMovement?.Invoke();
                }

                _currentMovementDirection = mapped;
                OnMovement?.Invoke();
            }
            else
            {
                _mappedMovement = Vector3.zero;
                _accelerationTimer = 0;
                _currentMovementDirection = Vector3.zero;
            }

            // Runs also while standing still, as long as the hero may move; a target under the
            // hero leaves the rotation unchanged.
            if (canMove && _controlModeProvider != null && _controlModeProvider.IsTwinStickMode)
            {
                var lookDirection = (_movementProvider.CurrentAimingTarget - transform.position).ToPinnedY();
                if (lookDirection.sqrMagnitude > 0.0001f)
                {
                    transform.rotation = Quaternion.Lerp(transform.rotation,
                        Quaternion.LookRotation(lookDirection, Vector3.up), speedRotate * Time.deltaTime);
                }
            }

            // The flag is out of date when it equals moving, so the event fires only on starting
            // or stopping; on the first moving frame it fires twice with the direction change.
            if (_isStationary == moving)
            {
                _isStationary = !moving;
                OnChangedStatMovement?.Invoke();
            }

            if (animator != null)
            {
                // Movement is always sent as straight ahead, VelZ 1 while moving and 0 otherwise.
                animator.SetFloat("VelX", 0);
                animator.SetFloat("VelZ", moving ? 1 : 0);
                animator.SetBool("Run", moving);
                // The provider's MoveSpeedMultiplier drives the run speed, 1 when there is no
                // provider.
                animator.SetFloat("MoveSpeed", _movementProvider != null ? _movementProvider.MoveSpeedMultiplier : 1f);
            }
        }

        /// <summary>
        /// A joystick as last active controller aims with the right stick; otherwise the mouse aims.
        /// </summary>
        private void UpdateInputMode(UIGetInputRewired input)
        {
            if (_inputModeCombatManager == null)
            {
                return;
            }

            // Called only on frames the hero may move, so the mode and the right-stick aim are
            // updated only then.
            if (input.LastActiveControllerType() == Rewired.ControllerType.Joystick)
            {
                _inputModeCombatManager.InputMode = GameControlState.Controller;
                _inputModeCombatManager.GamepadAimAxis = new Vector2(input.GetAxis("Right Horizontal"), input.GetAxis("Right Vertical"));
            }
            else
            {
                _inputModeCombatManager.InputMode = GameControlState.Mouse;
            }
        }

        public static bool Approximately(float v1, float v2, float allowedDifference)
        {
            // Strictly less: a difference equal to the allowance does not count as approximate.
            return Mathf.Abs(v1 - v2) < allowedDifference;
        }

        public static bool Approximately(Vector3 v1, Vector3 v2, float allowedDifference)
        {
            // Height is ignored; only x and z are compared.
            return (Mathf.Abs(v1.x - v2.x) < allowedDifference) && (Mathf.Abs(v1.z - v2.z) < allowedDifference);
        }
    }
}
