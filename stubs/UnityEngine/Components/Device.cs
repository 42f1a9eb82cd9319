// Stand-in for Unity's Android bridge and web cam: the device is not here, so Java calls answer their defaults and the camera gives blank frames.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public void Call(string method, params object[] args) { }
        public T Call<T>(string method, params object[] args) { return default(T); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
        public IntPtr GetRawClass() { return IntPtr.Zero; }
        public void CallStatic(string method, params object[] args) { }
        public T CallStatic<T>(string method, params object[] args) { return default(T); }
        public T GetStatic<T>(string field) { return default(T); }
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

// A namespace that some scripts import and use no name from.
namespace UnityEngine.UI { class Unused { } }
