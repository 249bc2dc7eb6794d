/*
 * Lets the game master open and close the grid panel and the token panel with two buttons, and
 * lets the server spawn map objects owned by a player. Start wires both buttons to toggle methods
 * and caches each button's caption text. Each toggle flips a private flag, changes the caption to
 * match, and sets the panel's visibility from that flag. AddMap creates a map prefab at a random
 * spot, spawns it on the network with the player's connection, and then assigns its owner.
 */
using System;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class GameMasterUi : NetworkBehaviour
{
    private SpawnTokenUi spawnToken;

    [Header("Buttons")]
    public Button startBattleButton;
    public Button btnGeneratePanel;
    public Button btnSpawnTokenPanel;
    public Button btnLoadMap;

    [Header("Panels")]
    public GameObject generateGridPanel;
    public GameObject spawnTokenPanel;

    [Header("TextFields")]
    public TMP_Text battleState;

    public GameObject mapPrefab;
    private void Start()
    {
        spawnToken = FindAnyObjectByType<SpawnTokenUi>();

        btnGeneratePanel.onClick.AddListener(ShowAndHideGridPanel);
        btnSpawnTokenPanel.onClick.AddListener(ShowAndHideSpawnTokenPanel);

        // Each caption is read from the button's first child, so each button needs a child at
        // index 0 with a TMP_Text on it.
        _btnGridText = btnGeneratePanel.transform.GetChild(0).gameObject.GetComponent<TMP_Text>();
        _btnTokenText = btnSpawnTokenPanel.transform.GetChild(0).gameObject.GetComponent<TMP_Text>();

        battleState.enabled = false;
        // Both flags start false, so both panels start hidden and agree with the captions shown
        // after the first click.
        generateGridPanel.SetActive(_showHideGridPanel);
        spawnTokenPanel.SetActive(_showHideTokenPanel);
    }

    /// <summary>
    /// Each flag mirrors whether its panel is shown; every click inverts it before the caption and
    /// the panel are updated.
    /// </summary>
    private bool _showHideTokenPanel;
    private bool _showHideGridPanel;
    
    private TMP_Text _btnGridText;
    private TMP_Text _btnTokenText;
    
    private void ShowAndHideGridPanel()
    {
        _showHideGridPanel = !_showHideGridPanel;

        if (_showHideGridPanel)
        {
            _btnGridText.text = "Закрыть";
        }
        else
        {
            _btnGridText.text = "Создать сетку";
        }
        generateGridPanel.SetActive(_showHideGridPanel);
    }
    private void ShowAndHideSpawnTokenPanel()
    {
        _showHideTokenPanel = !_showHideTokenPanel;
        
        if (_showHideTokenPanel)
        {
            _btnTokenText.text = "Закрыть";
        }
        else
        {
            _btnTokenText.text = "Создать Токены";
        }
        spawnTokenPanel.SetActive(_showHideTokenPanel);
    }
    
    public void AddMap(NetworkIdentity playerId)
    {
        // The int overload of Random.Range excludes its max, so x and y are whole numbers from 0
        // to 4, and z is 0.
        GameObject newMap = Instantiate(mapPrefab, new Vector3(UnityEngine.Random.Range(0, 5), UnityEngine.Random.Range(0, 5), 0), Quaternion.identity);
        TokenController tokenController = newMap.GetComponent<TokenController>();
        
        // The object is spawned before SetOwner because SetOwner sends a ClientRpc, which needs an
        // object that already exists on clients.
        NetworkServer.Spawn(newMap, playerId.connectionToClient);
        tokenController.SetOwner(playerId);
    }
}
