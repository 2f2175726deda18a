// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// A download, made for real: http(s) with HttpClient, file:// from the disk. A coroutine that yields it goes
    /// on when it is done; error is "code reason" for a failed HTTP status, or the failure's message.
    /// </summary>
    public sealed class WWW : IDisposable, IAsyncWait
    {
        static readonly HttpClient s_http = new HttpClient();

        readonly string m_url;
        readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        byte[] m_bytes;
        string m_error;
        volatile bool m_done;
        volatile float m_progress;
        AssetBundle m_assetBundle;

        public WWW(string url)
            : this(url, null, 0)
        {
        }

        WWW(string url, string cachePath, int version)
        {
            m_url = url;
            Task.Run(() => Fetch(cachePath, version));
        }

        /// <summary>The file at the address, from the cache if this version is there, else downloaded and then kept in it.</summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url, Caching.PathFor(url, version), version);
        }

        async Task Fetch(string cachePath, int version)
        {
            try
            {
                if (cachePath != null && File.Exists(cachePath))
                    m_bytes = await File.ReadAllBytesAsync(cachePath, m_cancel.Token);
                else if (m_url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    string path = new Uri(m_url).LocalPath;
                    if (File.Exists(path))
                        m_bytes = await File.ReadAllBytesAsync(path, m_cancel.Token);
                    else
                        m_error = "Couldn't open file " + path;
                }
                else
                {
                    using (HttpResponseMessage response = await s_http.GetAsync(m_url, HttpCompletionOption.ResponseHeadersRead, m_cancel.Token))
                    {
                        if (!response.IsSuccessStatusCode)
                            m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                        else
                            m_bytes = await Read(response);
                    }
                }
                if (m_error == null && cachePath != null && !File.Exists(cachePath))
                    Caching.Store(m_url, version, m_bytes);
            }
            catch (Exception e)
            {
                m_error = e.Message;
                m_bytes = null;
            }
            m_progress = 1f;
            m_done = true;
        }

        async Task<byte[]> Read(HttpResponseMessage response)
        {
            long? length = response.Content.Headers.ContentLength;
            using (Stream s = await response.Content.ReadAsStreamAsync(m_cancel.Token))
            using (MemoryStream copy = new MemoryStream())
            {
                byte[] buffer = new byte[81920];
                int n;
                while ((n = await s.ReadAsync(buffer, 0, buffer.Length, m_cancel.Token)) > 0)
                {
                    copy.Write(buffer, 0, n);
                    if (length.HasValue && length.Value > 0)
                        m_progress = Math.Min(0.99f, (float)copy.Length / length.Value);
                }
                return copy.ToArray();
            }
        }

        public string url
        {
            get { return m_url; }
        }

        public bool isDone
        {
            get { return m_done; }
        }

        bool IAsyncWait.IsDone
        {
            get { return m_done; }
        }

        public float progress
        {
            get { return m_progress; }
        }

        /// <summary>Null until done, and when the download worked.</summary>
        public string error
        {
            get { return m_done ? m_error : null; }
        }

        /// <summary>The downloaded bytes; empty until done.</summary>
        public byte[] bytes
        {
            get { return m_done && m_bytes != null ? m_bytes : new byte[0]; }
        }

        /// <summary>The bytes read as UTF-8 text; empty until done.</summary>
        public string text
        {
            get
            {
                if (!m_done || m_bytes == null)
                    return "";
                int start = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_bytes, start, m_bytes.Length - start);
            }
        }

        /// <summary>A new texture of the downloaded image (the engine's small mark where the bytes are not one).</summary>
        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                if (m_done && m_bytes != null)
                    t.LoadImage(m_bytes);
                return t;
            }
        }

        /// <summary>The downloaded AssetBundle (see AssetBundle for its form); null until done or if the bytes are not one.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (m_assetBundle == null && m_done && m_bytes != null)
                    m_assetBundle = AssetBundle.FromBytes(m_bytes, Path.GetFileNameWithoutExtension(m_url));
                return m_assetBundle;
            }
        }

        /// <summary>Stops a download still running and lets its bytes go.</summary>
        public void Dispose()
        {
            if (!m_done)
                m_cancel.Cancel();
            m_bytes = null;
        }
    }
}
