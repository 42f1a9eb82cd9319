using UnityEngine;

/// <summary>
/// Plain HTTP requests over WWW; the caller polls IsDone each frame. The timeout is network (wall-clock) time.
/// </summary>
public static class ZHTTPRequest
{
    public class ZRequest
    {
        private WWW m_oWWW;
        private System.Diagnostics.Stopwatch m_oStopwatch = new System.Diagnostics.Stopwatch();
        private bool m_bDone;

        public string Method { get; set; }
        public string Url { get; set; }
        public float Timeout { get; set; }

        public string Error { get; private set; }
        public string Result { get; private set; }

        public void Send()
        {
            m_oStopwatch.Start();
            m_oWWW = new WWW(Url);
        }

        public bool IsDone
        {
            get
            {
                if (!m_bDone && m_oWWW != null)
                {
                    if (m_oWWW.isDone)
                    {
                        Error = string.IsNullOrEmpty(m_oWWW.error) ? null : m_oWWW.error;
                        Result = Error == null ? m_oWWW.text : null;
                        m_oWWW.Dispose();
                        m_oWWW = null;
                        m_bDone = true;
                    }
                    else if (Timeout > 0.0f && m_oStopwatch.Elapsed.TotalSeconds > Timeout)
                    {
                        ZWWWDisposer.Register(m_oWWW);
                        m_oWWW = null;
                        Error = "Timed out";
                        m_bDone = true;
                    }
                }

                return m_bDone;
            }
        }
    }
}
