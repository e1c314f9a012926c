using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The engine's scene is shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts on an empty scene, in a fresh temporary folder that holds current_user.txt and
/// game.txt and, as XDG_CONFIG_HOME, the saved data's folder, with the log caught.
/// </summary>
public abstract class GameTest
{
    protected readonly StringWriter log = new StringWriter();
    protected GameScene scene;

    protected GameTest()
    {
        Engine.Reset();
        string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Directory.SetCurrentDirectory(folder);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        Console.SetOut(log);
    }

    protected static Player player => Player.Instance;

    protected static Vector2 Cell(GameObject obj) => obj.transform.position;

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            Engine.Frame();
    }

    /// <summary>
    /// Builds the example's scene and runs it until everything has started.
    /// </summary>
    protected void Play()
    {
        scene = GameScene.Build();
        Frames(2);
    }

    /// <summary>
    /// Moves the player to (1, 1) and lines up the boxes, enemies, spikes, key and exit in the two
    /// top inner rows, so that a test lays out the cells it plays on.
    /// </summary>
    protected static void Park()
    {
        Put(player.gameObject, 1, 1);
        var things = new[] { "Box", "Enemy", "Key", "Exit" }.SelectMany(GameObject.FindGameObjectsWithTag)
            .Concat(Object.FindObjectsOfType<Spikes>().Select(s => s.gameObject)).ToList();
        for (int i = 0; i < things.Count; i++)
            Put(things[i], 1 + i % 10, 8 - i / 10);
    }

    protected static GameObject Put(GameObject obj, int x, int y)
    {
        obj.transform.position = new Vector3(x, y, obj.transform.position.z);
        return obj;
    }

    protected static GameObject First(string tag) => GameObject.FindGameObjectsWithTag(tag)[0];

    protected static void Key(KeyCode key)
    {
        Engine.PressKey(key);
        Engine.Frame();
    }
}
