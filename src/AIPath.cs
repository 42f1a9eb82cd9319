using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Predicts a trajectory as key frames, with the head being the newest and the tail covering the
/// current trace time. It plays the path back and reports path events and contacts to registered
/// callbacks.
/// </summary>
public class AIPath : MonoBehaviour
{ 
  // A key frame is an object's orientation and velocity at a point in time
  public enum PathFrameTypes
  {
    start,
    frame,
    bounce,
    target,
    end
  };

  // This class uses key frames to define curves describing an object's movement

  public class PathState // a.k.a. keyframe
  {
    public Quaternion m_qRot;   // object's rotation
    public Vector3 m_vPos;      // object's position
    public Vector3 m_vLinVel;   // linear velocity at time fTime
    public Vector3 m_vAngVel;   // angular velocity vector at time fTime
    public float m_fTime;       // path time of this frame
    public PathFrameTypes m_eType;
    
    public Vector3 GetPos( float fPathTime )
    {
      // Straight-line extrapolation from this frame, meant for times up to the next frame.
      return m_vPos + m_vLinVel * (fPathTime - m_fTime);
    }

    public Quaternion GetRot( float fPathTime )
    {
      Quaternion qRot = m_qRot;
      
      float fMagAngVel = m_vAngVel.magnitude;
      float fRadAngle = fMagAngVel * (fPathTime - m_fTime);
      // The threshold also skips zero angular velocity, avoiding the divide below, and skips times
      // before this frame, so rotation is never run backwards.
      if( fRadAngle > 0.0001f )
        qRot *= Quaternion.AngleAxis( Mathf.Rad2Deg * fRadAngle, m_vAngVel / fMagAngVel );

      return qRot;
    }
  };

  public delegate bool CheckAndAdjust();

  public delegate bool delPathEventHit(
    GameObject gameObject,    // object hit
    PathFrameTypes eType,     // event type
    float fTimeLeft );        // time left on the ray
  /// <summary>
  /// A true return stops TraceAdvance for this step without moving the object.
  /// </summary>
  protected delPathEventHit m_FuncPathEventHit;

  public delegate bool delPathPhysicsHit(
    PathPhysicsHit hitInfo );
  protected delPathPhysicsHit m_FuncPathPhysicsHit;

    // the trajectory of the object
  public CircularArray<PathState> m_pPath;

    // remember these for calculating env forces between key frames
  protected CircularArray<PathPhysicsHit> m_pPhysicsHits;

    // where it's going if not redirected
  protected Vector3 m_vTarget;
  
    // current time since tracing began
  protected float m_fTraceTime;

    // are we tracing?
  protected bool m_bTracing;

    // closest to use if target unreachable
  protected PathState m_psTargetClosest;

    // how many frames to build
  protected int m_nCount;

  // drag values. negative by convention.  0.0 for none at all.
  public float m_fLinDrag = -0.001f;
  public float m_fAngDrag = -0.003f;

  // to model the magnus force, how strong is it?
  public float m_fMagForce = 0.003f;

  // how deep is the trace?
  public int m_nCapacity = 100;

    // which layers whack dude?
  public LayerMask m_PathLayerMask;

  public float Radius { get; set; }

  /// <summary>
  /// Spacing in path seconds between regular frames. Awake sets it to 0.1.
  /// </summary>
  public float buildFrameTime { get; set; }

  public Vector3 m_vGravity = Vector3.up * -9.8f;
  

  float m_fTraceTimeRatio = 1.0f;

  public float TraceTime { get { return m_fTraceTime; } set { m_fTraceTime = value; } }
  /// <summary>
  /// Path seconds per real second. Time-left values are divided by it, so it must be nonzero.
  /// </summary>
  public float TraceTimeRatio { get { return m_fTraceTimeRatio; } set { m_fTraceTimeRatio = value;} }

  public bool Tracing { get { return m_bTracing; } }

  public LayerMask PathLayerMask { get { return m_PathLayerMask; } set { m_PathLayerMask = value; } }

  //////////////////////////////////////////////////////////////////////////////////

  public bool m_bDebug;

  //////////////////////////////////////////////////////////////////////////

  public void Awake()
  {
    m_pPath = new CircularArray<PathState>( m_nCapacity ); 
    // Capacity 20 bounds the history used to suppress repeated hits.
    m_pPhysicsHits = new CircularArray<PathPhysicsHit>( 20 );

    buildFrameTime = 0.1f;

    DDrawReset();
  }

  public void FixedUpdate()
  {
    // Inside FixedUpdate, Time.deltaTime returns the fixed step.
    TraceAdvance( Time.deltaTime );
  }

  public PathState TraceGetState()
  {
    // The tail is the frame whose segment contains the current trace time.
    return m_bTracing ? m_pPath.GetTail( 0 ) : null;
  }

  public void TracePathEventAdd( delPathEventHit d )
  {
    m_FuncPathEventHit += d;
  }

  public void TracePathPhysicsHitAdd( delPathPhysicsHit d )
  {
    m_FuncPathPhysicsHit += d;
  }

  public void TraceStart( float fTime )
  {
    m_pPhysicsHits.Clear();
    m_fTraceTime = fTime;

      // first key frame may be ahead of m_fTraceTime--
      // catch up so this script doesn't mysteriously hang
    while( m_pPath.Size > 1 && m_pPath.GetTail(1).m_fTime < m_fTraceTime )
      m_pPath.PopTail();

    // Kinematic, so the rigidbody does not fight the positions ApplyKeyframe writes.
    if( GetComponent<Rigidbody>() )
       GetComponent<Rigidbody>().isKinematic = true;

    m_bTracing = true;
  }

  public void TraceStop()
  {
    if( !m_bTracing )
      return;

    // Snaps to the path at the current time. Callbacks are dropped, so each trace must register
    // them again.
    ApplyKeyframe();
    m_bTracing = false;
    m_fTraceTime = 0.0f;
    m_FuncPathEventHit = null;
    m_FuncPathPhysicsHit = null;
  }

  // if there's a rigid body component,
  // shut off specialized path handling in update() below
  // and let the game engine control the dude
  public void TraceToPhysics()
  {
    if( !m_bTracing )
      return;

    TraceStop();

      // is there a rigid body component?
    if( GetComponent<Rigidbody>() )
    {
      // The tail frame's velocities are handed over without extrapolating them to the trace time.
      PathState ps = m_pPath.GetTail();

      GetComponent<Rigidbody>().isKinematic = false;
      GetComponent<Rigidbody>().velocity = ps.m_vLinVel;
      GetComponent<Rigidbody>().angularVelocity = ps.m_vAngVel;
    }
  }

  public void TraceAdvance( float fDeltaTime )
  {
    if( !m_bTracing )
      return;

    float fTimeBack = fDeltaTime * m_fTraceTimeRatio * 0.5f;

    // Backs up half a scaled step so consecutive casts overlap, and TraceCheckEnv filters the
    // repeats. With delta 0.02, ratio 1 and trace time 1.0, the cast runs from 0.99 to 1.02. Near
    // time zero it backs up less and never before zero.
    float fStartTime = m_fTraceTime - Mathf.Clamp( m_fTraceTime - fTimeBack, 0.0f, fTimeBack );
    float fEndTime = m_fTraceTime + fDeltaTime * m_fTraceTimeRatio;

    bool bHit = false;
    while( true )
    {
        // not enough frames for a whole path? try to get more
      if( m_pPath.Size <= 1 ) 
        BuildContinue( 1 );

      PathState ps = m_pPath.GetTail(1);
      if( ps.m_fTime >= fEndTime )
        break;

      // A handled hit returns before trace time and transform move, leaving the object's state to
      // the callback for this step.
      if( TraceCheckEnv( fStartTime, ps.m_fTime, fEndTime ) )
        return;

      m_pPath.PopTail();
      fStartTime = ps.m_fTime;

      // Regular frames are silent. Other frame types are reported, with time left converted back
      // to real seconds.
      if( ps.m_eType != PathFrameTypes.frame && m_FuncPathEventHit != null )
      {
        float fTimeLeft = (fEndTime - ps.m_fTime) / m_fTraceTimeRatio;
        bHit = m_FuncPathEventHit( gameObject, ps.m_eType, fTimeLeft );
        if( bHit )
          return;
      }
    }

    // Covers the rest of the step on the tail segment.
    if( TraceCheckEnv( fStartTime, fEndTime, fEndTime ) )
      return;

    m_fTraceTime = fEndTime;
    ApplyKeyframe();
  }

  protected bool TraceCheckEnv( float fStartTime, float fEndTime, float fFrameEndTime )
  {
    if( m_FuncPathPhysicsHit == null )
      return false;

    PathState ps = m_pPath.GetTail();
    // The cast follows the tail frame's straight segment, not the curved path.
    Vector3 vDirection = ps.m_vLinVel * (fEndTime - fStartTime);
    float fMagnitude = vDirection.magnitude;

    Ray ray = new Ray( ps.GetPos( fStartTime ), vDirection / fMagnitude );

    if( m_bDebug )
      Debug.DrawLine( ray.origin, ray.GetPoint( fMagnitude ), Color.blue, 3.0f );

    var sortedRayCastList = new SortedDictionary<float, RaycastHit>();

      // check stuff within the sphere first
      // check physical contacts within path frame
    RaycastHit[] hits = Physics.SphereCastAll(
      ray,
      Radius, fMagnitude,
      m_PathLayerMask );
      
    foreach( var hit in hits )
    {
      // The key is nudged only for ordering. hit.distance itself is used below.
      float dist = hit.distance;
      while( sortedRayCastList.ContainsKey( dist ) )        // can't have two with the same key
        dist += 0.00001f;
      sortedRayCastList[dist] = hit;
    }

      // now check for sensors (isTrigger="true") and other trigger things
    var triggerHits = Physics.RaycastAll( ray, fMagnitude, m_PathLayerMask );
    foreach( var hit in triggerHits )
    {
      // Solid colliders come from the sphere cast, so only triggers are added here.
      if( !hit.collider.isTrigger )
        continue;

      float dist = hit.distance;
      while( sortedRayCastList.ContainsKey( dist ) )
          dist += 0.00001f;
      sortedRayCastList[dist] = hit;
    }
    
      // process all together in order of distance
    foreach( var kvp in sortedRayCastList )
    {
      // where along the path
      float fPct = kvp.Value.distance / fMagnitude;
      // A hit 3 along a cast of 4 spanning times 1.0 to 1.2 gives an impact time of 1.15.
      float fImpactTime = Mathf.Lerp( fStartTime, fEndTime, fPct );

      // if it's already been noticed, skip it this time
      bool bProcessThis = true;
      // Walks recorded hits and stops at one more than 0.1 s before this impact. A collider
      // already recorded within that window is not reported again.
      for( int n = 0; n < m_pPhysicsHits.Size; n++ )
      {
        PathPhysicsHit oldHit = m_pPhysicsHits.GetHead( n );
        float fDeltaTime = oldHit.m_fImpactTime - fImpactTime;
        if( fDeltaTime < -0.1f )
          break;
        if( oldHit.m_Collider == kvp.Value.collider )
        {
          bProcessThis = false;
          break;
        }
      }
      if( !bProcessThis )
        continue;

      // the raycast doesn't provide all the required info, so calc some of it
      Vector3 vPathPoint = ray.GetPoint( kvp.Value.distance );
 
      if( m_bDebug )
      {
        AIUtils.Star( vPathPoint, 0.05f, kvp.Value.collider.isTrigger ? Color.yellow : Color.red, 4.0f );
        AIUtils.Circle( kvp.Value.point, kvp.Value.normal, 0.2f, Color.white, 4.0f );
        Debug.DrawLine( kvp.Value.point, kvp.Value.point + kvp.Value.normal, Color.gray, 4.0f );
      }

      PathPhysicsHit hitInfo = new PathPhysicsHit() {
        m_fImpactTime = fImpactTime,
        m_fTimeLeft = (fFrameEndTime - fImpactTime) / m_fTraceTimeRatio,
        m_vPathPoint = vPathPoint,
        m_vContact = kvp.Value.point,
        m_vNormal = kvp.Value.normal,
        m_Collider = kvp.Value.collider,
        m_AIPath = this,
        m_State = ps };

      // Recorded before the callback, so a hit that ends this step is not reported again on the
      // next one.
      m_pPhysicsHits.Add( hitInfo );

        // things may change--don't loop through them
      if( m_FuncPathPhysicsHit( hitInfo ) )
        return true;
    }

    return false;
  }

  public void ApplyKeyframe()
  {
    PathState ps = m_pPath.GetTail();
    transform.position = ps.GetPos( m_fTraceTime );
    transform.rotation = ps.GetRot( m_fTraceTime );
  }

  /// <summary>
  /// Keeps the speed and retries the launch direction up to 10 times, rotating the guess by how far
  /// the previous path's end missed. Stops early once a frame comes within 0.1 m.
  /// </summary>
  public void Target( Vector3 vStart, Vector3 vTarget, Vector3 vAngVel, float fSpeed )
  {
    m_vTarget = vTarget;
    Vector3 v = (vTarget - vStart).normalized;

    PathState pGuess = new PathState() {
      m_qRot = transform.rotation,
      m_vPos = vStart,
      m_vAngVel = vAngVel,
      m_fTime = 0.0f,                             // not sure this is used
      m_eType = PathFrameTypes.start, // nice to know where the path started
      m_vLinVel = v * fSpeed };

      // max angle up from the downrange point
    float fAngleOff = Mathf.Deg2Rad * 30.0f;

      // fRad contains the radians to rotate up--sin is max => 90 deg
      // keep an eye on the bounceyness of the world
    float fRad = Mathf.Min( Mathf.Asin( v.y ) + fAngleOff, Mathf.Deg2Rad * 86.4f );
    float fDeg = Mathf.Rad2Deg * fRad;
    float fMidVelOff = Mathf.Sin( fRad );
    Quaternion qNudge = Quaternion.identity;

    for( int n = 0; n < 10; n++ )
    {
      m_pPath.Clear();
      m_pPath.Add( pGuess );
      DDrawReset();
      m_psTargetClosest = null;
      Build( CheckAndAdjust_Target );

      // the closest path achieved during testing
      Vector3 vNearPos = m_pPath.GetHead().m_vPos;
      // the closest path frame it calculated
      Vector3 vNearTarg = m_psTargetClosest.m_vPos;

      float dist = (vTarget-vNearTarg).sqrMagnitude;
      if( dist < 0.1f*0.1f ) // within 10 cm ... close enough
        return;

      Vector3 vHits = (vNearPos - vStart).normalized;
      // Rotation that carries the direction the path actually went onto the aim direction. Applied
      // to the velocity, it corrects the miss.
      qNudge = Quaternion.FromToRotation( vHits, v );
      Vector3 w = qNudge * pGuess.m_vLinVel;
      Vector3 wNorm = w.normalized;
      float up = wNorm.y;

        // nudge the midpoint up
      if( up > fMidVelOff )
      {
        Vector3 x = Vector3.Scale( wNorm, new Vector3(1.0f,0.0f,1.0f) ).normalized;
        Vector3 y = Vector3.Cross( wNorm, Vector3.up ).normalized;
        // z is the horizontal heading raised by fDeg, so a guess steeper than the cap is pulled
        // back to it.
        Vector3 z = Quaternion.AngleAxis( fDeg, y ) * x;

          // xyz should now have an appropriate up and downrange

        qNudge *= Quaternion.FromToRotation( wNorm, z );
      }

      // Identity means no correction is left to make.
      if( qNudge.w == 1.0f )
        return;

      pGuess.m_vLinVel = qNudge * pGuess.m_vLinVel;
    }
  }

  protected bool CheckAndAdjust_Target()
  {
    PathState ps = m_pPath.GetHead();

    // Keeps the frame nearest the target seen during the build.
    if( m_psTargetClosest == null ||
        (m_psTargetClosest.m_vPos - m_vTarget).sqrMagnitude > (ps.m_vPos - m_vTarget).sqrMagnitude )
      m_psTargetClosest = ps;

      // if it clears you, it clears you--we're looking for a descent to the target
      // give up--look for a better attack angle
    if( Mathf.Min( m_pPath.GetTail().m_vPos.y, m_vTarget.y ) - ps.m_vPos.y > 5.0f )
      return true;

    PathState psPrev = m_pPath.GetHead(1);

    // if it's a relative miss, give up
    float dist1 = Vector3.Dot( psPrev.m_vLinVel, m_vTarget - psPrev.m_vPos );
    float dist0 = Vector3.Dot( psPrev.m_vLinVel, m_vTarget - ps.m_vPos );
    // Offsets of both frames along the previous velocity. The same sign means this step did not
    // cross the plane through the target across the flight line.
    if( dist1 * dist0 > 0.0f )
      return false;

    // Offsets of 2 and -1 give f = 2/3, two thirds of the way to the new frame.
    float f = -dist1 / (dist0 - dist1);

    // The head is rewritten in place as an interpolated target frame, and returning true ends the
    // build.
    ps.m_qRot = psPrev.m_qRot;
    ps.m_vPos = Vector3.Lerp( psPrev.m_vPos, ps.m_vPos, f );
    ps.m_fTime = Mathf.Lerp( psPrev.m_fTime, ps.m_fTime, f );
    ps.m_vLinVel = psPrev.m_vLinVel;
    ps.m_vAngVel = psPrev.m_vAngVel;
    ps.m_eType = PathFrameTypes.target;

    return true;
  }

  // builds nFrames more frames onto the path
  public void BuildContinue( int nFrames )
  {
    m_nCount = nFrames;

    Build( CheckAndAdjust_Count );
  }

  protected bool CheckAndAdjust_Count()
  {
    // Counts down to exactly zero. A start of zero or less never reaches it, so the build runs
    // until the path is full.
    return --m_nCount == 0;
  }

  public void AddPathEvent( PathFrameTypes eEvent, float fTimeRatio )
  {
    if( m_pPath.IsFull )
      return;

    // Places the event frame fTimeRatio build steps after the head. Nothing is added when the path
    // is full.
    float dt = fTimeRatio * buildFrameTime;
    Advance( dt );

    m_pPath.GetHead().m_eType = eEvent;
  }

  public void BuildNew( Vector3 vPos, Vector3 vLinVel, Vector3 vAngVel, int nFrames = 2 )
  {
    PathState ps = new PathState() {
      m_qRot = transform.rotation,
      m_vPos = vPos,
      m_vAngVel = vAngVel,
      m_fTime = 0.0f,                             // not sure this is used
      m_eType = PathFrameTypes.start, // nice to know where the path started
      m_vLinVel = vLinVel };

    m_pPath.Clear();
    m_pPath.Add( ps );
    DDrawReset();

    BuildContinue( nFrames );
  }

  protected void Build( CheckAndAdjust fCheckAndAdjust )
  {
    // dig through queue to see when the last event that needs to be replicated is
    float fLastExceptionTime = 0.0f;
    // Walks from the newest frame back to the latest regular one, so event frames inserted between
    // regular ones do not shift the grid. A regular frame at 0.3 and a bounce at 0.35 put the next
    // frame at 0.4, a step of 0.05. With no regular frame, the oldest frame's time plus one step
    // is used.
    for( int n = 0; n < m_pPath.Size; n++ )
    {
      PathState ps = m_pPath.GetHead( n );
      fLastExceptionTime = ps.m_fTime + buildFrameTime;
      if( ps.m_eType == PathFrameTypes.frame )
        break;
    }

    while( true )
    {
      if( m_pPath.IsFull )
        break;

      float dt = fLastExceptionTime - m_pPath.GetHead().m_fTime;
      Advance( dt );

      // true to end, false to continue loop
      bool bEnd = fCheckAndAdjust();
      if( bEnd )
        break;

      if( m_pPath.GetHead().m_eType == PathFrameTypes.frame )
        fLastExceptionTime = m_pPath.GetHead().m_fTime + buildFrameTime;
    }
  }

  /// <summary>
  /// Explicit Euler step: position uses the previous velocity, and forces come from the previous
  /// state.
  /// </summary>
  protected void Advance( float fdt )
  {
    PathState psPrev = m_pPath.GetHead();
    PathState psNext = new PathState();

    psNext.m_vPos = psPrev.m_vPos + psPrev.m_vLinVel * fdt;

    float mag_lv_P = psPrev.m_vLinVel.magnitude;
    float mag_av_P = psPrev.m_vAngVel.magnitude;

      // rotate the orientation
    float fRadAngle = mag_av_P * fdt;
    if( fRadAngle > 0.00001f )
      psNext.m_qRot = psPrev.m_qRot * Quaternion.AngleAxis( Mathf.Rad2Deg * fRadAngle, psPrev.m_vAngVel.normalized );
    else
      psNext.m_qRot = psPrev.m_qRot;

    // Perpendicular to both linear and angular velocity.
    Vector3 vMagnus = Vector3.Cross( psPrev.m_vLinVel, psPrev.m_vAngVel ) * m_fMagForce;
    // Quadratic drag with a negative coefficient opposes motion. Speed 10 with -0.001 gives 0.1
    // units/s² against the velocity.
    Vector3 vLinDrag = psPrev.m_vLinVel * mag_lv_P * m_fLinDrag;
    Vector3 vAngDrag = psPrev.m_vAngVel * mag_av_P * m_fAngDrag;

    psNext.m_vLinVel = psPrev.m_vLinVel + fdt * (m_vGravity + vLinDrag + vMagnus);
    psNext.m_vAngVel = psPrev.m_vAngVel + fdt * vAngDrag;
    psNext.m_fTime = psPrev.m_fTime + fdt;
    psNext.m_eType = PathFrameTypes.frame;

    m_pPath.Add( psNext );
  }

  protected bool CheckAndAdjust_None() { return false; }

  IEnumerator<PathState> m_pPathIEnumerator;
  bool m_bStripe;
  Vector3 m_vPrev;


  public void DDrawReset()
  {
    // One enumerator is kept across calls, so DDrawPathFrames continues from where its last
    // MoveNext stopped.
    m_pPathIEnumerator = m_pPath.GetEnumerator();
    m_pPathIEnumerator.Reset();
    m_bStripe = false;
  }

  public void DDrawPathFrames()
  {
    while( m_pPathIEnumerator.MoveNext() )
    {
      PathState ps = m_pPathIEnumerator.Current;
      Vector3 v = ps.m_vPos;
      Debug.DrawLine( v, m_vPrev, m_bStripe ? Color.blue : Color.black, 4.0f );
      m_vPrev = v;

      // Flips on each regular frame, so colors alternate per build step.
      m_bStripe ^= (ps.m_eType == PathFrameTypes.frame);
    }
  }
}

/// <summary>
/// One contact found along a traced segment. It is passed to the physics-hit callbacks and kept in
/// m_pPhysicsHits to suppress repeats.
/// </summary>
public class PathPhysicsHit
{
  public float m_fImpactTime;     // path time of event
  public float m_fTimeLeft;       // on the full ray--path frame + elapsed
  public Vector3 m_vPathPoint;    // intersection on the trajectory -- raycast origin
  public Vector3 m_vContact;      // where it hit -- raycast impact
  public Vector3 m_vNormal;       // normal at the point of impact -- raycast normal
  public Collider m_Collider;     // what to apply the force
  public AIPath.PathState m_State;    // info about the frame defining the ray -- may be useful for some things
  public AIPath m_AIPath;         // who's looking for this info--fine tuning happens here
}
