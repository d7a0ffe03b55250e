/*
 * Drives a third-person character from keyboard and mouse each frame. It reads the sprint and jump
 * keys, turns a camera pivot with the mouse, faces the body along the pivot's yaw while there is
 * movement input, and moves a CharacterController with gravity applied. Update calls
 * CheckPlayerInput and HandleCamPivot first, so the speed, jump velocity and pivot yaw they set
 * are used in that same frame's movement. The Animator parameters Run, Grounded, Jump, xDir and
 * yDir are fed from the same input.
 */
using UnityEngine;

public class CharacterMotion : MonoBehaviour
{
    CharacterController characterController;
    Animator anim;
    private Vector3 forwardVelocity = Vector3.zero;
    private Vector3 horizontalVelocity = Vector3.zero;
    private Vector3 upwardVelocity = Vector3.zero;
    /// <summary>
    /// Only its y component carries over between frames, as vertical speed: a jump sets it,
    /// gravity lowers it and standing on the ground clears it.
    /// </summary>
    private Vector3 moveDirection = Vector3.zero;
    private float yRot;
    /// <summary>
    /// Walking speed, captured in Awake so that speed can be restored after sprinting overwrites
    /// it.
    /// </summary>
    private float startSpeed;
    public float speed = 8f;
    public float sprintSpeed = 15f;
    public float jumpSpeed = 10f;
    public float camSpeed = 8f;
    public float gravity = 20f;
    private float heightOffset = 1f;
    public Transform camPivot;
    public GameObject neckPivot;
    private bool sprint = false;
    private Vector3 playerRotation;
    /// <summary>
    /// Accumulated camera pitch and yaw in degrees; pitch is clamped to ±45, while yaw grows
    /// without bound.
    /// </summary>
    private Vector3 pivotRotation;

    private void Awake()
    {
        characterController = GetComponent<CharacterController>();
        anim = GetComponent<Animator>();
        startSpeed = speed;
    }

    // Update is called once per frame
    void Update()
    {
        CheckPlayerInput();
        HandleCamPivot();
        
        yRot = Mathf.Atan2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical")) * Mathf.Rad2Deg;
        // The body takes the camera's yaw, so forward input moves toward where the camera faces.
        playerRotation.y = camPivot.eulerAngles.y;

        moveDirection = new Vector3(Input.GetAxis("Horizontal") * speed, moveDirection.y, Input.GetAxis("Vertical") * speed);
        // Raw axes give full speed in each pressed direction, and diagonal input adds both parts;
        // holding forward and right at walking speed 8 gives about 11.3 units per second.
        if (Input.GetAxisRaw("Horizontal") != 0 || Input.GetAxisRaw("Vertical") != 0)
        {
            if (Input.GetAxisRaw("Vertical") > 0)
            {
                forwardVelocity = transform.forward * speed;
            }
            else if (Input.GetAxisRaw("Vertical") < 0)
            {
                forwardVelocity = -transform.forward * speed;
            }
            else
            {
                forwardVelocity = Vector3.zero;
            }

            if (Input.GetAxisRaw("Horizontal") > 0)
            {
                horizontalVelocity = transform.right * speed;
            }
            else if (Input.GetAxisRaw("Horizontal") < 0)
            {
                horizontalVelocity = -transform.right * speed;
            }
            else
            {
                horizontalVelocity = Vector3.zero;
            }

            // Lerp with t = 1 returns playerRotation itself, so the body snaps to the camera yaw
            // while any movement key is held.
            transform.eulerAngles = Vector3.Lerp(transform.eulerAngles, playerRotation, 1f);
            anim.SetBool("Run", true);
        }
        else
        {
            forwardVelocity = Vector3.zero;
            horizontalVelocity = Vector3.zero;
            anim.SetBool("Run", false);
        }

        neckPivot.transform.eulerAngles = transform.eulerAngles;

        // Gravity lowers vertical speed every frame; with jumpSpeed 10 and gravity 20, a jump
        // reaches its peak after 0.5 seconds.
        moveDirection.y -= gravity * Time.deltaTime;
        // Vertical speed acts along the body's up axis, and all three parts are scaled by
        // deltaTime into a single Move call.
        upwardVelocity = transform.up * moveDirection.y;
        characterController.Move((forwardVelocity + horizontalVelocity + upwardVelocity) * Time.deltaTime);
    }

    void CheckPlayerInput()
    {
        // A left click locks the cursor and Escape releases it.
        if (Input.GetMouseButtonDown(0))
        {
            Screen.lockCursor = true;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Screen.lockCursor = false;
        }

        // Sprinting swaps in sprintSpeed and scales the animator direction values by 3 sideways
        // and 2 forward; releasing Shift restores startSpeed and the unscaled values.
        if (Input.GetKey(KeyCode.LeftShift))
        {
            sprint = true;
            speed = sprintSpeed;
            anim.SetFloat("xDir", Input.GetAxis("Horizontal") * 3);
            anim.SetFloat("yDir", Input.GetAxis("Vertical") * 2);
        }
        else 
        {
            sprint = false; 
            speed = startSpeed;
            anim.SetFloat("xDir", Input.GetAxis("Horizontal"));
            anim.SetFloat("yDir", Input.GetAxis("Vertical"));
        }

        // A jump is only possible while grounded; it sets vertical speed to jumpSpeed, which
        // Update then reduces by gravity. Standing on the ground clears vertical speed, so a walk
        // off a ledge starts its fall from rest.
        if (characterController.isGrounded)
        {
            moveDirection.y = 0;
            anim.SetBool("Grounded", true);
            if (Input.GetButton("Jump"))
            {
                moveDirection.y = jumpSpeed;
                anim.SetTrigger("Jump");
                anim.SetBool("Grounded", false);
            }
        }
    }

    void HandleCamPivot()
    {
        // The pivot follows the body, heightOffset (1 unit) above its position.
        camPivot.position = new Vector3(transform.position.x, transform.position.y + heightOffset, transform.position.z);

        // Mouse Y is negated so that pushing the mouse up lowers pitch and tilts the view upward.
        pivotRotation += new Vector3(-Input.GetAxis("Mouse Y") * camSpeed, Input.GetAxis("Mouse X") * camSpeed);
        if(pivotRotation.x > 45)
        {
            pivotRotation.x = 45;
        }
        else if (pivotRotation.x < -45)
        {
            pivotRotation.x = -45;
        }
        camPivot.eulerAngles = pivotRotation;
    }
}
