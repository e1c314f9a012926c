/*
 * Toggles a pause menu with Escape, freezing game time and Player input, and saves progress when
 * pausing. ExitToMainMenu saves and then runs a file handshake with an outside launcher. It writes
 * an exit request to game.txt in the working directory and polls for a closed reply before
 * quitting.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.IO;

public class PauseManager : MonoBehaviour
{
    public GameObject pauseMenuUI;
    public Player player;

    private bool isPaused = false;

    void Start()
    {
        if (pauseMenuUI != null)
        {
            pauseMenuUI.SetActive(false);
        }
    }

    void Update()
    {
        player = Player.Instance; // игрок создаётся LevelGenerator во время игры
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (isPaused)
                Resume();
            else
                Pause();
        }
    }

    public void Pause()
    {
        pauseMenuUI.SetActive(true);
        // A timeScale of 0 stops scaled time. Player input is blocked separately through
        // SetPaused, because key handling in Update still runs.
        Time.timeScale = 0f;
        isPaused = true;

        if (player != null)
        {
            player.SetPaused(true);
        }

        ProgressTracker.Instance.SaveProgressToDB();
    }

    public void Resume()
    {
        pauseMenuUI.SetActive(false);
        Time.timeScale = 1f;
        isPaused = false;

        if (player != null)
        {
            player.SetPaused(false);
        }
    }

    public void ExitToMainMenu()
    {
        // Restored first because the handshake waits with WaitForSeconds, which uses scaled time
        // and would never finish at 0.
        Time.timeScale = 1.0f;

        if (player != null)
        {
            ProgressTracker.Instance.SaveProgressToDB();
        }

        StartCoroutine(QuitWithExitRequest());
    }



    private System.Collections.IEnumerator QuitWithExitRequest()
{
    // A relative path resolves against the process working directory, so this is the same file
    // that PauseMenuController uses.
    string path = Path.GetFullPath("game.txt");

    try
    {
        File.WriteAllText(path, "status=request_exit");
        Debug.Log("[Unity] Записали статус request_exit");
    }
    catch (IOException ex)
    {
        Debug.LogError("[Unity] Ошибка при записи: " + ex.Message);
        yield break; // корректный выход из корутины
    }

    float timeout = 5f;
    float elapsed = 0f;

    // This gives ten polls half a second apart. If status=closed never appears, the exit is
    // dropped and play continues.
    while (elapsed < timeout)
    {
        yield return new WaitForSeconds(0.5f);
        elapsed += 0.5f;

        // A read error, e.g. while the launcher is writing the file, waits for the next poll.
        string content;
        try { content = File.ReadAllText(path).Trim(); }
        catch (IOException) { continue; }
        if (content == "status=closed")
        {
            Debug.Log("[Unity] Java подтвердила статус closed — закрываемся.");
            Application.Quit();
            yield break;
        }
    }

    Debug.LogWarning("[Unity] Java не подтвердила статус. Отмена выхода.");
}
}
