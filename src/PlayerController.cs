using Mirror;
using System.Collections;
using UnityEngine;

/// <summary>
/// Local player's view rig. Right-drag moves this Rigidbody2D, and the camera follows it.
/// </summary>
public class PlayerController : NetworkBehaviour
{
    public float moveSpeed = 0.1f;

    public float smoothTime = 0.3f;

    private Vector3 velocity = Vector3.zero;
    private Rigidbody2D rb;

    public Camera playerCamera;
  
    void Awake()
    {
        if (CompareTag("GM"))
        {
            playerCamera = GameObject.FindGameObjectWithTag("GMCam").GetComponent<Camera>();
        }
        else if (CompareTag("Player"))
        {
            playerCamera = GameObject.FindGameObjectWithTag("PlayerCam").GetComponent<Camera>();
        }
        else
        {
            playerCamera = Camera.main;
        }
    }
    private void Start()
    {
        // rb is fetched only for the local player; Update returns early for the others, so it is
        // never used unset.
        if (!isLocalPlayer) return;

        rb = GetComponent<Rigidbody2D>();
        StartCoroutine(SetCameraActiveDelayed());
    }
    IEnumerator SetCameraActiveDelayed()
    {
        playerCamera.gameObject.SetActive(false);
        yield return null;
        playerCamera.gameObject.SetActive(true);
    }


    // Обработка ввода игрока для движения
    private Vector3 previousMousePosition;

    private void Update()
    {
        if (!isLocalPlayer) return;
        NormalMovment();
    }

    // Control the movement of a local player based on right-mouse drag.
    // This runs locally.

    void NormalMovment()
    {
        if (Input.GetMouseButtonDown(1)) // Right-click down
        {
            // Reset on press so the first held frame doesn't measure from where the previous drag
            // ended.
            previousMousePosition = Input.mousePosition;

        }

        if (Input.GetMouseButton(1)) // Right-click held down
        {
            Vector3 mousePosition = Input.mousePosition;
            Vector3 mouseDelta = mousePosition - previousMousePosition;

            if (mouseDelta != Vector3.zero) // Only move if there's actual movement
            {
                // Calculate movement direction relative to the mouse drag
                Vector2 moveDirection = new Vector2(-mouseDelta.x, -mouseDelta.y);

                // Apply movement based on the mouse drag direction and speed
                rb.velocity = moveDirection * moveSpeed;
            }
            else
            {
                rb.velocity = Vector2.zero; // Stop movement if no drag
            }

            previousMousePosition = mousePosition;
        }
        else
        {
            rb.velocity = Vector2.zero; // Stop movement if right-click is not held
        }

        CameraMovement();
    }

    void CameraMovement()
    {
        #region CameraZoom

        if (Input.GetAxis("Mouse ScrollWheel") != 0) // forward
        {
            // Floor makes steps uneven: scroll 0.1 gives -1.5, floored to -2; scroll -0.1 gives
            // 1.5, floored to 1. FOV is then clamped to 60..130.
            playerCamera.fieldOfView +=
                Mathf.FloorToInt(Input.GetAxis("Mouse ScrollWheel") *
                                 -15);
            if (playerCamera.fieldOfView >= 130)
            {
                playerCamera.fieldOfView = 130;
            }
            else if (playerCamera.fieldOfView <= 60)
            {
                playerCamera.fieldOfView = 60;
            }
        }

        #endregion

        #region Camera Move

        var playerPosition = transform.position;
        // z -10 keeps the camera in front of the z 0 plane.
        var cameraPosition = new Vector3(playerPosition.x, playerPosition.y, -10);
        playerCamera.transform.position = Vector3.SmoothDamp(playerCamera.transform.position, cameraPosition,
            ref velocity, smoothTime);

        #endregion
    }
}
