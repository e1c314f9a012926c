using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine's scene is shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts on an empty scene, in a fresh temporary folder that holds current_user.txt,
/// player.db and game.txt.
/// </summary>
public abstract class GameTest
{
    protected GameTest()
    {
        Engine.Reset();
        string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Directory.SetCurrentDirectory(folder);
    }
}
