/*
 * Keeps one loading panel alive across scene loads. GeminiClient shows it while a quiz request
 * runs and hides it when the request ends.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingUIController : MonoBehaviour
{
    public GameObject loadingPanel;

    public static LoadingUIController Instance;

    private void Awake()
    {
        // Singleton-подход с защитой от уничтожения
        if (Instance != null && Instance != this)
        {
            // A second copy, such as one from reloading a scene that contains this object,
            // destroys itself so Instance keeps pointing at the first one.
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        // Не показываем заглушку сразу — до викторины
        if (loadingPanel != null)
        {
            loadingPanel.SetActive(false);
        }
    }

    private void Start()
    {
        // Скрываем сразу после запуска
        if (loadingPanel != null)
        {
            loadingPanel.SetActive(false);
        }
    }

    public void ShowLoading()
    {
        if (loadingPanel != null)
        {
            loadingPanel.SetActive(true);
        }
        else
        {
            Debug.LogWarning(" loadingPanel не назначен в LoadingUIController");
        }
    }

    public void HideLoading()
    {
        if (loadingPanel != null)
        {
            loadingPanel.SetActive(false);
        }
    }
}
