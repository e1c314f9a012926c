/*
 * Keeps one shared copy of the player's level and step count that survives scene loads, plus three
 * in-memory statistics counters. Awake makes the first tracker the static Instance and destroys
 * any later duplicate's game object. Start loads progress for the session player from DataBase,
 * and quitting the application writes it back. Loading and SetProgress both clamp the level to at
 * least 1 and the steps to at least 0, then copy the steps into Player.Instance when one exists.
 */
using UnityEngine;

public class ProgressTracker : MonoBehaviour
{
    public static ProgressTracker Instance { get; private set; }

    public int currentLevel = 1;
    public int currentSteps = 30;

    // Дополнительная статистика:
    public int stepsTaken = 0;
    public int levelsCompleted = 0;
    public int deaths = 0;

    void Awake()
    {
        // A tracker created later, for example by reloading a scene that contains one, destroys
        // itself, so Instance keeps pointing at the persistent original.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    void Start()
    {
        LoadProgressFromDB();
    }

    void OnApplicationQuit()
    {
        Debug.Log("Выход из игры — сохраняем прогресс...");
        SaveProgressToDB();
    }

    // 📥 Загрузка прогресса из БД
    public void LoadProgressFromDB()
    {
        string currentPlayer = SessionManager.GetCurrentPlayerName();
        if (string.IsNullOrEmpty(currentPlayer))
        {
            Debug.LogWarning("Прогресс не загружен: имя игрока не указано.");
            return;
        }

        var (level, steps) = DataBase.LoadProgress(currentPlayer);
        // Clamping example: a stored level 0 with steps -5 becomes level 1 with 0 steps.
        currentLevel = Mathf.Max(1, level);
        currentSteps = Mathf.Max(0, steps);

        ApplyProgressToPlayer();

        Debug.Log($"Загружен прогресс: Уровень {currentLevel}, Шаги {currentSteps}");
    }

    // 📤 Сохранение прогресса в БД
    public void SaveProgressToDB()
    {
        string currentPlayer = SessionManager.GetCurrentPlayerName();
        if (string.IsNullOrEmpty(currentPlayer))
        {
            Debug.LogWarning("Прогресс не сохранён: имя игрока не указано.");
            return;
        }

        // The fields are written as they stand, so values that other code assigns directly to
        // currentLevel or currentSteps are saved without the clamping that SetProgress applies.
        DataBase.SaveProgress(currentPlayer, currentLevel, currentSteps);
        Debug.Log($"Сохранён прогресс: Уровень {currentLevel}, Шаги {currentSteps}");
    }

    // 🔧 Установка прогресса вручную
    public void SetProgress(int level, int steps)
    {
        currentLevel = Mathf.Max(1, level);
        currentSteps = Mathf.Max(0, steps);
        ApplyProgressToPlayer();
    }

    // 🧩 Передача шагов в Player
    private void ApplyProgressToPlayer()
    {
        // If no Player exists yet, the steps stay only in currentSteps until a later load or
        // SetProgress call.
        if (Player.Instance != null)
        {
            Player.Instance.steps = currentSteps;
        }
    }

    // 📊 Статистика (если нужна)
    public void IncrementStep() => stepsTaken++;
    /// <summary>
    /// These counters live only in memory; neither SaveProgressToDB nor LoadProgressFromDB touches
    /// them.
    /// </summary>
    public void IncrementLevelComplete() => levelsCompleted++;
    public void IncrementDeath() => deaths++;
}
