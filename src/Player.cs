/*
 * Moves the player one grid cell per W, A, S or D press and spends a step for each move, pushing
 * boxes and enemies through their Push components. Walls, boxes and enemies are collected once by
 * tag in Start, while spikes are found again on every move and toggled with it. Steps are mirrored
 * into ProgressTracker. At zero, RestartLevel drops the player a level, saves, and opens the
 * game-over panel, and closing that panel rebuilds the map. Picking up the key and then touching
 * the exit requests a quiz from GeminiClient and shows it through QuizManager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using TMPro;

public class Player : MonoBehaviour
{
    [HideInInspector] public int steps = 30;
    private bool isPaused = false;

    /// <summary>
    /// Filled once in Start from tags, so objects tagged later are not added. Entries that Unity
    /// has destroyed are skipped by the truthiness checks in Move and Blocked.
    /// </summary>
    List<GameObject> Wall = new List<GameObject>();
    List<GameObject> Box = new List<GameObject>();
    List<GameObject> Enemy = new List<GameObject>();

    public GeminiClient geminiClient;
    public QuizManager quizManager;

    [Space]
    public TMP_Text stepsText;     // Канвас шагов
    public TMP_Text levelText;     // Канвас уровня игрока

    private Spikes[] spikes;

    public static Player Instance { get; private set; }

    private bool hasKey = false; // ключ

    private Rigidbody2D rb;

    void Awake()
    {
        // Each new Player replaces the static reference, so after a map rebuild it points at the
        // newest one.
        Instance = this;
        rb = GetComponent<Rigidbody2D>();  // Инициализация Rigidbody2D
    }

    void Start()
    {
        // 1. Собираем объекты
        Box.AddRange(GameObject.FindGameObjectsWithTag("Box"));
        Enemy.AddRange(GameObject.FindGameObjectsWithTag("Enemy"));
        Wall.AddRange(GameObject.FindGameObjectsWithTag("Wall"));
        spikes = FindObjectsOfType<Spikes>();

        // 2. Находим UI
        if (stepsText == null)
            stepsText = GameObject.Find("StepsText")?.GetComponent<TMP_Text>();

        if (levelText == null)
            levelText = GameObject.Find("LevelText")?.GetComponent<TMP_Text>();

        // 3. Инициализируем шаги и UI



        // Инициализация шагов из ProgressTracker
        steps = ProgressTracker.Instance.currentSteps;

        UpdateStepsUI();
        UpdateLevelUI();

        // Автоматическое назначение quizManager и geminiClient
        if (quizManager is null)
            quizManager = FindObjectOfType<QuizManager>();

        if (geminiClient is null)
            geminiClient = FindObjectOfType<GeminiClient>();

    }

    void Update()
    {
        if (isPaused) return; // пауза

        if (Input.GetKeyDown(KeyCode.W)) Move(Vector2.up);
        else if (Input.GetKeyDown(KeyCode.S)) Move(Vector2.down);
        else if (Input.GetKeyDown(KeyCode.A)) Move(Vector2.left);
        else if (Input.GetKeyDown(KeyCode.D)) Move(Vector2.right);
    }

    /// <summary>
    /// Returns false with no step spent when a wall, a box that cannot be pushed, or an enemy
    /// without Push is in the way. An enemy with Push costs a step even when it cannot move.
    /// </summary>
    public bool Move(Vector2 direction)
    {
        // Ортогональность
        if (Mathf.Abs(direction.x) < 0.5f)
            direction.x = 0;
        else
            direction.y = 0;

        // Example: (0.7, 0.7) has an absolute x of at least 0.5, so y is zeroed and (0.7, 0)
        // normalises to (1, 0). By the same rule, (0.3, -0.9) becomes (0, -1).
        direction.Normalize();

        Vector3 targetPosition = transform.position + new Vector3(direction.x, direction.y, 0f);

        foreach (var w in Wall)
        {
            if (w && w.transform.position == targetPosition)
                return false;
        }

        foreach (var b in Box)
        {
            if (b && b.transform.position == targetPosition)
            {
                var push = b.GetComponent<Push>();
                // A successful push spends a step and returns without moving the player, who stays
                // in its cell.
                if (push != null && push.Move(direction))
                {
                    OnMoveAction();
                    return true;
                }
                else
                    return false;
            }
        }

        foreach (var e in Enemy)
        {
            if (e && e.transform.position == targetPosition)
            {
                var push = e.GetComponent<Push>();
                if (push != null)
                {
                    bool success = push.Move(direction);

                    // Шаг сработает в любом случае
                    OnMoveAction();

                    if (success)
                        ProgressTracker.Instance.IncrementStep();

                    return success;
                }
                else
                {
                    return false;
                }
            }
        }

        foreach (var spike in spikes)
        {
            // Damage comes in addition to the move's own step, so a raised spike costs two; it is
            // checked before the toggle in OnMoveAction. Compared on the grid: spikes lie at z = 1.
            if (spike && Vector2.Distance(spike.transform.position, targetPosition) < 0.1f && spike.spikeUp)
            {
                OnSpikeDamage(); // урон от поднятых шипов
            }
        }

        rb.MovePosition(targetPosition);
        OnMoveAction();
        return true;

    }

    void OnMoveAction()
    {
        ToggleAllSpikes();

        // Example: with 3 steps, entering a raised spike drops the count to 2 in OnSpikeDamage and
        // then to 1 here.
        steps--;
        ProgressTracker.Instance.currentSteps = steps;
        UpdateStepsUI();

        // At zero or below the level restarts; RestartLevel's SetProgress gives the player 30 steps
        // again.
        if (steps <= 0)
        {
            RestartLevel();
            return;
        }
    }

    public void OnSpikeDamage()
    {
        Debug.Log("Получен урон от шипов!");

        steps--;
        ProgressTracker.Instance.currentSteps = steps;
        UpdateStepsUI();

        if (steps <= 0)
            RestartLevel();
    }

    void RestartLevel()
    {
        Debug.Log("Шаги закончились!");

        // Переход на предыдущий уровень, но не ниже 1
      int prevLevel = Mathf.Max(1, ProgressTracker.Instance.currentLevel - 1);
        // Example: level 4 goes back to 3, and level 1 stays at 1. Steps reset to 30, and the row
        // is saved before the panel appears.
        ProgressTracker.Instance.SetProgress(prevLevel, 30);
        ProgressTracker.Instance.SaveProgressToDB();

        // Окно с сообщением о поражении
        GameOverUIController.Instance.ShowPanel("Шаги закончились! Вы вернулись на предыдущий уровень.");
    }

    void ToggleAllSpikes()
    {
        // Spikes are found again on every move, and Move's spike check uses this array from the
        // previous toggle or from Start.
        spikes = FindObjectsOfType<Spikes>(); // обновим на случай появления новых

        foreach (var spike in spikes)
        {
            spike?.Toggle();
        }
    }

    /// <summary>
    /// Checks the cell one step in the given direction from position. A box or enemy there is not
    /// just tested: it is moved when its Push or Skeleton allows, and the cell counts as blocked
    /// only if that move fails or the component is missing.
    /// </summary>
    public bool Blocked(Vector3 position, Vector2 direction)
    {
        Vector2 target = new Vector2(position.x, position.y) + direction;

        foreach (var w in Wall)
        {
            if (w && w.transform.position == (Vector3)target)
                return true;
        }

        foreach (var b in Box)
        {
            if (b && (Vector2)b.transform.position == target)
            {
                var push = b.GetComponent<Push>();
                return (push == null) || !push.Move(direction);
            }
        }

        foreach (var e in Enemy)
        {
            if (e && (Vector2)e.transform.position == target)
            {
                var skeleton = e.GetComponent<Skeleton>();
                return (skeleton == null) || !skeleton.Move(direction);
            }
        }

        return false;
    }

    public void RemoveBox(GameObject box)
    {
        Box.Remove(box);
    }

    public void RemoveEnemy(GameObject enemy)
    {
        Enemy.Remove(enemy);
    }

    // victory part
    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Key"))
        {
            // The key is consumed here, and the exit does nothing until this flag is true.
            hasKey = true;
            Destroy(other.gameObject);
        }
        else if (other.CompareTag("Exit") && hasKey)
        {
            Debug.Log("Уровень пройден!");
            hasKey = false;

            if (geminiClient == null)
{
    geminiClient = FindObjectOfType<GeminiClient>();
    Debug.LogWarning("GeminiClient был null, нашли заново: " + (geminiClient != null));
}

if (quizManager == null)
{
    quizManager = FindObjectOfType<QuizManager>();
    Debug.LogWarning("QuizManager был null, нашли заново: " + (quizManager != null));
}

if (geminiClient != null && quizManager != null)
{
    Debug.Log("Всё готово, запрашиваем викторину...");
    // The coroutine runs on this Player, so it stops if the Player object is destroyed before the
    // reply arrives.
    StartCoroutine(geminiClient.GetQuizData(quiz =>
    {
        Debug.Log("Вопрос получен от Gemini!");
        // GeminiClient.QuizData and QuizManager.QuizData are distinct types, so the fields are
        // copied across.
        QuizManager.QuizData localQuiz = new QuizManager.QuizData()
        {
            question = quiz.question,
            options = quiz.options,
            correctIndex = quiz.correctIndex
        };
        quizManager.ShowQuiz(localQuiz);
    }));
}
else
{
    Debug.LogError("❌ Не найден quizManager или geminiClient");
}
        }
    }


    public void UpdateStepsUI()
    {
        if (stepsText != null)
            stepsText.text = "Шаги: " + steps;
    }

    // Обновление Канвас уровня
    public void UpdateLevelUI()
    {
        if (levelText != null)
            levelText.text = $"Уровень: {ProgressTracker.Instance.currentLevel}";
    }

    public void SetPaused(bool paused)
    {
        // Only the key handling in Update reads this flag, so Move called from elsewhere still
        // works while paused.
        isPaused = paused;
    }

}
