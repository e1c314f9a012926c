/*
 * Asks the Gemini generateContent endpoint for one multiple-choice programming question and hands
 * it to a callback. GetQuizData is a coroutine: it shows the loading panel, builds a Russian
 * prompt whose difficulty follows the current level, posts it as JSON, strips code fences from the
 * reply, parses and checks the quiz, and rejects questions this instance has already accepted. A
 * failed request or an unparsable reply ends the run without calling the callback. An invalid or
 * repeated question waits two seconds and starts a fresh run. The nested serializable classes
 * mirror the request and response JSON for JsonUtility.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class GeminiClient : MonoBehaviour
{
    private string apiUrl => geminiApiBase + "/v1beta/models/gemini-2.0-flash:generateContent?key=" + geminiApiKey;
    public string geminiApiBase = "https://generativelanguage.googleapis.com";
    public string geminiApiKey = "YOUR_GEMINI_API_KEY";

    /// <summary>
    /// Holds every accepted question text for the life of this component. Matching is exact, so a
    /// reworded question counts as new.
    /// </summary>
    private HashSet<string> usedQuestions = new HashSet<string>();

    public IEnumerator GetQuizData(Action<QuizData> onComplete)
{
   LoadingUIController.Instance.ShowLoading(); // показываем заглушку

    int level = ProgressTracker.Instance != null ? ProgressTracker.Instance.currentLevel : 1;

    // Levels map in pairs: 1–2 very easy, 3–4 basic, 5–6 medium, 7–8 advanced, and 9 or above
    // expert. A level of 0 or below falls in the first arm.
    string difficulty = level switch
    {
        <= 2 => "очень простой",
        <= 4 => "базовый",
        <= 6 => "средней сложности",
        <= 8 => "продвинутый",
        _    => "экспертный"
    };

  string prompt = "Сгенерируй " + difficulty + " вопрос по теме программирования. Верни **ТОЛЬКО** ЧИСТЫЙ JSON в следующем формате: " +
                "{\"question\":\"...\",\"options\":[\"...\", \"...\", \"...\", \"...\"],\"correctIndex\":номер_правильного_ответа}. " +
                "Варианты ответов должны быть максимально краткими (одно-два слова), чтобы помещались в кнопки. " +
                "Всегда 4 варианта, **только один** из них правильный. Позиция правильного ответа (correctIndex) должна быть **разной каждый раз**. " +
                "Исключи повторяющиеся вопросы. Никаких пояснений или лишнего текста — только JSON.";



    // This is the shape the endpoint expects, with contents[0].parts[0].text carrying the prompt.
    var requestData = new GeminiRequest
    {
        contents = new Content[]
        {
            new Content
            {
                parts = new Part[]
                {
                    new Part { text = prompt }
                }
            }
        }
    };

    string json = JsonUtility.ToJson(requestData);
    using UnityWebRequest request = new UnityWebRequest(apiUrl, "POST");
    // UTF-8 encoding is needed because the prompt is Cyrillic text.
    byte[] bodyRaw = Encoding.UTF8.GetBytes(json);
    request.uploadHandler = new UploadHandlerRaw(bodyRaw);
    request.downloadHandler = new DownloadHandlerBuffer();
    request.SetRequestHeader("Content-Type", "application/json");

    yield return request.SendWebRequest();

    // Failure here covers connection errors and HTTP error statuses, and the callback is not
    // called.
    if (request.result != UnityWebRequest.Result.Success)
    {
        Debug.LogError("Gemini Error: " + request.error);
        LoadingUIController.Instance.HideLoading();
        yield break;
    }

    var wrapper = JsonUtility.FromJson<GeminiResponse>(request.downloadHandler.text);
    // An empty or blocked response has no candidate or part; it ends like a failed request.
    var parts = wrapper?.candidates?.Length > 0 ? wrapper.candidates[0].content?.parts : null;
    if (parts == null || parts.Length == 0)
    {
        Debug.LogError("Gemini Error: в ответе нет вопроса\n" + request.downloadHandler.text);
        LoadingUIController.Instance.HideLoading();
        yield break;
    }
    string cleanText = parts[0].text;

    // 🧹 Очищаем возможные кавычки, маркеры и пробелы
    cleanText = cleanText.Trim();
    // Example: a reply of ```json, then {...}, then ``` leaves just {...}. Replace removes every
    // fence in the text, not only the outer ones.
    if (cleanText.StartsWith("```json"))
    {
        cleanText = cleanText.Replace("```json", "").Replace("```", "").Trim();
    }
    else if (cleanText.StartsWith("```"))
    {
        cleanText = cleanText.Replace("```", "").Trim();
    }

    // 🛡️ Парсинг с try/catch
    QuizData quizData = null;
    bool isParsed = false;

    try
    {
        // JsonUtility throws on text that is not JSON. A field missing from the reply keeps its
        // default value, so an absent correctIndex reads as 0.
        quizData = JsonUtility.FromJson<QuizData>(cleanText);
        isParsed = true;
    }
    catch (Exception ex)
    {
        Debug.LogError("Ошибка парсинга JSON от Gemini: " + ex.Message);
        Debug.LogError("Сырой ответ Gemini:\n" + cleanText);
        LoadingUIController.Instance.HideLoading();
        yield break;
    }

    if (isParsed)
    {
        // ✅ Валидация вопроса
        if (string.IsNullOrWhiteSpace(quizData.question) ||
            quizData.options == null || quizData.options.Length < 2 ||
            quizData.correctIndex < 0 || quizData.correctIndex >= quizData.options.Length)
        {
            Debug.LogError("Некорректные данные викторины от Gemini!");
            Debug.LogError("Вопрос: " + quizData.question);
            Debug.LogError("Варианты: " + string.Join(", ", quizData.options ?? new string[0]));
            Debug.LogError("Индекс правильного ответа: " + quizData.correctIndex);

            // This run ends without calling HideLoading, so the loading panel stays up until a
            // later run reaches one of its HideLoading calls.
            yield return new WaitForSeconds(2f);
            // The retry runs as a new coroutine on this component with the same callback, so the
            // coroutine the caller started has already finished by then.
            StartCoroutine(GetQuizData(onComplete));
            yield break;
        }

        // 🔁 Защита от повтора
        if (usedQuestions.Contains(quizData.question))
        {
            Debug.LogWarning("Повторный вопрос от Gemini, ждём и пробуем ещё...");
            yield return new WaitForSeconds(2f);
            StartCoroutine(GetQuizData(onComplete));
            yield break;
        }

        // Recorded before the callback runs, so a question is marked as used even if showing it
        // fails.
        usedQuestions.Add(quizData.question);
        onComplete?.Invoke(quizData);
    }

LoadingUIController.Instance.HideLoading();
}


#region SERIALIZABLE CLASSES

    [Serializable]
    public class GeminiRequest
    {
        public Content[] contents;
    }

    [Serializable]
    public class Content
    {
        public Part[] parts;
    }

    [Serializable]
    public class Part
    {
        public string text;
    }

    [Serializable]
    public class GeminiResponse
    {
        public Candidate[] candidates;
    }

    [Serializable]
    public class Candidate
    {
        public Content content;
    }

    /// <summary>
    /// These classes have public fields only, as JsonUtility needs. This QuizData is separate from
    /// QuizManager.QuizData, which Player copies into.
    /// </summary>
    [Serializable]
    public class QuizData
    {
        public string question;
        public string[] options;
        public int correctIndex;
    }

    #endregion

}
