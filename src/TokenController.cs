/*
 * A networked token that its owning client drags with the mouse and that snaps to the grid on
 * release. While dragging, the client moves the token locally and sends each new position to the
 * server, which relays it to every client. On release, the server finds the nearest cell center
 * through GridTest and sends it to all clients. The owner is set on the server and pushed to
 * clients, where the owning client also starts its LightManager. The token's tag selects its
 * camera, and a drag mode selected with the E, F and W keys decides which tags can be grabbed.
 */
using Mirror;
using UnityEngine;

public class TokenController : NetworkBehaviour
{
    private GameObject _thisToken;
    /// <summary>
    /// Set on the server and again on clients by RpcSetOwner, so clients get the value even before
    /// sync runs.
    /// </summary>
    [SyncVar]
    public NetworkIdentity owner;
    private GridTest _gridManager;

    public Camera _playerCamera;
    private bool isDragging = false;
    /// <summary>
    /// Drag mode: dragging starts only if this object's tag equals this value, which SetCamera and
    /// the E, F and W keys set.
    /// </summary>
    private string _tagName;
    private Vector3 dragOffset;

    private void Awake()
    {
        SetCamera();
    }

    void Start()
    {       
        _thisToken = gameObject;
        _gridManager = FindAnyObjectByType<GridTest>();
    }

    public void SetOwner(NetworkIdentity newOwner)
    {
        owner = newOwner;
        SetCamera();
        RpcSetOwner(newOwner);
    }

    [ClientRpc]
    private void RpcSetOwner(NetworkIdentity newOwner)
    {
        owner = newOwner;
        Debug.Log("YEEEES");
        // isOwned is true only on the client that owns the owner's identity, so only that client
        // initializes lighting.
        if (owner != null && owner.isOwned)
        {
            Debug.Log("YEEEEEEEEEEEEEEEEEEEEEEES");
            LightManager lm = GetComponent<LightManager>();
            if (lm != null)
            {
                lm.Initialize(newOwner);
            }
            else
            {
                Debug.Log("noooooooooooooooooo");
            }
        }
        else
        {
            Debug.Log("nooo");
        }
        SetCamera();
    }

    [ClientCallback]
    void OnMouseDown()
    {
        if(!NetworkClient.active) return;
        if (owner != null && owner.isOwned && CompareTag(_tagName))
        {
            isDragging = true;
            // The offset keeps the grab point: with the token at (3,2) and the mouse at (3.5,2.5),
            // the offset is (-0.5,-0.5), so the token does not jump to the cursor.
            dragOffset = _thisToken.transform.position - GetMouseWorldPos();
        }
        else
        {
            Debug.Log("Owner is not owned by current client or not ready to drag");
        }
    }

    [ClientCallback]
    void OnMouseUp()
    {
        if(!NetworkClient.active) return;
        if (isDragging)
        {
            isDragging = false;

            // Map and wall objects stay where they were dropped and skip grid snapping.
            if (CompareTag("GMMap") || CompareTag("Wall"))
            {
                return;
            }

            CmdPlaceTokenInGrid(transform.position);
        }
    }

    [ClientCallback]
    void Update()
    {
        // Перетаскиваем объект, если он захвачен
        if(!NetworkClient.active) return; 
        if (isDragging)
        {
            Vector3 newPosition = GetMouseWorldPos() + dragOffset;
            // Sends one command per frame while dragging; the server echoes it to all clients.
            transform.position = newPosition;
            // Отправляем позицию на сервер
            CmdUpdateTokenPositionRealtime(newPosition);
        }
        // Player-tagged tokens keep the Player mode; other tokens switch modes with E for GM, F
        // for GMMap and W for Wall.
        if (CompareTag("Player")) return;
        if (Input.GetKeyDown(KeyCode.E))
        {
            _tagName = "GM";
        }
        if (Input.GetKeyDown(KeyCode.F))
        {
            _tagName = "GMMap";
        }
        if (Input.GetKeyDown(KeyCode.W))
        {
            _tagName = "Wall";
        }
    }

    private void SetCamera()
    {
        // GM, map and wall objects share the GM camera and start in GM drag mode.
        if (CompareTag("GM") || CompareTag("GMMap") || CompareTag("Wall"))
        {
            _tagName = "GM";
            _playerCamera = GameObject.FindGameObjectWithTag("GMCam").GetComponent<Camera>();
            
        }
        else if (CompareTag("Player"))
        {
            _tagName = "Player";
            _playerCamera = GameObject.FindGameObjectWithTag("PlayerCam").GetComponent<Camera>();
            
        }
        else
        {
            _playerCamera = Camera.main;
        }
    }

    Vector3 GetMouseWorldPos()
    {
        Vector3 mousePoint = Input.mousePosition;
        // Uses the token's depth from the camera, so the mouse maps onto the token's plane: a
        // camera at z -10 and a token at z 0 give a depth of 10.
        mousePoint.z = _playerCamera.WorldToScreenPoint(_thisToken.transform.position).z;
        return _playerCamera.ScreenToWorldPoint(mousePoint);
    }

    // Команда, отправляемая клиентом на сервер для обновления позиции токена
    [Command]
    private void CmdUpdateTokenPositionRealtime(Vector3 newPosition)
    {
        // The dragging client has already set this position, so it gets its own value back.
        RpcUpdateTokenPositionRealtime(newPosition);
    }

    // ClientRpc для обновления позиции токена на всех клиентах в реальном времени
    [ClientRpc]
    private void RpcUpdateTokenPositionRealtime(Vector3 newPosition)
    {
        transform.position = newPosition;
    }

    // Команда для размещения токена в ближайшей клетке
    [Command]
    private void CmdPlaceTokenInGrid(Vector3 finalPosition)
    {
        // Определяем позицию ближайшей клетки
        Vector3 nearestCellPosition = _gridManager.GetNearestCellCenter(finalPosition);
        // The server's GridTest, found in Start, picks the cell, and every client then applies the
        // same snapped position.
        RpcPlaceTokenInGrid(nearestCellPosition);
    }


    // ClientRpc для размещения токена в клетке на всех клиентах
    [ClientRpc]
    private void RpcPlaceTokenInGrid(Vector3 nearestCellPosition)
    {
        transform.position = nearestCellPosition;
    }
}
