// Stand-in for Google's Gemini generateContent endpoint, so that the quiz can be played here:
// dotnet run --project stubs/GeminiServer -- PORT (listens on 127.0.0.1 only). It is no model: each
// answer is a quiz computed from the prompt's difficulty words and random values (what a small C#
// expression prints), in the JSON form that the game's prompt asks for, in Gemini's response shape.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;

int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"Gemini stand-in on http://127.0.0.1:{port}");

string[] difficulties = { "очень простой", "базовый", "средней сложности", "продвинутый", "экспертный" };
var random = new Random();

while (true)
{
    var context = listener.GetContext();
    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
    int status = 404;
    string answer = "{\"error\":{\"code\":404,\"message\":\"Not found\"}}";
    if (context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath == "/v1beta/models/gemini-2.0-flash:generateContent")
    {
        try
        {
            string prompt = JsonDocument.Parse(body).RootElement.GetProperty("contents")[0].GetProperty("parts")[0].GetProperty("text").GetString();
            string text = JsonSerializer.Serialize(Quiz(Math.Max(0, Array.FindIndex(difficulties, prompt.Contains))));
            answer = JsonSerializer.Serialize(new { candidates = new[] { new { content = new { parts = new[] { new { text } } } } } });
            status = 200;
        }
        catch (Exception ex)
        {
            status = 400;
            answer = JsonSerializer.Serialize(new { error = new { code = 400, message = ex.Message } });
        }
    }
    Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} -> {status}");
    byte[] bytes = Encoding.UTF8.GetBytes(answer);
    context.Response.StatusCode = status;
    context.Response.ContentType = "application/json; charset=utf-8";
    context.Response.OutputStream.Write(bytes);
    context.Response.Close();
}

// The harder the level, the more operators; three wrong options lie near the right one.
object Quiz(int difficulty)
{
    int a = random.Next(2, 10 + difficulty * 5), b = random.Next(2, 6 + difficulty), c = random.Next(1, 10);
    var (expression, value) = difficulty switch
    {
        0 => ($"{a} + {b}", a + b),
        1 => ($"{a} * {b} - {c}", a * b - c),
        2 => ($"{a} % {b} + {c}", a % b + c),
        3 => ($"({a} << {b % 4}) - {c} / 2", (a << b % 4) - c / 2),
        _ => ($"({a} ^ {b}) | {c} & {a} % {b}", (a ^ b) | c & a % b)
    };
    var options = Enumerable.Range(1, 5).SelectMany(d => new[] { value + d, value - d }).OrderBy(_ => random.Next()).Take(3).ToList();
    int correctIndex = random.Next(4);
    options.Insert(correctIndex, value);
    return new
    {
        question = $"Что выведет Console.WriteLine({expression}); в C#?",
        options = options.Select(o => o.ToString()).ToArray(),
        correctIndex
    };
}
