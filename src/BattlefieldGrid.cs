/*
 * Maps world positions to cell indices and back on the attached Unity Grid, treating the grid as
 * lying in the XZ plane and using its x cell size for both axes; the editor gizmos use cellPos to
 * mark the two halves of the field.
 */
using model;
using UnityEngine;

public class BattlefieldGrid : MonoBehaviour
{
    Grid grid => GetComponent<Grid>();

    float size => grid.cellSize.x;

    private bool placablePosition(Vector2Int pos) => pos.x % 2 == 0 && pos.y >= 0 && pos.y < 3;

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        for (int x = 0; x < 4; x++)
        {
            for (int y = 0; y < 5; y++)
            {
                Gizmos.DrawSphere(cellPos(new GridPosition(x, y)), 3);            
            }
        }
        Gizmos.color = Color.blue;
        for (int x = 0; x < 4; x++)
        {
            for (int y = 0; y < 5; y++)
            {
                Gizmos.DrawSphere(cellPos(new GridPosition(x, y + 5)), 3);            
            }
        }
    }

    public Vector2Int cellIndex(Vector3 position)
    {
        var origin = grid.transform.position;
        var x = position.x - origin.x;
        var y = position.z - origin.z;

        // Floors, so with size 2 an x offset of 3.5 gives column 1, and positions left of or below
        // the origin give negative indices.
        return new Vector2Int(Mathf.FloorToInt(x / size), Mathf.FloorToInt(y / size));
    }

    public Vector3 cellPos(GridPosition cell)
    {
        var pos = grid.transform.position;
        pos.x += (cell.x + 0.5f) * size;
        pos.z += (cell.y + 0.5f) * size;
        pos.y += 1;
        return pos;
    }
}
