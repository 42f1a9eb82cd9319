// Stand-in for Unity's WWW/WWWForm and asset bundles: real HTTP through HttpClient (loopback only: no code here reaches another machine), file:// reads the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly string m_Boundary = "----zstand" + Guid.NewGuid().ToString("N");
        readonly List<string[]> m_Fields = new List<string[]>();
        readonly List<Tuple<string, byte[], string>> m_Files = new List<Tuple<string, byte[], string>>();

        public void AddField(string name, string value) { m_Fields.Add(new[] { name, value }); }
        public void AddBinaryData(string name, byte[] data, string fileName = null) { m_Files.Add(Tuple.Create(name, data, fileName ?? name + ".dat")); }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string> { { "Content-Type", m_Files.Count == 0 ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=\"" + m_Boundary + "\"" } };
            }
        }

        public byte[] data
        {
            get
            {
                if (m_Files.Count == 0)
                    return Encoding.UTF8.GetBytes(string.Join("&", m_Fields.ConvertAll(f => WWW.EscapeURL(f[0]) + "=" + WWW.EscapeURL(f[1]))));
                var m = new MemoryStream();
                Action<string> w = s => { var b = Encoding.UTF8.GetBytes(s); m.Write(b, 0, b.Length); };
                foreach (var f in m_Fields)
                    w("--" + m_Boundary + "\r\nContent-Disposition: form-data; name=\"" + f[0] + "\"\r\n\r\n" + f[1] + "\r\n");
                foreach (var f in m_Files)
                {
                    w("--" + m_Boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Item1 + "\"; filename=\"" + f.Item3 + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                    m.Write(f.Item2, 0, f.Item2.Length);
                    w("\r\n");
                }
                w("--" + m_Boundary + "--\r\n");
                return m.ToArray();
            }
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Http = new HttpClient();
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        readonly Task m_Task;
        byte[] m_Bytes;
        string m_Error;
        Texture2D m_Texture;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, headers, null) { }
        WWW(string url, byte[] postData, Dictionary<string, string> headers, string cacheFile)
        {
            m_Task = Task.Run(async () => { await Fetch(url, postData, headers); if (cacheFile != null && m_Error == null) File.WriteAllBytes(cacheFile, m_Bytes); });
        }

        async Task Fetch(string sUrl, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var uri = new Uri(sUrl);
                if (uri.IsFile) { m_Bytes = File.ReadAllBytes(uri.LocalPath); return; }
                if (!uri.IsLoopback) { m_Error = "Could not resolve host: " + uri.Host; return; }
                var req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
                if (postData != null) req.Content = new ByteArrayContent(postData);
                if (headers != null)
                    foreach (var h in headers)
                        if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null) req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using (var resp = await s_Http.SendAsync(req, m_Cancel.Token))
                {
                    m_Bytes = await resp.Content.ReadAsByteArrayAsync();
                    if (!resp.IsSuccessStatusCode) m_Error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                m_Error = e is OperationCanceledException ? "Aborted" : e.Message;
            }
        }

        // the answer is awaited in the frame that asks (up to 30 s), so a run doesn't depend on the machine's speed
        public bool isDone { get { ((IAsyncResult)m_Task).AsyncWaitHandle.WaitOne(30000); return m_Task.IsCompleted; } }
        public override bool keepWaiting { get { return !isDone; } }
        public string error { get { return isDone ? m_Error : null; } }
        public byte[] bytes { get { return isDone && m_Bytes != null ? m_Bytes : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        public Texture2D texture
        {
            get
            {
                if (m_Texture == null && isDone) { m_Texture = new Texture2D(2, 2); m_Texture.LoadImage(bytes); }
                return m_Texture;
            }
        }

        public AssetBundle assetBundle { get { return isDone && m_Error == null ? new AssetBundle() : null; } }

        public void Dispose() { m_Cancel.Cancel(); }

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }

        // the cache is a folder under temporaryCachePath, so it lasts from run to run as the device's does
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc = 0)
        {
            string sFile = CacheFile(url);
            return File.Exists(sFile) ? new WWW(new Uri(sFile).AbsoluteUri) : new WWW(url, null, null, sFile);
        }
        internal static bool IsCached(string url) { return File.Exists(CacheFile(url)); }
        static string CacheFile(string url) { return Path.Combine(Directory.CreateDirectory(Path.Combine(Application.temporaryCachePath, "bundles")).FullName, Uri.EscapeDataString(url)); }
    }

    public static class Caching
    {
        public static bool enabled { get { return true; } }
        public static bool ready { get { return true; } }
        public static bool IsVersionCached(string url, int version) { return WWW.IsCached(url); }
    }

    // Bundles hold no assets here: the game's art isn't present.
    public class AssetBundle : Object
    {
        public Object LoadAsset(string name) { return null; }
        public AssetBundleRequest LoadAllAssetsAsync() { return new AssetBundleRequest(); }
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object[] allAssets { get { return new Object[0]; } }
    }
}
