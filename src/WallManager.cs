using Mirror;
using UnityEngine;

public class WallManager : NetworkBehaviour
{
    public GameObject linePrefab;
    private bool isPlacing = false;
    private bool place = false;
    private Vector3 startPoint;

    private Camera _gmCamera;
    private void Awake()
    {
        // Looked up in Awake by tag; Start falls back to Camera.main if none is found.
        _gmCamera = GameObject.FindGameObjectWithTag("GMCam")?.GetComponent<Camera>();

    }

    private void Start()
    {
        // If not found, default to Camera.main
        if (_gmCamera == null)
        {
            _gmCamera = Camera.main;
        }
    }


    private void Update()
    {
        // Only the owning client reads input and sends wall commands.
        if (!isLocalPlayer)
            return;

        // L toggles placement mode; turning it off drops any pending start point.
        if (Input.GetKeyDown(KeyCode.L))
        {
            place = !place;
            if (place == false)
            {
                isPlacing = false;
            }
        }

        if (place && Input.GetMouseButtonDown(0))
        { // Left mouse button click
          // Convert mouse position to world position

            Vector3 screenPos = Input.mousePosition;
            // ScreenToWorldPoint needs the distance from the camera: a camera at z -10 gives 10,
            // which lands on the z 0 plane.
            screenPos.z = -_gmCamera.transform.position.z;
            Vector3 worldPosition = _gmCamera.ScreenToWorldPoint(screenPos);
            worldPosition.z = -0.1f;


            Debug.Log($"worldPosition: {worldPosition.x} {worldPosition.y} {worldPosition.z}");

            // The first click sets the start; each later click ends a segment and becomes the next
            // start, so walls chain.
            if (!isPlacing)
            {
                // Start placing wall
                startPoint = worldPosition;
                isPlacing = true;
            }
            else
            {
                // Finish placing wall
                Vector3 direction = (worldPosition - startPoint);
                float distance = direction.magnitude; // Length of the wall
                direction.Normalize();

                // Calculate rotation angle in degrees
                float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

                // Send command to create wall on server 
                CmdCreateWall(startPoint, angle, distance);

                // Start placing next wall segment automatically
                startPoint = worldPosition;
            }
        }
    }

    /// <summary>
    /// The prefab's length runs along local y, so rotating by angle minus 90 lines it up with the
    /// click direction: angle 90 gives no rotation.
    /// </summary>
    [Command]
    private void CmdCreateWall(Vector3 startPosition, float angle, float distance, NetworkConnectionToClient conn = null)
    {
        // Instantiate wall segments locally on the server.
        GameObject wall = Instantiate(linePrefab, startPosition, Quaternion.AngleAxis(angle - 90f, Vector3.forward));

        // Adjust the wall's scale based on the distance.
        Vector3 scale = wall.transform.localScale;
        // The y scale is proportional to distance: a distance of 3.8 gives a y scale of 2.
        scale.y = distance / 1.9f;
        wall.transform.localScale = scale;

        // Spawn the wall on all clients.
        NetworkServer.Spawn(wall, conn);
        // Mirror fills conn with the sender's connection, so the spawn above gives the placing
        // client authority.
        wall.GetComponent<TokenController>().SetOwner(netIdentity);
    }
}
