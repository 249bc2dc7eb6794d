/*
 * Reads grid width, height and cell size from three input fields and passes them to the scene's
 * GridTest when the generate button is clicked. Start fills in default values of 28, 17 and 2.
 */
using System;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GenerateGridUi : MonoBehaviour
{
    private GridTest _gridManager;

    public TMP_InputField width;
    public TMP_InputField heigth;
    public TMP_InputField cellSize;
    public Button generateButton;

    // Start is called before the first frame update
    void Start()
    {
        generateButton.onClick.AddListener(CreateGrid);

        width.text = "28";
        heigth.text = "17";
        cellSize.text = "2";
    }

    void CreateGrid()
    {
        // GridTest is looked up on every click, so a grid manager created after Start is still
        // found.
        _gridManager = FindAnyObjectByType<GridTest>();

        // Convert throws a FormatException on text that is not a number, so the grid is not
        // touched.
        int widthValue = Convert.ToInt32(width.text);
        int heigthValue = Convert.ToInt32(heigth.text);
        float cellSizeValue = (float)Convert.ToDouble(cellSize.text);
        // Читаем введённые значения

        if (_gridManager != null)
        {
            _gridManager.GenerateGridFromContextMenu(widthValue, heigthValue, cellSizeValue);
        }
        else
        {
            Debug.LogError("GridManager not found!");
        }
    }
}
