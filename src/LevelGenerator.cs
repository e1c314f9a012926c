/*
 * Builds a single-screen grid level as children of this object. It lays a floor under every cell
 * and a ring of walls, then places the player, key, exit, boxes, enemies and spikes on random
 * interior cells. GenerateMap clears the previous children and the list of taken cells before
 * building again, and each placement records its cell so later ones avoid it. SetLevel keeps the
 * level number at 1 or above and writes it to ProgressTracker. Start reads the starting level from
 * ProgressTracker, so a tracker must exist by then.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;

    public GameObject wallLeftPrefab, wallRightPrefab, wallTopPrefab, wallBottomPrefab;
    public GameObject floorPrefab, playerPrefab, boxPrefab, enemyPrefab, spikePrefab, keyPrefab, exitPrefab;
    public int width = 12, height = 10;
    public int boxCount = 5, enemyCount = 5, spikeCount = 5;
    /// <summary>
    /// Cells taken in the current build, compared as 2D points; the list holds the border cells
    /// too.
    /// </summary>
    private List<Vector2> usedPositions = new List<Vector2>();
    public int level = 1;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        level = ProgressTracker.Instance.currentLevel;

        GenerateMap();
    }

    public void SetLevel(int newLevel)
    {
        // Example: SetLevel(0) or SetLevel(-2) gives level 1. The value is also pushed to the
        // tracker so that other readers agree.
        level = Mathf.Max(1, newLevel);
        ProgressTracker.Instance.currentLevel = level;
    }

    public void GenerateMap()
    {
        ClearLevel();
        usedPositions.Clear();

        GenerateFloor();
        GenerateBorders();
        GeneratePlayer();
        GenerateKeyAndExit();
        GenerateBoxes();
        GenerateEnemies();
        GenerateSpikes();
    }

    void ClearLevel()
    {
        // Destroy takes effect at the end of the frame, so the old objects still exist while the
        // new ones are created in the same GenerateMap call.
        foreach (Transform child in transform)
            Destroy(child.gameObject);
    }

    void GenerateFloor()
    {
        for (int x = 0; x < width; x++)
            for (int y = 0; y < height; y++)
                Instantiate(floorPrefab, new Vector3(x, y, 1), Quaternion.identity, transform);
    }

    void GenerateBorders()
    {
        for (int x = 0; x < width; x++)
        {
            Vector2 topPos = new Vector2(x, height - 1);
            Vector2 bottomPos = new Vector2(x, 0);
            Instantiate(wallTopPrefab, topPos, Quaternion.identity, transform);
            Instantiate(wallBottomPrefab, bottomPos, Quaternion.identity, transform);
            usedPositions.Add(topPos);
            usedPositions.Add(bottomPos);
        }

        // Side walls skip the first and last rows, which the top and bottom loops already filled.
        // A 12 by 10 grid gives 24 + 16 = 40 wall cells.
        for (int y = 1; y < height - 1; y++)
        {
            Vector2 leftPos = new Vector2(0, y);
            Vector2 rightPos = new Vector2(width - 1, y);
            Instantiate(wallLeftPrefab, leftPos, Quaternion.identity, transform);
            Instantiate(wallRightPrefab, rightPos, Quaternion.identity, transform);
            usedPositions.Add(leftPos);
            usedPositions.Add(rightPos);
        }
    }

    void GeneratePlayer()
    {
        Vector2 pos = GetRandomFreePosition();
        Instantiate(playerPrefab, pos, Quaternion.identity, transform);
        usedPositions.Add(pos);
    }

    void GenerateKeyAndExit()
    {
        Vector2 keyPos = GetRandomFreePosition();
        Instantiate(keyPrefab, keyPos, Quaternion.identity, transform);
        usedPositions.Add(keyPos);

        Vector2 exitPos = GetRandomFreePosition();
        Instantiate(exitPrefab, exitPos, Quaternion.identity, transform);
        usedPositions.Add(exitPos);
    }

    void GenerateBoxes()
    {
        for (int i = 0; i < boxCount; i++)
        {
            Vector2 pos = GetRandomFreePosition();
            Instantiate(boxPrefab, pos, Quaternion.identity, transform);
            usedPositions.Add(pos);
        }
    }

    void GenerateEnemies()
    {
        for (int i = 0; i < enemyCount; i++)
        {
            Vector2 pos = GetRandomFreePosition();
            Instantiate(enemyPrefab, pos, Quaternion.identity, transform);
            usedPositions.Add(pos);
        }
    }

    void GenerateSpikes()
    {
        for (int i = 0; i < spikeCount; i++)
        {
            Vector2 pos = GetRandomFreePosition();
            Vector3 spawnPos = new Vector3(pos.x, pos.y, 1f); // z = 1 — как у пола, чтобы визуал был корректным
            Instantiate(spikePrefab, spawnPos, Quaternion.identity, transform);
            usedPositions.Add(pos);
        }
    }

    Vector2 GetRandomFreePosition()
    {
        Vector2 pos;
        int attempts = 0;
        do
        {
            // Random.Range with ints excludes the maximum, so x runs from 1 to width-2 and y from
            // 1 to height-2. On a 12 by 10 grid that is 80 interior cells for the 18 default
            // placements.
            pos = new Vector2(Random.Range(1, width - 1), Random.Range(1, height - 1));
            attempts++;
        } while (usedPositions.Contains(pos) && attempts < 100);
        return pos;
    }
}
