using System;
using SQLite4Unity3d; // подключаем пространство имен библиотеки

/// <summary>
/// One progress row per player; SQLite maps the properties to columns.
/// </summary>
[Serializable]
public class ProgressData
{
    /// <summary>
    /// Name is the key, so saving with the same name replaces that row.
    /// </summary>
    [PrimaryKey] // Делаем поле name первичным ключом
    public string name { get; set; } // Имя игрока, уникальный идентификатор записи

    public int level { get; set; } // Текущий уровень игрока

    public int steps { get; set; } // Оставшиеся шаги

    // Конструктор без параметров (необходим для SQLite)
    public ProgressData()
    {
        level = 1; // Уровень по умолчанию
        steps = 30; // Шаги по умолчанию
    }

    // Перегруженный конструктор для удобства создания записи
    public ProgressData(string name, int level = 1, int steps = 30)
    {
        this.name = name;
        this.level = level;
        this.steps = steps;
    }

    // Для отладки — выводим строку с полями
    public override string ToString()
    {
        return $"[ProgressData] name: {name}, level: {level}, steps: {steps}";
    }
}
