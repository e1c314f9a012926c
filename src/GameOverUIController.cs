/*
 * Shows the game-over message panel and, when it is closed, resets the run: steps go back to 30
 * and are saved, the step and level texts are refreshed, and the map for the current level is
 * generated again.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class GameOverUIController : MonoBehaviour
{
    public GameObject gameOverPanel;
    public TextMeshProUGUI messageText;

    public static GameOverUIController Instance;

    private void Awake()
    {
        Instance = this;
        gameOverPanel.SetActive(false);
    }

    public void ShowPanel(string message)
    {
        gameOverPanel.SetActive(true);
        messageText.text = message;
    }

    public void HidePanel()
    {
        gameOverPanel.SetActive(false);

        // 1. Вернуть шаги на 30
        var tracker = ProgressTracker.Instance;
        // Set before saving so the stored row holds 30, and before GenerateMap because the newly
        // spawned Player reads its steps from the tracker in Start.
        tracker.currentSteps = 30;
        tracker.SaveProgressToDB();

        // 2. Обнови прогресс в ProgressTracker
        tracker.SetProgress(tracker.currentLevel, tracker.currentSteps);

        // 3. Обнови UI шагов и уровня
        var player = Player.Instance;
        player.UpdateStepsUI();
        player.UpdateLevelUI();

        // 4. Перегенерируем карту
        LevelGenerator.Instance.SetLevel(tracker.currentLevel);
        LevelGenerator.Instance.GenerateMap();
    }

}
