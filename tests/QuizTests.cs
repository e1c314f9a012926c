/*
 * Drives the exit's quiz against a local HttpListener that stands in for Gemini. Each request's
 * method, path and prompt text go into prompts. Each reply wraps the next text from quizzes, or
 * has an empty candidates list once that queue is empty. Tests save alice at level 3, build the
 * scene and point geminiClient at the listener. They then walk the player over the key onto the
 * exit and run frames until the background request settles.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using Xunit;

public class QuizTests : GameTest, IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly ConcurrentQueue<string> quizzes = new ConcurrentQueue<string>();
    private readonly ConcurrentQueue<string> prompts = new ConcurrentQueue<string>();

    /// <summary>
    /// Binding to port 0 lets the system pick a free loopback port, which is released at once for
    /// the listener, or left with nobody listening in the refused case.
    /// </summary>
    private static int FreePort()
    {
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        int port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        return port;
    }

    /// <summary>
    /// Plays alice at level 3, with Gemini answered on 127.0.0.1 by the queued quiz texts, then with
    /// no candidates.
    /// </summary>
    private void PlayWithGemini(params string[] answers)
    {
        File.WriteAllText("current_user.txt", "alice");
        DataBase.SaveProgress("alice", 3, 30);
        string url = $"http://127.0.0.1:{FreePort()}";
        listener.Prefixes.Add(url + "/");
        listener.Start();
        // The server loop runs until Dispose closes the listener, which makes the pending
        // GetContextAsync fail and ends the task.
        Task.Run(async () =>
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                var request = JsonDocument.Parse(context.Request.InputStream).RootElement;
                prompts.Enqueue($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} " +
                                request.GetProperty("contents")[0].GetProperty("parts")[0].GetProperty("text").GetString());
                // The reply nests the quiz text at candidates[0].content.parts[0].text, the same
                // shape the request's prompt is read from under contents.
                byte[] body = Encoding.UTF8.GetBytes(quizzes.TryDequeue(out string text)
                    ? JsonSerializer.Serialize(new { candidates = new[] { new { content = new { parts = new[] { new { text } } } } } })
                    : "{\"candidates\":[]}");
                context.Response.OutputStream.Write(body);
                context.Response.Close();
            }
        });
        Ask(answers);
        Play();
        // The base is set after Play, which is early enough because no request goes out before the
        // player reaches the exit.
        scene.geminiClient.geminiApiBase = url;
    }

    private void Ask(params string[] answers) => Array.ForEach(answers, quizzes.Enqueue);

    /// <summary>
    /// The anonymous type's names give the JSON keys question, options and correctIndex.
    /// </summary>
    private static string Quiz(string question, int correctIndex, params string[] options) =>
        JsonSerializer.Serialize(new { question, options, correctIndex });

    /// <summary>
    /// Takes the key, then steps onto the exit, which asks for the quiz.
    /// </summary>
    private void TakeKeyToExit()
    {
        Park();
        Put(First("Key"), 2, 1);
        Put(First("Exit"), 3, 1);
        // Starting from (1, 1), the first D steps onto the key at (2, 1) and the second onto the
        // exit at (3, 1).
        Key(KeyCode.D);
        Key(KeyCode.D);
        Frames(1);
    }

    private static void RunUntil(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        // Frames keep running with a short sleep, so the reply on another thread can arrive. After
        // 10 seconds the loop stops, and the assert below fails the test.
        while (!done() && clock.ElapsedMilliseconds < 10000)
        {
            Engine.Frame();
            Thread.Sleep(1);
        }
        Assert.True(done());
    }

    /// <summary>
    /// Answer 2 matches correctIndex 2, so level 3 rises to 4; answer 0 is wrong and level 3 drops
    /// to 2.
    /// </summary>
    [Theory]
    [InlineData(2, 4)]
    [InlineData(0, 2)]
    public void AnswerToTheExitsQuizMovesTheLevel(int answer, int level)
    {
        PlayWithGemini(Quiz("Что выведет 2 + 2?", 2, "3", "5", "4", "22"));
        TakeKeyToExit();
        Assert.True(scene.loadingPanel.activeSelf);
        RunUntil(() => scene.quizPanel.activeSelf);
        Assert.False(scene.loadingPanel.activeSelf);
        Assert.StartsWith("POST /v1beta/models/gemini-2.0-flash:generateContent Сгенерируй базовый вопрос", prompts.Single());
        Assert.Equal("Что выведет 2 + 2?", scene.questionText.text);
        Assert.Equal(new[] { "3", "5", "4", "22" }, scene.answerButtons.Select(b => b.GetComponentInChildren<TextMeshProUGUI>().text));

        var oldPlayer = player;
        scene.answerButtons[answer].onClick.Invoke();
        Frames(1);
        Assert.False(scene.quizPanel.activeSelf);
        Assert.Equal((level, 30), DataBase.LoadProgress("alice"));
        // Only the raised level rebuilds the map and destroys the old player; only the lowered one
        // shows the game-over panel.
        Assert.Equal(level > 3, oldPlayer == null);
        Assert.Equal(level < 3, scene.gameOverPanel.activeSelf);
    }

    [Fact]
    public void InvalidAndRepeatedQuestionsAreAskedAgainAndShortQuizzesRefused()
    {
        string first = Quiz("Первый?", 0, "a", "b", "c", "d");
        // The first reply's correctIndex 7 lies outside the four options, so the quiz is rejected
        // and asked again, giving two prompts.
        PlayWithGemini(Quiz("Плохой?", 7, "a", "b", "c", "d"), first);
        TakeKeyToExit();
        RunUntil(() => scene.quizPanel.activeSelf);
        Assert.Equal(2, prompts.Count);
        Assert.Equal("Первый?", scene.questionText.text);
        scene.answerButtons[0].onClick.Invoke();
        Frames(2);

        // First is now a repeat and is asked again; the next reply has three options and is
        // refused. After four prompts, loading ends with no quiz panel.
        Ask(first, Quiz("Три варианта?", 0, "a", "b", "c"));
        TakeKeyToExit();
        RunUntil(() => prompts.Count == 4 && !scene.loadingPanel.activeSelf);
        Assert.False(scene.quizPanel.activeSelf);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void RefusedConnectionOrEmptyReplyLogsGeminiErrorAndHidesTheOverlay(bool refused)
    {
        // A fresh free port with no listener refuses the connection; the other case reaches the
        // listener, which answers with no candidates.
        if (refused)
        {
            Play();
            scene.geminiClient.geminiApiBase = $"http://127.0.0.1:{FreePort()}";
        }
        else
            PlayWithGemini(); // nothing queued: the reply holds no candidates
        TakeKeyToExit();
        RunUntil(() => !scene.loadingPanel.activeSelf);
        Assert.Contains("Gemini Error", log.ToString());
        Assert.False(scene.quizPanel.activeSelf);
    }

    public void Dispose() => listener.Close();
}
