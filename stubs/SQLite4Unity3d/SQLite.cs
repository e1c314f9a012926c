// Stand-in for the SQLite4Unity3d library: only the members that DataBase.cs and ProgressData.cs
// call, handing on to Microsoft.Data.Sqlite. A class maps to a table of its name and its public
// properties to columns; values go in as parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace SQLite4Unity3d
{
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadWrite = 0x2,
        Create = 0x4,
        FullMutex = 0x10000
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PrimaryKeyAttribute : Attribute { }

    public class SQLiteConnection : IDisposable
    {
        private readonly SqliteConnection connection;

        /// <summary>
        /// Only Create is read from the flags here, and storeDateTimeAsTicks is ignored. The
        /// library passes all open flags on to SQLite.
        /// </summary>
        public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks)
        {
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = databasePath,
                Mode = openFlags.HasFlag(SQLiteOpenFlags.Create) ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite,
                Pooling = false
            };
            connection = new SqliteConnection(builder.ToString());
            connection.Open();
        }

        /// <summary>
        /// Creates the table if it is missing; an existing table is left as it is.
        /// </summary>
        public int CreateTable<T>()
        {
            var columns = Columns(typeof(T)).Select(p =>
                $"\"{p.Name}\" {(p.PropertyType == typeof(string) ? "TEXT" : "INTEGER")}{(IsKey(p) ? " PRIMARY KEY" : "")}");
            return Execute($"CREATE TABLE IF NOT EXISTS \"{typeof(T).Name}\" ({string.Join(", ", columns)})", null);
        }

        /// <summary>
        /// The row whose primary key is pk, or null when there is none.
        /// </summary>
        public T Find<T>(object pk) where T : new()
        {
            var key = Columns(typeof(T)).First(IsKey);
            using var command = Command($"SELECT * FROM \"{typeof(T).Name}\" WHERE \"{key.Name}\" = $key", new[] { ("$key", pk) });
            using var reader = command.ExecuteReader();
            if (!reader.Read())
                return default;
            var row = new T();
            foreach (var property in Columns(typeof(T)))
            {
                object value = reader[property.Name];
                property.SetValue(row, value is DBNull ? null : Convert.ChangeType(value, property.PropertyType));
            }
            return row;
        }

        public int Insert(object obj)
        {
            var columns = Columns(obj.GetType());
            return Execute($"INSERT INTO \"{obj.GetType().Name}\" ({string.Join(", ", columns.Select(p => $"\"{p.Name}\""))}) " +
                           $"VALUES ({string.Join(", ", columns.Select(p => "$" + p.Name))})", obj);
        }

        public int Update(object obj)
        {
            var columns = Columns(obj.GetType());
            var key = columns.First(IsKey);
            var sets = columns.Where(p => p != key).Select(p => $"\"{p.Name}\" = ${p.Name}");
            return Execute($"UPDATE \"{obj.GetType().Name}\" SET {string.Join(", ", sets)} WHERE \"{key.Name}\" = ${key.Name}", obj);
        }

        public void Dispose() => connection.Dispose();

        private static PropertyInfo[] Columns(Type type) =>
            type.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.CanRead && p.CanWrite).ToArray();

        private static bool IsKey(PropertyInfo property) => property.IsDefined(typeof(PrimaryKeyAttribute));

        private int Execute(string sql, object obj)
        {
            var parameters = obj == null ? Array.Empty<(string, object)>() : Columns(obj.GetType()).Select(p => ("$" + p.Name, p.GetValue(obj))).ToArray();
            using var command = Command(sql, parameters);
            return command.ExecuteNonQuery();
        }

        private SqliteCommand Command(string sql, IEnumerable<(string name, object value)> parameters)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return command;
        }
    }
}
