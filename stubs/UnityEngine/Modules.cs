// Stand-in for Unity's smaller modules and packages: the inspector attributes, JsonUtility,
// UnityEvent, UnityEngine.UI's Button, UnityEngine.Networking's UnityWebRequest (real HTTP through
// HttpClient), UnityEngine.SceneManagement, and TextMesh Pro's texts and dropdown. Only what src/
// and the example call.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SpaceAttribute : Attribute { }

    /// <summary>
    /// Public fields of [Serializable] classes, through System.Text.Json.
    /// </summary>
    public static class JsonUtility
    {
        /// <summary>
        /// With IncludeFields, System.Text.Json writes public fields and public properties but
        /// skips private fields marked [SerializeField], unlike Unity's JsonUtility, which writes
        /// those private fields and ignores properties.
        /// </summary>
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke()
        {
            foreach (var listener in listeners.ToArray())
                listener();
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public Events.UnityEvent onClick { get; } = new Events.UnityEvent();
    }
}

namespace UnityEngine.SceneManagement
{
    // The scripts import this namespace; nothing in it is called, and no scene is loaded here.
    public static class SceneManager { }
}

namespace UnityEngine.Networking
{
    public class UploadHandlerRaw
    {
        internal readonly byte[] data;

        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public class DownloadHandlerBuffer
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        private static readonly HttpClient client = new HttpClient();
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        private readonly string url;
        private readonly string method;
        public UploadHandlerRaw uploadHandler;
        public DownloadHandlerBuffer downloadHandler;
        public Result result { get; private set; }
        public string error { get; private set; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        /// <summary>
        /// Nothing native to release here: the client is shared and each response is disposed once read.
        /// </summary>
        public void Dispose() { }

        /// <summary>
        /// Sends in the background; a coroutine that yields the operation resumes once it is done.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            _ = Send(operation);
            return operation;
        }

        private async Task Send(UnityWebRequestAsyncOperation operation)
        {
            try
            {
                var message = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null)
                    message.Content = new ByteArrayContent(uploadHandler.data);
                foreach (var (name, value) in headers)
                    if (!message.Headers.TryAddWithoutValidation(name, value))
                        message.Content?.Headers.TryAddWithoutValidation(name, value);
                using var response = await client.SendAsync(message);
                string body = await response.Content.ReadAsStringAsync();
                if (downloadHandler != null)
                    downloadHandler.text = body;
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                if (!response.IsSuccessStatusCode)
                    error = $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
            }
            catch (Exception ex)
            {
                result = Result.ConnectionError;
                // A failed connection reports the exception's own message as error, not the
                // wording Unity's UnityWebRequest uses for a ConnectionError.
                error = ex.Message;
            }
            operation.isDone = true;
        }
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : MonoBehaviour
    {
        public int value { get; set; }
    }
}
