/*
 * Checks that a blank name saves nothing, that a later save replaces an earlier one, and that
 * saved data is still found from another working folder; an unsaved player loads as (1, 30).
 */
using System.IO;
using UnityEngine;
using Xunit;

public class DataBaseTests : GameTest
{
    [Fact]
    public void ProgressIsKeptPerPlayerAndBlankNamesAreNotSaved()
    {
        DataBase.SaveProgress("   ", 5, 7);
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "player.db")));

        DataBase.SaveProgress("alice", 3, 12);
        Assert.Equal((3, 12), DataBase.LoadProgress("alice"));
        DataBase.SaveProgress("alice", 4, 9);
        Assert.Equal((4, 9), DataBase.LoadProgress("alice"));
        // After the working folder changes, alice is still found, so the data's location does not
        // depend on the current folder.
        Directory.SetCurrentDirectory(Directory.CreateDirectory("elsewhere").FullName); // started from another folder
        Assert.Equal((4, 9), DataBase.LoadProgress("alice"));
        Assert.Equal((1, 30), DataBase.LoadProgress("bob"));
    }
}
