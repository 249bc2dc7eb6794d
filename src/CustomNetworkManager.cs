using Mirror;
using UnityEngine;

/// <summary>
/// The first player added becomes the game master and also gets the map; everyone after is a
/// regular player.
/// </summary>
public class CustomNetworkManager : NetworkManager
{
    [Header("Prefabs")]
    public GameObject gameMasterPrefab; // Drag your custom player prefab here
    public GameObject myplayerPrefab; // Drag your custom player prefab here


    [Header("Managers")]
    public GameObject gridManagerPrefab; // Instantiate map on every server

    public SpawnTokenUi playerUIManager; // Add a reference to your PlayerManager

    public GameMasterUi gmUI;

    PlayerData playerData;

    public override void OnServerAddPlayer(NetworkConnectionToClient conn)
    {
        GameObject player;
        // numPlayers counts only connections that already have a player, so it is read before
        // AddPlayerForConnection adds this one.
        if (numPlayers == 0)
        {
            // If this is the first player, make them the GM
            player = Instantiate(gameMasterPrefab);
            playerData = player.GetComponent<PlayerData>();
            playerData.isGameMaster = true;
            player.name = "GameMaster";

            NetworkServer.AddPlayerForConnection(conn, player);

            // The grid manager is spawned with the game master's connection as owner.
            NetworkServer.Spawn(Instantiate(gridManagerPrefab), conn);

            // conn.identity is set by AddPlayerForConnection, so this must run after it.
            gmUI.AddMap(conn.identity);

        }
        else
        {
            // All subsequent players are regular players
            player = Instantiate(playerPrefab);
            playerData = player.GetComponent<PlayerData>();
            playerData.isGameMaster = false;
            // Uses the count before this player is added, so the second player to join is named
            // Player_1.
            player.name = $"Player_{numPlayers}";

            NetworkServer.AddPlayerForConnection(conn, player);
        }

        // Notify PlayerManager about the new player UI
        playerUIManager.OnPlayerAdded(conn);

    }

    public override void OnServerDisconnect(NetworkConnectionToClient conn)
    {
        // Call the base method to handle the disconnection
        base.OnServerDisconnect(conn);

        // Notify PlayerManager about the player disconnection
        playerUIManager.OnPlayerDisconnected(conn);
    }
}
