using UnityEngine;

/// <summary>
/// Loads the saved level and steps in Awake, so the map is built before any Start method runs.
/// </summary>
public class ProgressLoader : MonoBehaviour
{
    public LevelGenerator levelGenerator;

    void Awake()
    {
        string playerName = SessionManager.GetCurrentPlayerName();

        if (string.IsNullOrEmpty(playerName))
        {
            Debug.LogWarning("Имя игрока не задано. Прогресс не загружен.");
            return;
        }

        (int level, int steps) = DataBase.LoadProgress(playerName);
        Debug.Log($"[БД] Загружен прогресс игрока '{playerName}': уровень {level}, шаги {steps}");

        // ✅ Передаём прогресс
        ProgressTracker.Instance.SetProgress(level, steps);

        // ✅ Генерируем уровень
        if (levelGenerator != null)
        {
            // SetLevel clamps the loaded level to at least 1, as SetProgress does for the tracker.
            levelGenerator.SetLevel(level);
            levelGenerator.GenerateMap();
        }

        // ✅ Обновляем UI игрока (если уже есть)
        if (Player.Instance != null)
        {
            // Player may not exist yet in Awake; the null check skips it.
            Player.Instance.steps = steps;
        }
    }
}
