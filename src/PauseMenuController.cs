/*
 * Runs a second pause menu driven by Escape, where the panel's visibility is the pause state and
 * resuming restores time and Player input. QuitToMainMenu saves progress and writes an exit
 * request to game.txt in the working directory. It quits only if an outside launcher answers with
 * a closed status within five seconds. ExitGame quits at once, with neither a save nor the
 * handshake.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Diagnostics;
using System.IO;

public class PauseMenuController : MonoBehaviour
{
    public GameObject pausePanel;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            TogglePause();
        }
    }

    public void TogglePause()
    {
        // The panel's active state is the only pause flag; Player input is blocked through SetPaused.
        bool isPaused = pausePanel.activeSelf;
        pausePanel.SetActive(!isPaused);
        // Example: a hidden panel means the game is running, so the toggle shows the panel and
        // sets timeScale to 0. Pressed again, it hides the panel and sets timeScale to 1.
        Time.timeScale = isPaused ? 1 : 0;
        if (Player.Instance != null) Player.Instance.SetPaused(!isPaused);
    }

    public void ResumeGame()
    {
        pausePanel.SetActive(false);
        Time.timeScale = 1f;
        if (Player.Instance != null) Player.Instance.SetPaused(false);
    }

    public void QuitToMainMenu()
    {
        // Needed before the coroutine starts, because its WaitForSeconds would not advance while
        // time is frozen.
        Time.timeScale = 1f;
        StartCoroutine(QuitWithExitRequest());
    }

    private System.Collections.IEnumerator QuitWithExitRequest()
    {
        // Saved before the request, so progress is stored even when the launcher never confirms.
        ProgressTracker.Instance.SaveProgressToDB();

        string path = Path.Combine(Directory.GetCurrentDirectory(), "game.txt");
        try
        {
            File.WriteAllText(path, "status=request_exit");
            UnityEngine.Debug.Log("[Unity] Игрок запросил выход в меню (request_exit).");
        }
        catch (IOException ex)
        {
            UnityEngine.Debug.LogError("[Unity] Ошибка при записи статуса выхода: " + ex.Message);
            yield break;
        }

        float timeout = 5f;
        float elapsed = 0f;

        while (elapsed < timeout)
        {
            yield return new WaitForSeconds(0.5f);
            elapsed += 0.5f;

            string content;
            try { content = File.ReadAllText(path).Trim(); }
            catch (IOException) { continue; } // the launcher may be writing it; read again next time
            if (content == "status=closed")
            {
                UnityEngine.Debug.Log("[Unity] Java подтвердила статус 'closed'. Закрываем Unity.");
                Application.Quit();
                yield break;
            }
        }

        UnityEngine.Debug.LogWarning("[Unity] Java не успела подтвердить статус. Выход отменён.");
    }


    public void ExitGame()
    {
        Application.Quit();
    }
}
