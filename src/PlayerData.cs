/*
 * Holds one synced flag saying whether this player is the game master.
 */
using Mirror;
using UnityEngine;

public class PlayerData : NetworkBehaviour
{
    [SyncVar] public bool isGameMaster;
}
