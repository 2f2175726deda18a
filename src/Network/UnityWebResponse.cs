using System;
using System.Collections;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// What a request gives back. Made from a request, it sends it over HTTP at once and is filled in
/// when the answer comes: callers poll isDone from a coroutine, then read the status code, the
/// headers (by name, any case; a missing one reads null), the body and the transport error, which
/// is null when an answer came.
/// </summary>
public class UnityWebResponse
{
    private static readonly HttpClient s_client = new HttpClient();

    private volatile bool _isDone;

    public bool isDone { get { return _isDone; } }
    public string error { get; private set; }
    public int statusCode { get; private set; }
    public Hashtable headers { get; private set; }
    public byte[] bytes { get; private set; }

    public string text
    {
        get { return bytes == null ? null : Encoding.UTF8.GetString(bytes); }
    }

    public UnityWebResponse(UnityWebRequest request)
    {
        headers = new Hashtable(StringComparer.OrdinalIgnoreCase);
        Task.Run(() => _send(request));
    }

    private async Task _send(UnityWebRequest request)
    {
        try
        {
            var message = new HttpRequestMessage(new HttpMethod(request.method.ToString()), request.url);
            if (request.method == UnityWebRequest.Method.POST)
            {
                message.Content = new ByteArrayContent(request.body ?? new byte[0], 0, request.body == null ? 0 : request.length);
            }
            foreach (var header in request.headers)
            {
                message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            using (var answer = await s_client.SendAsync(message))
            {
                var received = new Hashtable(StringComparer.OrdinalIgnoreCase);
                foreach (var header in answer.Headers)
                    received[header.Key] = string.Join(",", header.Value);
                foreach (var header in answer.Content.Headers)
                    received[header.Key] = string.Join(",", header.Value);
                headers = received;
                bytes = await answer.Content.ReadAsByteArrayAsync();
                statusCode = (int)answer.StatusCode;
                if (!answer.IsSuccessStatusCode)
                    error = statusCode + " " + answer.ReasonPhrase;
            }
        }
        catch (Exception e)
        {
            error = e.Message;
        }
        _isDone = true;
    }
}
