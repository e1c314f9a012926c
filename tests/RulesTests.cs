/*
 * Checks game rules in the example's scene: spikes that rise and lower under moves and kicks, and
 * the pause menu controller with its game.txt exit handshake. It also covers Blocked pushing a box
 * or removing an enemy at a wall, and the dropdown sample. Each test parks the pieces, then
 * presses keys one frame at a time. It reads cells, steps, panels and saved progress.
 */
using System.IO;
using System.Reflection;
using TMPro;
using TMPro.Examples;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class RulesTests : GameTest
{
    [Fact]
    public void RaisedSpikesCostAStepAndKillEnemies()
    {
        Play();
        Park();
        var spikes = Object.FindObjectsOfType<Spikes>();
        Put(spikes[0].gameObject, 2, 1);
        Key(KeyCode.D); // onto a lowered spike, which rises under the player
        Frames(15);
        // Worked count: 30 steps, minus 1 for the move, minus 1 for the spike rising under the
        // player, gives 28.
        Assert.Equal(28, player.steps);

        var enemy = Put(First("Enemy"), 3, 1);
        Put(spikes[1].gameObject, 4, 1);
        Key(KeyCode.D); // the enemy is kicked onto a raised spike
        Assert.True(enemy == null);
        // The kick leaves the player in place and costs one step, 28 to 27.
        Assert.Equal(27, player.steps);

        Put(spikes[2].gameObject, 3, 2);
        Key(KeyCode.W);
        Frames(15);
        Key(KeyCode.D); // onto a raised spike
        Frames(15);
        Assert.Equal(new Vector2(3, 2), Cell(player.gameObject));
        // The W move costs 1 (26) and the D move costs 1 (25). The raised spike costs 1 more,
        // giving 24, and the player stays on (3, 2).
        Assert.Equal(24, player.steps);

        var enemies = GameObject.FindGameObjectsWithTag("Enemy");
        Put(First("Box"), 5, 2);
        Put(enemies[0], 4, 2);
        Key(KeyCode.D); // two kicks in a row, into the box, raise and lower the spike under the player
        Put(enemies[1], 4, 2);
        Key(KeyCode.D);
        Frames(15);
        Put(enemies[2], 4, 2);
        Key(KeyCode.D); // it rises again, and hurts
        Frames(15);
        // Three kicks cost 3 (24 to 21). The third kick raises the spike under the player again,
        // costing 1 more, for 20.
        Assert.Equal(20, player.steps);
    }

    [Fact]
    public void PauseMenuControllerTogglesAndQuitsToMenuWhenTheLauncherAnswers()
    {
        Play();
        Park();
        var menu = new GameObject("PauseMenu").AddComponent<PauseMenuController>();
        menu.pausePanel = scene.pausePanel;
        menu.TogglePause();
        Assert.True(scene.pausePanel.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Key(KeyCode.D);
        // While timeScale is 0 the key press is ignored and the player stays at (1, 1).
        Assert.Equal(new Vector2(1, 1), Cell(player.gameObject));
        menu.ResumeGame();
        Assert.False(scene.pausePanel.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Key(KeyCode.D);
        Assert.Equal(new Vector2(2, 1), Cell(player.gameObject));

        menu.TogglePause();
        menu.QuitToMainMenu();
        Assert.Equal("status=request_exit", File.ReadAllText("game.txt"));
        // The test plays the launcher by answering closed in game.txt; within 40 frames the
        // controller sees it and quits.
        File.WriteAllText("game.txt", "status=closed");
        Frames(40);
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void PauseMenuControllerExitGameQuitsAndSaves()
    {
        Play();
        Park();
        Key(KeyCode.D);
        new GameObject("PauseMenu").AddComponent<PauseMenuController>().ExitGame();
        Assert.True(Engine.QuitRequested);
        // No current_user.txt exists, so the one step, 30 to 29, is saved under "default" at level
        // 1.
        Assert.Equal((1, 29), DataBase.LoadProgress("default"));
    }

    [Fact]
    public void BlockedPushesTheBoxAheadAndWallsRemoveSkeletons()
    {
        Play();
        Park();
        var box = Put(First("Box"), 3, 1);
        // Blocked checks the cell ahead of (2, 1), which is (3, 1). The box there can move on, so
        // it is pushed to (4, 1) and the move is not blocked.
        Assert.False(player.Blocked(new Vector3(2, 1, 0), Vector2.right));
        Assert.Equal(new Vector2(4, 1), Cell(box));

        var skeleton = Put(First("Enemy"), 1, 3);
        // The enemy at (1, 3) has the wall at x 0 behind it, so the move is blocked and the enemy
        // is gone a frame later.
        Assert.True(player.Blocked(new Vector3(2, 3, 0), Vector2.left));
        Frames(1);
        Assert.True(skeleton == null);
    }

    [Fact]
    public void DropdownSampleShowsTheSelectionOrAnError()
    {
        var sample = new GameObject("Sample").AddComponent<DropdownSample>();
        var text = sample.gameObject.AddComponent<TextMeshProUGUI>();
        var without = new GameObject("Without").AddComponent<TMP_Dropdown>();
        var with = new GameObject("With").AddComponent<TMP_Dropdown>();
        // DropdownSample keeps these fields private, so the test sets them through reflection.
        void Set(string field, object value) =>
            typeof(DropdownSample).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(sample, value);
        Set("text", text);
        Set("dropdownWithoutPlaceholder", without);
        Set("dropdownWithPlaceholder", with);

        without.value = 2;
        with.value = 1;
        sample.OnButtonClick();
        Assert.Equal("Selected values:\n2 - 1", text.text);
        with.value = -1;
        sample.OnButtonClick();
        Assert.Equal("Error: Please make a selection", text.text);
    }
}
