/*
 * Moves a grid object one cell at a time and refuses the move when a Wall, Box or Enemy object
 * occupies the target cell. The lists of blockers are collected by tag in Start, so
 * RefreshReferences has to be called again after objects are spawned for the new ones to block.
 * Objects tagged Enemy are destroyed when they bump into a blocker or step onto a raised spike.
 * Spikes are searched afresh on every move.
 */
using UnityEngine;

public class Push : MonoBehaviour
{
    GameObject[] Wall;
    GameObject[] Box;
    GameObject[] Enemy;
    Spikes[] spikes;


    private void Start()
    {
        RefreshReferences();
    }
    public bool Move(Vector2 direction)
    {
        // Spikes are searched on each call, so spikes generated after Start are still seen.
        Spikes[] spikes = FindObjectsOfType<Spikes>();

        // On a blocked move the object keeps its position and the caller gets false.
        if (ObjToBlocked(transform.position, direction))
        {
            if (CompareTag("Enemy"))
            {
                Destroy(gameObject); // attack wall destroy

            }

            return false;
        }

        // Example: from (2, 3) with direction (1, 0) the target is (3, 3) at the same z.
        Vector3 targetPosition = transform.position + new Vector3(direction.x, direction.y, 0);

        // Проверка: находится ли на целевой клетке активный шип
        foreach (var spike in spikes)
        {
            if (spike == null) continue;

            // Compared on the grid (x and y), so a spike at z = 1 counts when it sits on the target cell.
            if (Vector2.Distance(spike.transform.position, targetPosition) < 0.1f)
            {
                // Objects without the Enemy tag still move onto a raised spike here.
                if (spike.spikeUp && CompareTag("Enemy"))
                {
                    Debug.Log("Враг наступил на активный шип и уничтожен");
                    Destroy(gameObject);
                    return false; // Враг умер, перемещения нет
                }
            }
        }

        transform.position = targetPosition;
        return true;
    }


    public bool ObjToBlocked(Vector3 position, Vector2 direction)
    {
        Vector2 adjacentPosition = new Vector2(position.x, position.y) + direction;

        foreach (GameObject item in Wall)
        {
            // Positions are compared exactly, so a wall at x = 3.0001 does not block a move to x =
            // 3; objects must sit on whole grid values.
            if (item != null && item.transform.position.x == adjacentPosition.x && item.transform.position.y == adjacentPosition.y)
            {
                return true;
            }
        }

        foreach (GameObject item in Box)
        {
            if (item != null && item.transform.position.x == adjacentPosition.x && item.transform.position.y == adjacentPosition.y)
            {
                return true;
            }
        }
        // The Enemy list also holds the mover itself when it is tagged Enemy, but it only matches
        // its own cell, never the adjacent one for a nonzero direction.
        foreach (GameObject item in Enemy)
        {
            if (item != null && item.transform.position.x == adjacentPosition.x && item.transform.position.y == adjacentPosition.y)
            {
                return true;
            }
        }
        return false;
    }

    public void RefreshReferences()
    {
        // Destroyed objects stay in these arrays and read as null, which is why each loop checks
        // item != null.
        Wall = GameObject.FindGameObjectsWithTag("Wall");
        Box = GameObject.FindGameObjectsWithTag("Box");
        Enemy = GameObject.FindGameObjectsWithTag("Enemy");
    }

   
     
}
