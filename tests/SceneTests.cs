/*
 * Checks the example's scene as it is built and played. It covers the generated map, WASD moves
 * with step counting, kicks on boxes and enemies, and losing a level when steps run out. It also
 * covers loading a named player's progress, pausing with Esc, and the exit handshake with the
 * launcher through game.txt. Tests run engine frames, then read cells, tag counts, UI texts and
 * the progress saved in the database.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SceneTests : GameTest
{
    [Fact]
    public void MapHasItsPiecesOnDistinctInnerCellsAndIsRebuiltWhole()
    {
        Play();
        void AssertMap()
        {
            var walls = GameObject.FindGameObjectsWithTag("Wall").Select(Cell).ToList();
            // The map spans x 0 to 11 and y 0 to 9, so its border holds 12 + 12 + 8 + 8 = 40
            // walls.
            Assert.Equal(40, walls.Distinct().Count());
            Assert.All(walls, c => Assert.True(c.x == 0 || c.y == 0 || c.x == 11 || c.y == 9));
            // A floor tile lies on every one of the 12 × 10 = 120 cells, walls included.
            Assert.Equal(120, Object.FindObjectsOfType<Transform>().Count(t => t.gameObject.name == "Floor(Clone)"));
            var tags = new[] { "Player", "Key", "Exit", "Box", "Enemy" };
            Assert.Equal(new[] { 1, 1, 1, 5, 5 }, tags.Select(t => GameObject.FindGameObjectsWithTag(t).Length));
            Assert.Equal(5, Object.FindObjectsOfType<Spikes>().Length);
            var inner = tags.SelectMany(GameObject.FindGameObjectsWithTag)
                .Concat(Object.FindObjectsOfType<Spikes>().Select(s => s.gameObject)).Select(Cell).ToList();
            // The pieces count 1 + 1 + 1 + 5 + 5 plus 5 spikes, 18 in all, each on its own cell of
            // the 10 × 8 interior.
            Assert.Equal(18, inner.Distinct().Count());
            Assert.All(inner, c => Assert.True(c.x >= 1 && c.x <= 10 && c.y >= 1 && c.y <= 8));
        }
        AssertMap();

        var oldPlayer = player;
        scene.levelGenerator.GenerateMap();
        Frames(1);
        // GenerateMap removes the old pieces a frame later instead of adding to them, so
        // AssertMap's counts hold again.
        Assert.True(oldPlayer == null);
        AssertMap();
    }

    [Fact]
    public void WasdMovesOneCellForAStepAndWallsBlockForFree()
    {
        Play();
        Park();
        Key(KeyCode.S);
        Key(KeyCode.A);
        Assert.Equal(new Vector2(1, 1), Cell(player.gameObject));
        // From (1, 1), S and A face the walls at y 0 and x 0, so neither moves the player nor
        // costs a step.
        Assert.Equal(30, player.steps);

        Key(KeyCode.D);
        Key(KeyCode.W);
        Assert.Equal(new Vector2(2, 2), Cell(player.gameObject));
        // The two moves bring the counter from 30 to 28.
        Assert.Equal("Шаги: 28", scene.stepsText.text);
        // Plain moves raise no spike.
        Assert.All(Object.FindObjectsOfType<Spikes>(), s => Assert.False(s.spikeUp));
    }

    [Fact]
    public void KicksMoveBoxesAndKillEnemiesAgainstWalls()
    {
        Play();
        Park();
        Put(player.gameObject, 2, 2);
        var box = Put(First("Box"), 3, 2);
        Key(KeyCode.D);
        Assert.Equal(new Vector2(4, 2), Cell(box));
        Assert.Equal(new Vector2(2, 2), Cell(player.gameObject));
        // Kicking the box moves it from (3, 2) to (4, 2) while the player stays, for one step.
        Assert.Equal(29, player.steps);

        Put(box, 1, 2);
        Key(KeyCode.A);
        Assert.Equal(new Vector2(1, 2), Cell(box));
        // A box against the wall at x 0 cannot move, and the kick costs nothing.
        Assert.Equal(29, player.steps);

        var enemy = Put(First("Enemy"), 2, 1);
        Key(KeyCode.S);
        Assert.True(enemy == null);
        Assert.Equal(new Vector2(2, 2), Cell(player.gameObject));
        // The enemy at (2, 1) has the wall at y 0 behind it, so the kick kills it for one step, 29
        // to 28.
        Assert.Equal(28, player.steps);
    }

    [Fact]
    public void RunningOutOfStepsDropsALevelAndOkStartsANewMap()
    {
        File.WriteAllText("current_user.txt", "alice");
        DataBase.SaveProgress("alice", 3, 30);
        Play();
        Park();
        player.steps = 1;
        Key(KeyCode.D);
        // Spending the last step drops level 3 to 2 and saves steps back at 30.
        Assert.Equal((2, 30), DataBase.LoadProgress("alice"));
        Assert.True(scene.gameOverPanel.activeSelf);

        var oldPlayer = player;
        scene.okButton.onClick.Invoke();
        Frames(2);
        Assert.False(scene.gameOverPanel.activeSelf);
        Assert.True(oldPlayer == null);
        Assert.Equal(30, player.steps);
        Assert.Equal("Уровень: 2", scene.levelText.text);
    }

    [Fact]
    public void NamedPlayersProgressComesBackAtStart()
    {
        File.WriteAllText("current_user.txt", "  \n");
        // A name that is only whitespace falls back to "default".
        Assert.Equal("default", SessionManager.GetCurrentPlayerName());

        File.WriteAllText("current_user.txt", "alice\n");
        DataBase.SaveProgress("alice", 4, 12);
        Play();
        Assert.Equal(4, ProgressTracker.Instance.currentLevel);
        Assert.Equal("Шаги: 12", scene.stepsText.text);
        Assert.Equal("Уровень: 4", scene.levelText.text);
    }

    [Fact]
    public void EscPausesSavesAndBlocksMovesUntilResumed()
    {
        Play();
        Park();
        Key(KeyCode.D);
        Key(KeyCode.Escape);
        Assert.True(scene.pausePanel.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal((1, 29), DataBase.LoadProgress("default"));
        Key(KeyCode.W);
        Assert.Equal(new Vector2(2, 1), Cell(player.gameObject));

        scene.resumeButton.onClick.Invoke();
        Key(KeyCode.W);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(new Vector2(2, 2), Cell(player.gameObject));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ExitToMainMenuWaitsForTheLaunchersAnswer(bool launcherAnswers)
    {
        Play();
        Park();
        Key(KeyCode.D);
        Key(KeyCode.Escape);
        // The save made by Esc is deleted, so the progress found below shows that the exit button
        // saves again.
        File.Delete(Path.Combine(Application.persistentDataPath, "player.db"));
        scene.exitButton.onClick.Invoke();
        Assert.Equal("status=request_exit", File.ReadAllText("game.txt"));
        Assert.Equal((1, 29), DataBase.LoadProgress("default"));
        if (launcherAnswers)
            File.WriteAllText("game.txt", "status=closed");
        // Without the launcher's closed answer, the exit is called off within 320 frames and
        // "Отмена выхода" is logged instead of quitting.
        Frames(320);
        Assert.Equal(launcherAnswers, Engine.QuitRequested);
        Assert.Equal(!launcherAnswers, log.ToString().Contains("Отмена выхода"));
    }
}
