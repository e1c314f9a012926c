/*
 * Keeps each player's level and remaining steps in a local SQLite file, with one row per player
 * name. SaveProgress inserts or updates the row, and LoadProgress reads it back. Each call opens
 * its own connection, makes sure the table exists, and closes the connection before returning.
 * Neither method throws. A blank name or any exception is logged; a save is then skipped, and a
 * load falls back to level 1 with 30 steps.
 */
using UnityEngine;
using System;
using System.IO;
using SQLite4Unity3d;

public static class DataBase
{
    /// <summary>
    /// In Application.persistentDataPath, so the file stays the same wherever the game was launched
    /// from.
    /// </summary>
    private static string dbPath => Path.Combine(Application.persistentDataPath, "player.db");

    // Сохраняем или обновляем прогресс
    public static void SaveProgress(string playerName, int level, int steps)
    {
        if (string.IsNullOrWhiteSpace(playerName))
        {
            Debug.LogWarning("Имя игрока пустое. Прогресс не сохранён.");
            return;
        }

        try
        {
            // ReadWrite with Create lets the first call make the file, and FullMutex serialises
            // use of the connection across threads.
            var flags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex;
            using (var db = new SQLiteConnection(dbPath, flags, false))
            {
                // Runs on every open so that a new database file has the table before Find runs;
                // an existing table is kept.
                db.CreateTable<ProgressData>();

                // Looks up the row by its primary key, the exact name string. A null result means
                // no row exists yet, so the else branch inserts one.
                var existing = db.Find<ProgressData>(playerName);
                if (existing != null)
                {
                    existing.level = level;
                    existing.steps = steps;
                    db.Update(existing);
                }
                else
                {
                    db.Insert(new ProgressData
                    {
                        name = playerName,
                        level = level,
                        steps = steps
                    });
                }

                Debug.Log($"Прогресс сохранён: {playerName} — уровень {level}, шаги {steps}");
            }
        }
        catch (Exception ex)
        {
            // The error is only logged, so callers cannot tell a failed save from a successful
            // one.
            Debug.LogError("Ошибка при сохранении прогресса: " + ex.Message);
        }
    }

    // Загружаем прогресс по имени игрока. Если не найден — возвращаем (1, 30)
    public static (int level, int steps) LoadProgress(string playerName)
    {
        if (string.IsNullOrWhiteSpace(playerName))
        {
            Debug.LogWarning("Имя игрока пустое. Возвращаем прогресс по умолчанию.");
            return (1, 30);
        }

        try
        {
            var flags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex;

            using (var db = new SQLiteConnection(dbPath, flags, false))
            {
                db.CreateTable<ProgressData>();

                var data = db.Find<ProgressData>(playerName);
                if (data != null)
                {
                    Debug.Log($"Прогресс загружен: {playerName} — уровень {data.level}, шаги {data.steps}");
                    return (data.level, data.steps);
                }
                else
                {
                    Debug.Log($"Прогресс не найден для {playerName}. Используем значения по умолчанию.");
                    return (1, 30);
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Ошибка при загрузке прогресса: " + ex.Message);
            return (1, 30);
        }
    }
}
