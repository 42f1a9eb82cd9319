// Stand-in for Unity's Android bridge and web cam: the device is not here, so Java calls answer their defaults unless a plug-in stand-in answers for the class, and the camera gives blank frames.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        // the Java classes that a plug-in's stand-in answers for, by class name (every other class answers defaults)
        public static readonly System.Collections.Generic.Dictionary<string, AndroidJavaObject> Plugins = new System.Collections.Generic.Dictionary<string, AndroidJavaObject>();

        public virtual void Call(string method, params object[] args) { }
        public virtual T Call<T>(string method, params object[] args) { return default(T); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        AndroidJavaObject m_oPlugin;
        public AndroidJavaClass(string className) { Plugins.TryGetValue(className, out m_oPlugin); }
        public IntPtr GetRawClass() { return m_oPlugin != null ? new IntPtr(1) : IntPtr.Zero; }
        public void CallStatic(string method, params object[] args) { if (m_oPlugin != null) m_oPlugin.Call(method, args); }
        public T CallStatic<T>(string method, params object[] args) { return m_oPlugin != null ? m_oPlugin.Call<T>(method, args) : default(T); }
        public T GetStatic<T>(string field) { return m_oPlugin != null ? m_oPlugin.Call<T>(field) : default(T); }
    }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
    }

    public class WebCamTexture : Texture
    {
        public static WebCamDevice[] devices { get { return new[] { new WebCamDevice { name = "Front Camera", isFrontFacing = true } }; } }

        public WebCamTexture(string deviceName, int w, int h, int fps) { m_Width = w; m_Height = h; }

        public bool isPlaying { get; private set; }
        public bool didUpdateThisFrame { get { return isPlaying; } }
        public int videoRotationAngle { get { return 0; } }
        public bool videoVerticallyMirrored { get { return false; } }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public Color GetPixel(int x, int y) { return Color.black; }
    }
}
