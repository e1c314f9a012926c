using System.IO;
using UnityEngine;

public static class SessionManager
{
    private static string sessionFilePath;

    static SessionManager()
    {
        // Надёжный путь — рядом с Assets
        sessionFilePath = Path.Combine(Application.dataPath, "../current_user.txt");
    }

    /// <summary>
    /// Возвращает имя текущего игрока (или "default", если не установлено).
    /// </summary>
    public static string GetCurrentPlayerName()
    {
        if (!File.Exists(sessionFilePath))
        {
            Debug.LogWarning("Файл current_user.txt не найден. Используется имя 'default'.");
            return "default";
        }

        // Reads the file on every call, so editing it switches players. Whitespace alone counts as
        // no name.
        string name = File.ReadAllText(sessionFilePath).Trim();
        return string.IsNullOrEmpty(name) ? "default" : name;
    }
}
