/*
 * Drives a networked character controller. Update turns the stored move input into horizontal
 * speed and combines it with jump and gravity, FixedUpdate turns look and zoom input into body
 * yaw, camera aim offset and field of view, and LateUpdate aims the head at the view. Input
 * arrives through the public move, look, zoom, jump and sprint fields. Position and head rotation
 * are sent from the local player to the server, which relays them to every client so remote copies
 * can apply them. OnAnimatorIK places the feet from ground raycasts and adjusts the controller's
 * centre height.
 */
using Cinemachine;
using Mirror;
using UnityEngine;

//This class is responsible for anything related to the player movement.
//It will move the player character controller according on the input it reads.
public class PlayerMovement : NetworkBehaviour
{
    #region Input Variables

    public CharacterController controller;

    public GameObject _Camera;
    [HideInInspector]
    public CinemachineComposer composer;

    public GameObject Head;
    /// <summary>
    /// Rotation applied to the head on remote copies; the local player records it each LateUpdate,
    /// and RpcSyncHead overwrites it with the owner's value.
    /// </summary>
    private Quaternion HeadRotation;

    public Transform Skeleton;

    [Header("Player Grounded")]
    [HideInInspector]
    public bool Grounded = true;
    [Tooltip("Useful for rough ground")]
    public float GroundedOffset = -0.14f;
    [Tooltip("The radius of the grounded check. Should match the radius of the CharacterController")]
    public float GroundedRadius = 0.28f;
    [Tooltip("The height the player can jump")]
    public float JumpHeight = 1.2f;
    [Tooltip("The character uses its own gravity value. The engine default is -9.81f")]
    public float Gravity = -15.0f;
    [Tooltip("Time required to pass before being able to jump again. Set to 0f to instantly jump again")]
    public float JumpTimeout;
    [Tooltip("Time required to pass before entering the fall state. Useful for walking down stairs")]
    public float FallTimeout = 0.15f;

    private float _terminalVelocity = 53.0f;

    private float _jumpTimeoutDelta;
    private float _fallTimeoutDelta;
    private float _verticalVelocity;

    /// <summary>
    /// Horizontal speed in units per second, kept between 0 and 4, or between 0 and 8 while
    /// sprinting.
    /// </summary>
    private float speed;
    private float acceleration = 1;

    [HideInInspector]
    public float followOffset;
    [HideInInspector]
    public float bodyRotation;

    [HideInInspector]
    public Vector2 move;
    [HideInInspector]
    public Vector2 look;
    [HideInInspector]
    public bool zoom;
    [HideInInspector]
    public bool jump;
    [HideInInspector]
    public bool sprint;
    #endregion

    public override void OnStartAuthority()
    {
        // Only the owning client enables the camera and takes its composer, which FixedUpdate then
        // uses for the local player.
        _Camera.SetActive(true);
        composer = _Camera.GetComponent<CinemachineVirtualCamera>().GetCinemachineComponent<CinemachineComposer>();

        HeadRotation = Head.transform.rotation;

        base.OnStartAuthority();
    }

    void Awake()
    {
        // The starting centre height and gravity are kept so that foot IK and the post-death
        // restore can return to them.
        OriginalHeight = GetComponent<CharacterController>().center.y;
        OriginalGravity = Gravity;
    }

    public Animator animator;
    
    void Start()
    {
        // Sends the position about 60 times per second; SyncPlayerPosition itself skips non-local
        // players.
        InvokeRepeating("SyncPlayerPosition", 0, 1f / 60);
    }

    void Update()
    {
        if (!isLocalPlayer || (GameManager.instance != null && !GameManager.instance.GameStarted)) return;

        // While the player is dead, vertical speed, input and gravity are zeroed. Gravity is
        // restored only after JumpAndGravity runs on the first living frame, so that frame applies
        // no gravity.
        if (GetComponent<PlayerControl>().deathTime > 0)
        {
            _verticalVelocity = 0;
            move = Vector2.zero;
            Gravity = 0;
        }
        else
        {
            // JumpAndGravity reads Grounded from the previous frame's check, so on the landing
            // frame GroundedCheck still sees the falling speed that the fall-death test depends
            // on.
            JumpAndGravity();
            GroundedCheck();
            Gravity = OriginalGravity;
        }

        // Speed rises by 16 per second while moving and falls by 8 per second otherwise: from rest
        // it reaches 4 after 0.25 s, and stopping from 4 takes 0.5 s.
        if (move != Vector2.zero)
        {
            speed += 16 * acceleration * Time.deltaTime;
            speed = Mathf.Clamp(speed, 0, sprint ? 8 : 4);
        }
        else
        {
            speed = Mathf.Clamp(speed - 8 * acceleration * Time.deltaTime, 0, sprint ? 8 : 4);
        }

        // Each axis contributes only its sign, so partial stick input moves at full speed, and
        // normalising keeps diagonals the same length as straight moves.
        Vector3 targetDirection = (move.x > 0 ? transform.right : Vector3.zero) + (move.x < 0 ? -transform.right : Vector3.zero) + (move.y > 0 ? transform.forward : Vector3.zero) + (move.y < 0 ? -transform.forward : Vector3.zero);
        targetDirection = targetDirection.normalized;

        Vector3 motion = Quaternion.Euler(0.0f, transform.rotation.x, 0.0f) * targetDirection * speed * Time.deltaTime + new Vector3(0.0f, _verticalVelocity, 0.0f) * Time.deltaTime;

        animator.SetFloat("Speed", speed);
        animator.SetFloat("MotionSpeed", speed / 4);

        if (controller.enabled)
            controller.Move(motion);
        
        if (isLocalPlayer && GetComponent<RoomPlayer>().InGame)
            CmdSyncHead(Head.transform.rotation);
    }
    
    private void FixedUpdate()
    {
        if (!isLocalPlayer) return;

        if (Cursor.lockState == CursorLockMode.Locked)
        {
            // The multiplier is (target frame rate + sensitivity) / 60, kept within 0.1–100: at 60
            // fps with sensitivity 0 it is 1, and sensitivity 30 gives 1.5.
            float _inputActionsMultiplier = Mathf.Clamp((Application.targetFrameRate + SaveData.instance.playerPrefs.MouseSensitivity) / 60f, 0.1f, 100);

            transform.Rotate(0.0f, look.x * 0.06f * _inputActionsMultiplier, 0.0f);
            // Vertical look below 1 in magnitude is ignored; larger values shift the camera's
            // tracked offset, clamped between -4 and 5, instead of rotating the body.
            if (Mathf.Abs(look.y) >= 1f)
                composer.m_TrackedObjectOffset.y = Mathf.Clamp(composer.m_TrackedObjectOffset.y + (look.y * -0.002f * _inputActionsMultiplier), -4, 5);

            // Each fixed step moves the field of view 10% of the way toward 25 when zoomed or 60
            // otherwise, and the UI camera gets the same value so both views match.
            float zoomFOV = Mathf.Lerp(_Camera.GetComponent<CinemachineVirtualCamera>().m_Lens.FieldOfView, (zoom ? 25 : 60), 0.1f);
            _Camera.GetComponent<CinemachineVirtualCamera>().m_Lens.FieldOfView = zoomFOV;
            Camera.main.transform.Find("UI Camera").GetComponent<Camera>().fieldOfView = zoomFOV;
        }
    }

    private void LateUpdate()
    {
        if (!GetComponent<RoomPlayer>().InGame) return;

        if (isLocalPlayer)
        {
            // The head looks at a point 2 units ahead of the camera and slightly below screen
            // centre, then keeps only its local X angle so it just tilts up and down.
            Head.transform.LookAt(Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.3f, 2)));
            Head.transform.localEulerAngles = new Vector3(Head.transform.localEulerAngles.x, 0, 0);
            HeadRotation = Head.transform.rotation;

            GetComponent<PlayerControl>().UpdateHoldObject();
        }
        else if (!isLocalPlayer)
        {
            Head.transform.rotation = HeadRotation;
        }
    }

    private void GroundedCheck()
    {
        // set sphere position, with offset
        Vector3 spherePosition = new Vector3(transform.position.x, transform.position.y - GroundedOffset, transform.position.z + controller.center.z);
        // GroundedOffset is subtracted, so the default of -0.14 places the sphere 0.14 above the
        // feet.
        Grounded = Physics.CheckSphere(spherePosition, GroundedRadius, GroundLayers, QueryTriggerInteraction.Ignore);

        // Landing at a vertical speed of -13 or below kills the player; with gravity at -15, a
        // fall starting from the grounded -2 reaches this after about 0.73 s.
        if (Grounded && _verticalVelocity <= -13f)
        {
            Debug.Log(_verticalVelocity);
            GetComponent<PlayerControl>().Die("You fell a bit too far");
        }

        // update animator if using character
        animator.SetBool("Grounded", Grounded);
    }

    private void JumpAndGravity()
    {
        if (Grounded)
        {
            // reset the fall timeout timer
            _fallTimeoutDelta = FallTimeout;

            // update animator if using character
            animator.SetBool("Jump", false);
            animator.SetBool("FreeFall", false);

            // stop our velocity dropping infinitely when grounded
            if (_verticalVelocity < 0.0f)
            {
                _verticalVelocity = -2f;
            }

            // Jump
            if (jump && _jumpTimeoutDelta <= 0.0f)
            {
                // the square root of H * -2 * G = how much velocity needed to reach desired height
                _verticalVelocity = Mathf.Clamp(Mathf.Sqrt(JumpHeight * -2f * Gravity), -_terminalVelocity, _terminalVelocity);

                // update animator if using character
                animator.SetBool("Jump", true);
            }

            // jump timeout
            if (_jumpTimeoutDelta >= 0.0f)
            {
                _jumpTimeoutDelta -= Time.deltaTime;
            }
        }
        else
        {
            // reset the jump timeout timer
            _jumpTimeoutDelta = JumpTimeout;

            // fall timeout
            if (_fallTimeoutDelta >= 0.0f)
            {
                _fallTimeoutDelta -= Time.deltaTime;
            }
            else
            {
                // update animator if using character
                animator.SetBool("FreeFall", true);
            }

            // if we are not grounded, do not jump
            jump = false;
        }

        // apply gravity over time if under terminal (multiply by delta time twice to linearly speed up over time)
        if (_verticalVelocity > -_terminalVelocity)
        {
            _verticalVelocity += Gravity * Time.deltaTime;
        }
    }

    public void SyncPlayerPosition()
    {
        // Only the owning client sends; the server relays the values to all clients through
        // RpcSetPlayerPosition.
        if (!isLocalPlayer || !this.hasAuthority) return;
        if (GetComponent<RoomPlayer>().InGame)
        {
            CmdSetPlayerPosition(transform.position, transform.rotation);
        }
    }
    [Command]
    private void CmdSetPlayerPosition(Vector3 pos, Quaternion rotation)
    {
        RpcSetPlayerPosition(pos, rotation);
    }
    [ClientRpc]
    private void RpcSetPlayerPosition(Vector3 pos, Quaternion rotation)
    {
        // The owner ignores its own echoed position, so older relayed values never pull it back.
        if (!isLocalPlayer)
        {
            transform.position = pos;
            transform.rotation = rotation;
        }
    }

    [Command]
    private void CmdSyncHead(Quaternion rotationToSync)
    {
        RpcSyncHead(rotationToSync);
    }
    float centerDiff;

    [ClientRpc]
    private void RpcSyncHead(Quaternion rotationToSync)
    {
        HeadRotation = rotationToSync;
    }

    [Range(0f, 1f)]
    public float DistanceToGround;

    private float OriginalHeight;
    private float OriginalGravity;

    private void OnAnimatorIK(int layerIndex)
    {
        animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot, animator.GetFloat("LeftFootWeight"));
        animator.SetIKRotationWeight(AvatarIKGoal.LeftFoot, animator.GetFloat("LeftFootWeight"));

        animator.SetIKPositionWeight(AvatarIKGoal.RightFoot, animator.GetFloat("RightFootWeight"));
        animator.SetIKRotationWeight(AvatarIKGoal.RightFoot, animator.GetFloat("RightFootWeight"));

        Vector3 right = SetFootIK(AvatarIKGoal.RightFoot);
        Vector3 left = SetFootIK(AvatarIKGoal.LeftFoot);
        
        if (animator.GetFloat("Speed") <= 2)
        {
            // At speed 2 or less, the centre rises by the height difference between the feet,
            // capped at 0.25 at rest and shrinking to 0 at speed 2; at speed 1 the cap is 0.125.
            centerDiff = Mathf.Clamp(Mathf.Abs(left.y - right.y), 0, 0.25f - 0.25f*(animator.GetFloat("Speed")/2));
            GetComponent<CharacterController>().center = Vector3.Lerp(GetComponent<CharacterController>().center, new Vector3(0, OriginalHeight + centerDiff, 0), 8 * Time.deltaTime);
        }
        else
        {
            centerDiff = 0;
            GetComponent<CharacterController>().center = Vector3.Lerp(GetComponent<CharacterController>().center, new Vector3(0, OriginalHeight, 0), 10 * Time.deltaTime);
        }
        if (GetComponent<PlayerControl>().HoldObject != null)
        {
            animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 1);
            // The right hand targets a point 55% of the way from just right of and below the
            // camera to the held object.
            animator.SetIKPosition(AvatarIKGoal.RightHand, Vector3.Lerp(_Camera.transform.position + _Camera.transform.right/4 - _Camera.transform.up/4, GetComponent<PlayerControl>().HoldObject.transform.position, 0.55f));
        }
    }

    [Tooltip("What layers the character uses as ground")]
    public LayerMask GroundLayers;

    public Vector3 SetFootIK(AvatarIKGoal footGoal)
    {
        // The ray starts half a unit above the animated foot and reaches down DistanceToGround
        // plus half the controller height, ignoring triggers.
        Ray ray = new Ray(animator.GetIKPosition(footGoal) + Vector3.up / 2, Vector3.down);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, DistanceToGround + GetComponent<CharacterController>().height /2, GroundLayers, QueryTriggerInteraction.Ignore))
        {
            Vector3 footPosition = hit.point;
            footPosition.y += DistanceToGround;
            animator.SetIKPosition(footGoal, footPosition);

            Vector3 forward = Vector3.ProjectOnPlane(transform.forward, hit.normal);
            animator.SetIKRotation(footGoal, Quaternion.LookRotation(forward, hit.normal));
            return footPosition;
        }
        // On a miss the IK goal keeps its animated value, and only the returned height, used for
        // the centre offset, is lowered by DistanceToGround.
        return animator.GetIKPosition(footGoal) - new Vector3(0, DistanceToGround, 0);
    }

}
