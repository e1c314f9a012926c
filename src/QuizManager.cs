/*
 * Shows a four-option question and applies the answer to the shared progress. ShowQuiz validates
 * the data, hides the loading overlay, fills the button labels, wires each button to CheckAnswer
 * with its own index and stores the correct index. A right answer raises the level, resets steps
 * to 30, saves and regenerates the map. A wrong answer lowers the level to no less than 1, resets
 * the tracker's steps, saves and shows the game-over panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class QuizManager : MonoBehaviour
{
    public Player player;
    public GameObject quizPanel;
    public TextMeshProUGUI questionText;
    public Button[] answerButtons;
    /// <summary>
    /// Written only by ShowQuiz; until then it is 0, so CheckAnswer compares against whatever the
    /// last shown quiz set.
    /// </summary>
    int correctAnswer;

    [System.Serializable]
    public class QuizData
    {
        public string question;
        public string[] options = new string[4];
        public int correctIndex;
    }

    void Start() => quizPanel.SetActive(false);

    public void ShowQuiz(QuizData quiz)
    {
        // ✅ Проверка входных данных
        if (quiz == null ||  string.IsNullOrEmpty(quiz.question) || quiz.options == null || quiz.options.Length < 4)
        {
            Debug.LogError($" Некорректные данные викторины!");
            LoadingUIController.Instance.HideLoading();
            return;
        }

        Debug.Log($" Вопрос: {quiz.question} | Правильный индекс: {quiz.correctIndex}");

        quizPanel.SetActive(true);

        LoadingUIController.Instance.HideLoading(); // скрываем загрузку
        questionText.text = quiz.question;

        // Since at least four options are required, a button is hidden only when there are more
        // buttons than options, e.g. five buttons with four options hides the fifth; nothing here
        // shows it again.
        for (int i = 0; i < answerButtons.Length; i++)
        {
            if (i < quiz.options.Length)
            {
                var text = answerButtons[i].GetComponentInChildren<TextMeshProUGUI>();
                if (text != null)
                {
                    text.text = quiz.options[i];
                }

                // The copy is needed because a C# for loop shares one variable i, so without it
                // every listener would see the final value answerButtons.Length.
                int index = i;
                // Clearing old listeners keeps a reused button from calling CheckAnswer once for
                // every earlier quiz.
                answerButtons[i].onClick.RemoveAllListeners();
                answerButtons[i].onClick.AddListener(() => CheckAnswer(index));
            }
            else
            {
                answerButtons[i].gameObject.SetActive(false);
            }
        }

        correctAnswer = quiz.correctIndex;
    }

    public void CheckAnswer(int index)
    {
        quizPanel.SetActive(false);
        LoadingUIController.Instance.HideLoading();

        if (index == correctAnswer)// правильный ответ
        {
            Debug.Log(" Правильный ответ!"); 
            
            // Example: level 3 becomes 4, which is saved and then passed to the generator before
            // the new map is built.
            ProgressTracker.Instance.currentLevel++;// переходим на следующий уровень
            
            ProgressTracker.Instance.currentSteps = 30;// возвращаем шаги на стандартные и игроку
            Player.Instance.steps = 30;

            Player.Instance.UpdateStepsUI();
            Player.Instance.UpdateLevelUI();

            ProgressTracker.Instance.SaveProgressToDB();// сохраняем прогресс

            LevelGenerator.Instance.SetLevel(ProgressTracker.Instance.currentLevel);
            LevelGenerator.Instance.GenerateMap();

            
        }
        else
        {
            Debug.Log(" Неправильный ответ. Уровень снижается.");
            

            // Example: level 4 drops to 3, while level 1 stays 1.
            ProgressTracker.Instance.currentLevel = Mathf.Max(1, ProgressTracker.Instance.currentLevel - 1);
            // Only the tracker's steps are reset on this path; Player.Instance.steps is left as it
            // was.
            ProgressTracker.Instance.currentSteps = 30;

            ProgressTracker.Instance.SaveProgressToDB();

            Player.Instance.UpdateLevelUI();

            GameOverUIController.Instance.ShowPanel("Неверный ответ. Вы откатились на уровень назад!");
        }
    }

}
