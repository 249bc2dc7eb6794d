/*
 * Builds a rectangular grid of cell prefab instances as children of this object, and snaps
 * positions onto it. The server stores width, height and size in synced fields, builds its own
 * copy and sends an RPC so connected clients build theirs. Clients that join later build from the
 * synced fields in OnStartClient. GetNearestCellCenter relies on the same fields.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class GridTest : NetworkBehaviour
{
    public GameObject cellPrefab;  // Prefab representing a grid cell
    [SyncVar] private int gridWidth;
    [SyncVar] private int gridHeight;
    [SyncVar] private float cellSize;

    private List<GameObject> gridCells = new List<GameObject>();

    public override void OnStartClient()
    {
        base.OnStartClient();

        // The host builds its grid in the command. Only pure clients build here, from synced
        // values, which stay zero until a grid is generated, so the loops then make no cells.
        if (!isServer)
        {
            GenerateGrid(gridWidth, gridHeight, cellSize);
        }
    }

    [Command]
    public void CmdGenerateGridFromContextMenu(int width, int height, float size)
    {
            gridWidth = width;
            gridHeight = height;
            cellSize = size;

            GenerateGrid(width, height, size);

            RpcGenerateGrid(width, height, size);
    }

    [ClientRpc]
    private void RpcGenerateGrid(int width, int height, float size)
    {
        // Skipped on the host, which already built the grid in the command.
        if (!isServer)
        {
            GenerateGrid(width, height, size);
        }
    }

    public void GenerateGridFromContextMenu(int width, int height, float size)
    {
        if (isServer)
        {
            CmdGenerateGridFromContextMenu(width, height, size);
        }
        else
        {
            Debug.LogWarning("Only server can call this command.");
        }
    }

    private void GenerateGrid(int width, int height, float size)
    {
        // Clear existing grid cells
        ClearGrid();

        gridWidth = width;
        gridHeight = height;
        cellSize = size;

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // Cells are laid out on multiples of size, e.g. x=2, y=1, size=1.5 gives (3, 1.5,
                // 0).
                Vector3 position = new Vector3(x * size, y * size, 0);
                GameObject cell = Instantiate(cellPrefab, position, Quaternion.identity, transform);

                Vector3 scale = cell.transform.localScale; // Get the original scale of the cell prefab
                // Uses the cellSize field, which was set to size just above, so both scale the
                // same way.
                Vector3 newScale = new Vector3(scale.x * cellSize, scale.y * cellSize, 1f); // Set new scale based on cellSize
                cell.transform.localScale = newScale;

                gridCells.Add(cell);
            }
        }
    }

    private void ClearGrid()
    {
        if (gridCells.Count > 0)
        {
            foreach (GameObject cell in gridCells)
            {
                if (isServer)
                {
                    NetworkServer.Destroy(cell);
                }
                else
                {
                    Destroy(cell);
                }
            }

            gridCells.Clear();
        }
    }

    public Vector3 GetNearestCellCenter(Vector3 position)
    {
        // Example with cellSize 2 and a 10x10 grid: (5.2, -3) rounds to x=3, y=-2. Clamping turns
        // y into 0, giving (6, 0, -0.1).
        int x = Mathf.RoundToInt(position.x / cellSize);
        int y = Mathf.RoundToInt(position.y / cellSize);

        // Ensure the cell index is within the grid bounds
        x = Mathf.Clamp(x, 0, gridWidth - 1);
        y = Mathf.Clamp(y, 0, gridHeight - 1);

        // Calculate nearest cell center
        Vector3 cellCenter = new Vector3(x * cellSize, y * cellSize, -0.1f);
        return cellCenter;
    }

}
