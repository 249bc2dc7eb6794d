/*
 * Keeps a UI list with one row per connected client, and spawns one token for a client when that
 * client's row button is clicked. The token uses the game master prefab if the player's PlayerData
 * marks them as game master, and the player prefab otherwise. Two dictionaries keyed by connection
 * track each client's spawned token and row, and OnPlayerDisconnected destroys and forgets both.
 * Row text uses connectionToClient, so rows are built on the server.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class SpawnTokenUi : MonoBehaviour
{
    [Header("UI")]
    public GameObject playerInfoPrefab;
    public Transform playerListContainer;

    [Header("Prefabs")]
    public GameObject playerPrefab; // ссылка на prefab игрока

    public GameObject gmPrefab;
    
    /// <summary>
    /// Holds at most one spawned token per connection; CreatePlayerPrefab checks it before spawning
    /// again.
    /// </summary>
    private Dictionary<NetworkConnectionToClient, GameObject> playerObjects = new();
    // One row of the player list per connection, removed on disconnect.
    private Dictionary<NetworkConnectionToClient, GameObject> playerRows = new();
    public void OnPlayerAdded(NetworkConnectionToClient conn)
    {

        AddPlayerToUI(conn.identity);
    }

    public void OnPlayerDisconnected(NetworkConnectionToClient conn)
    {
        if (playerObjects.ContainsKey(conn))
        {
            Destroy(playerObjects[conn]);
            playerObjects.Remove(conn);
        }
        // Remove with an out value finds and removes the row in one step, and does nothing if the
        // client never got a row.
        if (playerRows.Remove(conn, out GameObject row))
        {
            Destroy(row);
        }
    }

    public void AddPlayerToUI(NetworkIdentity playerId)
    {
        GameObject newPlayerInfo = Instantiate(playerInfoPrefab, playerListContainer);
        // Assigning through the indexer replaces any earlier row stored for the same connection,
        // so only the newest row is destroyed on disconnect.
        playerRows[playerId.connectionToClient] = newPlayerInfo;
        // connectionId needs the server, where connectionToClient is set.
        newPlayerInfo.GetComponentInChildren<Text>().text = playerId.connectionToClient.connectionId.ToString();
        // The lambda captures playerId, so each row's button spawns a token for its own player.
        newPlayerInfo.GetComponentInChildren<Button>().onClick.AddListener(() =>
        {
            CreatePlayerPrefab(playerId);
        });
    }


    public void CreatePlayerPrefab(NetworkIdentity playerId)
    {
        // Nothing happens if the identity has no client connection or that connection already has
        // a token.
        if (playerId.connectionToClient != null && !playerObjects.ContainsKey(playerId.connectionToClient))
        {
            GameObject prefab;
            if (playerId.GetComponent<PlayerData>().isGameMaster)
            {
                prefab = gmPrefab;
            }
            else
            {
                prefab = playerPrefab;
            }
            // A z of -0.1 places the token 0.1 nearer the camera than maps, which AddMap spawns at
            // z 0.
            GameObject newPlayer = Instantiate(prefab, new Vector3(Random.Range(0, 5), Random.Range(0, 5), -0.1f), Quaternion.identity);
            TokenController tokenController = newPlayer.GetComponent<TokenController>();

            NetworkServer.Spawn(newPlayer, playerId.connectionToClient);
            tokenController.SetOwner(playerId);
            // The token is recorded only after a successful spawn, and the earlier check means Add
            // never meets a duplicate key.
            playerObjects.Add(playerId.connectionToClient, newPlayer);
        }
    }
}
