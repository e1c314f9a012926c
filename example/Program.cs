// The example does the engine's part: it builds the scene that the scripts expect, as the editor
// would hold it, runs about 60 frames a second, turns keys into what a player does and draws the
// grid as text. Run it from the folder where the game keeps current_user.txt and game.txt.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scene's objects that the player sees or clicks.
/// </summary>
public class GameScene
{
    /// <summary>
    /// Build fills these fields. Press clicks the buttons and Draw reads the panels and texts.
    /// </summary>
    public GameObject loadingPanel, gameOverPanel, quizPanel, pausePanel;
    public TextMeshProUGUI messageText, questionText, stepsText, levelText;
    public Button okButton, resumeButton, exitButton;
    public Button[] answerButtons;
    public LevelGenerator levelGenerator;
    public GeminiClient geminiClient;

    /// <summary>
    /// Builds the scene under an inactive root, so that every field is set before Awake, then
    /// activates it: the objects wake in the order they are listed, ProgressTracker first.
    /// </summary>
    public static GameScene Build()
    {
        var scene = new GameScene();
        var root = new GameObject("Scene");
        // Components added under an inactive root get no Awake until it is activated, so every
        // field set below is in place when Awake runs.
        root.SetActive(false);
        GameObject Make(string name, GameObject parent = null)
        {
            var obj = new GameObject(name);
            // Everything hangs under root, so the single SetActive(true) at the end wakes it all.
            // An object outside root would wake at once.
            obj.transform.parent = (parent ?? root).transform;
            return obj;
        }
        Button MakeButton(string name, GameObject parent, UnityEngine.Events.UnityAction onClick)
        {
            var button = Make(name, parent).AddComponent<Button>();
            Make("Text", button.gameObject).AddComponent<TextMeshProUGUI>();
            if (onClick != null)
                button.onClick.AddListener(onClick);
            return button;
        }
        GameObject Prefab(string name, string tag, bool trigger)
        {
            var prefab = Engine.Prefab(name);
            prefab.tag = tag;
            prefab.AddComponent<BoxCollider2D>().isTrigger = trigger;
            return prefab;
        }
        GameObject Wall(string name)
        {
            var wall = Prefab(name, "Wall", false);
            wall.layer = LayerMask.NameToLayer("Wall");
            return wall;
        }

        // Made first so that it wakes before every object after it.
        Make("ProgressTracker").AddComponent<ProgressTracker>();

        scene.loadingPanel = Make("LoadingPanel");
        Make("LoadingUI").AddComponent<LoadingUIController>().loadingPanel = scene.loadingPanel;

        var gameOver = Make("GameOverUI").AddComponent<GameOverUIController>();
        // The chained assignment gives the controller and the scene the same panel object.
        gameOver.gameOverPanel = scene.gameOverPanel = Make("GameOverPanel");
        gameOver.messageText = scene.messageText = Make("MessageText", scene.gameOverPanel).AddComponent<TextMeshProUGUI>();
        scene.okButton = MakeButton("OkButton", scene.gameOverPanel, gameOver.HidePanel);

        var level = scene.levelGenerator = Make("LevelGenerator").AddComponent<LevelGenerator>();
        level.wallLeftPrefab = Wall("WallLeft");
        level.wallRightPrefab = Wall("WallRight");
        level.wallTopPrefab = Wall("WallTop");
        level.wallBottomPrefab = Wall("WallBottom");
        level.floorPrefab = Engine.Prefab("Floor");
        level.playerPrefab = Prefab("Player", "Player", false);
        level.playerPrefab.AddComponent<Player>();
        level.playerPrefab.AddComponent<Rigidbody2D>();
        level.boxPrefab = Prefab("Box", "Box", false);
        level.boxPrefab.AddComponent<Push>();
        level.enemyPrefab = Prefab("Enemy", "Enemy", false);
        level.enemyPrefab.AddComponent<Push>();
        level.enemyPrefab.AddComponent<Skeleton>();
        // Spikes, keys and exits are triggers the player enters. Walls, boxes, enemies and the
        // player have solid colliders.
        level.spikePrefab = Prefab("Spike", "Untagged", true);
        level.spikePrefab.AddComponent<Spikes>();
        level.spikePrefab.AddComponent<Animator>();
        level.keyPrefab = Prefab("Key", "Key", true);
        level.exitPrefab = Prefab("Exit", "Exit", true);

        Make("ProgressLoader").AddComponent<ProgressLoader>().levelGenerator = level;

        var quiz = Make("QuizManager").AddComponent<QuizManager>();
        quiz.quizPanel = scene.quizPanel = Make("QuizPanel");
        quiz.questionText = scene.questionText = Make("QuestionText", scene.quizPanel).AddComponent<TextMeshProUGUI>();
        quiz.answerButtons = scene.answerButtons =
            Enumerable.Range(1, 4).Select(i => MakeButton("Answer" + i, scene.quizPanel, null)).ToArray();

        scene.geminiClient = Make("GeminiClient").AddComponent<GeminiClient>();

        var pause = Make("PauseManager").AddComponent<PauseManager>();
        pause.pauseMenuUI = scene.pausePanel = Make("PausePanel");
        scene.resumeButton = MakeButton("ResumeButton", scene.pausePanel, pause.Resume);
        scene.exitButton = MakeButton("ExitButton", scene.pausePanel, pause.ExitToMainMenu);

        scene.stepsText = Make("StepsText").AddComponent<TextMeshProUGUI>();
        scene.levelText = Make("LevelText").AddComponent<TextMeshProUGUI>();

        // Activation wakes the objects in the order they were made above.
        root.SetActive(true);
        return scene;
    }

    /// <summary>
    /// W/A/S/D and Esc go to Input for the next frame; the other keys click the shown panel's buttons.
    /// </summary>
    public void Press(char key)
    {
        // The index picks from the array below, so "wasd" and the key array must stay in the same
        // order.
        int move = "wasd".IndexOf(key);
        if (move >= 0)
            Engine.PressKey(new[] { KeyCode.W, KeyCode.A, KeyCode.S, KeyCode.D }[move]);
        else if (key == '\x1b')
            Engine.PressKey(KeyCode.Escape);
        else if (key >= '1' && key <= '4' && quizPanel.activeSelf)
            answerButtons[key - '1'].onClick.Invoke();
        else if ((key == '\r' || key == '\n') && gameOverPanel.activeSelf)
            okButton.onClick.Invoke();
        else if (key == 'r' && pausePanel.activeSelf)
            resumeButton.onClick.Invoke();
        else if (key == 'q' && pausePanel.activeSelf)
            exitButton.onClick.Invoke();
    }

    /// <summary>
    /// The grid from the top row down, the active texts and the last log lines.
    /// </summary>
    public string Draw(IEnumerable<string> log)
    {
        // A new char of zero has IndexOf -1 there, so any mark fills an empty cell. Otherwise the
        // higher rank wins: '#' (2) covers '.' (1), and '@' (9) covers all.
        const string ranks = " .#_^XKBE@"; // a later mark covers an earlier one on the same cell
        var grid = new char[levelGenerator.height, levelGenerator.width];
        foreach (Transform child in levelGenerator.transform)
        {
            var obj = child.gameObject;
            // Rounded to the nearest cell, so a piece partway through a move shows on the closer
            // cell.
            int x = (int)MathF.Round(child.position.x), y = (int)MathF.Round(child.position.y);
            char mark = obj.GetComponent<Spikes>() is Spikes spike ? (spike.spikeUp ? '^' : '_')
                : obj.tag switch { "Wall" => '#', "Player" => '@', "Box" => 'B', "Enemy" => 'E', "Key" => 'K', "Exit" => 'X', _ => '.' };
            // Pieces outside the grid are not drawn, since they would index past the array.
            if (x >= 0 && y >= 0 && x < levelGenerator.width && y < levelGenerator.height && ranks.IndexOf(mark) > ranks.IndexOf(grid[y, x]))
                grid[y, x] = mark;
        }
        var text = new StringBuilder();
        text.AppendLine($"{stepsText.text}   {levelText.text}");
        // Rows run from the highest y down, so up on screen is +y.
        for (int y = levelGenerator.height - 1; y >= 0; y--)
            text.AppendLine(new string(Enumerable.Range(0, levelGenerator.width).Select(x => grid[y, x] == '\0' ? ' ' : grid[y, x]).ToArray()));
        text.AppendLine("@ игрок  # стена  B ящик  E враг  K ключ  X выход  ^ шипы подняты  _ опущены");
        if (loadingPanel.activeSelf)
            text.AppendLine("Загрузка вопроса...");
        if (quizPanel.activeSelf)
        {
            text.AppendLine(questionText.text);
            for (int i = 0; i < answerButtons.Length; i++)
                if (answerButtons[i].gameObject.activeSelf)
                    text.AppendLine($"  {i + 1}) {answerButtons[i].GetComponentInChildren<TextMeshProUGUI>().text}");
        }
        if (gameOverPanel.activeSelf)
            text.AppendLine(messageText.text + "   [Enter] OK");
        if (pausePanel.activeSelf)
            text.AppendLine("ПАУЗА   [R] продолжить   [Q] выйти в главное меню");
        text.AppendLine("Клавиши: W/A/S/D ход, Esc пауза, 1-4 ответ, Enter OK, R продолжить, Q выход в меню");
        text.AppendLine("----");
        foreach (string line in log)
            text.AppendLine(line);
        return text.ToString();
    }
}

public static class Program
{
    public static void Main()
    {
        var screen = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log); // Debug output is drawn under the grid
        var scene = GameScene.Build();
        // Each environment variable overrides its field only when set. Otherwise the component's
        // own value stays.
        scene.geminiClient.geminiApiBase = Environment.GetEnvironmentVariable("GEMINI_API_URL") ?? scene.geminiClient.geminiApiBase;
        scene.geminiClient.geminiApiKey = Environment.GetEnvironmentVariable("GEMINI_API_KEY") ?? scene.geminiClient.geminiApiKey;
        var lines = new List<string>();

        var keys = new ConcurrentQueue<char>();
        new Thread(() =>
        {
            while (true)
            {
                // Redirected input is read char by char, and Read gives -1 at its end, which ends
                // this thread. ReadKey(true) keeps the key from being echoed.
                int key = Console.IsInputRedirected ? Console.In.Read() : Console.ReadKey(true).KeyChar;
                if (key < 0)
                    return;
                // Lowercased so that 'W' and 'w', 'R' and 'r' act the same.
                keys.Enqueue(char.ToLowerInvariant((char)key));
            }
        }) { IsBackground = true }.Start();

        string shown = null;
        while (!Engine.QuitRequested)
        {
            // At most one key per frame. Keys pressed faster wait in the queue.
            if (keys.TryDequeue(out char key))
                scene.Press(key);
            Engine.Frame();
            lines.AddRange(log.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries));
            log.GetStringBuilder().Clear();
            // Keeps the last 8 log lines: with 11, the first 3 are dropped.
            lines.RemoveRange(0, Math.Max(0, lines.Count - 8));
            string picture = scene.Draw(lines);
            // Redrawn only on change. The ANSI home and clear codes are sent only to a terminal,
            // not to redirected output.
            if (picture != shown)
                screen.Write((Console.IsOutputRedirected ? "" : "\x1b[H\x1b[2J") + picture);
            shown = picture;
            // 16 ms between frames gives a little under 60 frames a second once the frame's own
            // time is added.
            Thread.Sleep(16);
        }
    }
}
