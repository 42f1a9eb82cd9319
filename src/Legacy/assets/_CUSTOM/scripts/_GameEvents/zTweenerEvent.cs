/*
 * Animates a GameObject along a spline through the given points over a fixed duration. The
 * constructor stores the path and starts the clock. A listener then calls Update once per frame
 * until done is set. Each Update eases the linear time ratio and passes the spline point for that
 * ratio to the mode action, which sets position, local position or local scale.
 */
using UnityEngine;

public class ZTweenerEvent : ZGameEvent
{
    public GameObject m_go;
    public float m_fTime;
    public bool m_bLoop;
    public Vector3[] m_Path;
    public System.Action<GameObject,Vector3> m_ModeAction;
    public System.Func<float,float> m_EaseFunc;
    
    public ZTweenerEvent(GameObject go, float fTime, params Vector3[] v3Points) : this(go, fTime, EaseQuadInQuadOut, TransformPosition, v3Points) {}
    public ZTweenerEvent(GameObject go, float fTime, System.Action<GameObject,Vector3> modeAction, params Vector3[] v3Points) : this(go, fTime, EaseQuadInQuadOut, modeAction, v3Points) {}
    public ZTweenerEvent(GameObject go, float fTime, System.Func<float,float> easeFunc, params Vector3[] v3Points) : this(go, fTime, easeFunc, TransformPosition, v3Points) {}
    public ZTweenerEvent(GameObject go, float fTime, System.Func<float,float> easeFunc, System.Action<GameObject,Vector3> modeAction, params Vector3[] v3Points)
    {
        m_go = go;
        m_fTime = fTime;
        m_Path = AIUtils.SplineEnds(v3Points);
        m_ModeAction = modeAction;
        m_EaseFunc = easeFunc;
        // Timing starts when the event is built, not when a tweener first handles it.
        Reset();
    }
    
    // Movement techniques
    public static System.Action<GameObject,Vector3> TransformPosition = (go, v) => { go.transform.position = v; };
    public static System.Action<GameObject,Vector3> TransformLocalPosition = (go, v) => { go.transform.localPosition = v; };
    public static System.Action<GameObject,Vector3> TransformLocalScale = (go, v) => { go.transform.localScale = v; };

    // Easing functions
    // Returns a value between 0 and 1 taking in the linear progress.
    public static System.Func<float,float> EaseQuadOut = f => -1f * f * (f-2f);
    public static System.Func<float,float> EaseQuadInQuadOut = f => 
    {
        f *= 2f;
        // Example: f = 0.25 doubles to 0.5 and gives 0.125, while f = 0.75 becomes 0.5 after the
        // decrement and gives 0.875.
        if (f < 1) return 0.5f * f * f;
        f--;
        return -0.5f * (f * (f-2) - 1);
    };
    public static System.Func<float,float> EaseInCubic = f => f*f*f;
    public static System.Func<float,float> EaseBackInBackOut = f => 
    {
        float s = 1.70158f;
        f *= 2;
        // With s raised to about 2.59, the result dips below 0 near the start, for example about
        // -0.04 at f = 0.1.
        if (f < 1) return 0.5f * (f * f * (((s *= (1.525f)) + 1) * f - s));
        f -= 2;
        return 0.5f * (f * f * (((s *= (1.525f)) + 1) * f + s) + 2);
    };
    
    public void Reset() {
        startTime = Time.time;
        done = false;
    }
    
    public bool done { get; private set; }
    /// <summary>
    /// Paths with fewer than four points are rejected by the tweener before any Update runs.
    /// </summary>
    public bool invalid { get { return m_Path.Length < 4; } }
    
    public float startTime { get; private set; }
    public float endTime { get { return startTime + m_fTime; } }
    /// <summary>
    /// Mathf.InverseLerp clamps to 0..1, so late frames land exactly on the path end.
    /// </summary>
    public float ratioLinear { get { return Mathf.InverseLerp(startTime, endTime, Time.time); } }
    public float ratioEased { get { return m_EaseFunc(ratioLinear); } }
    
    public void Update()
    {
        if (done) return;
        // A destroyed or hidden object ends the tween instead of throwing on each frame.
        if (m_go == null || !m_go.activeInHierarchy)
        {
            done = true;
            return;
        }
        m_ModeAction(m_go, AIUtils.SplineCR(ratioEased, m_Path));
        if (Time.time >= endTime)
        {
            // Moving startTime by whole periods, not to Time.time, keeps each loop the same length
            // even when frames arrive late.
            if (m_bLoop) startTime = endTime;
            else done = true;
        }
    }
}
