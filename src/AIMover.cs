/*
 * Moves m_Object toward each queued step's target local position, scale and rotation, one step
 * after another. A stepper coroutine takes steps from the queue, raises their start and move
 * events, waits as each step's WaitFor and delay require, then hands the step to a SubMover. A
 * controller coroutine ticks every active SubMover each frame until each reports done, then raises
 * its end event. All SubMovers share the velocity state on AIMover, so overlapping steps push the
 * same velocities. Once the queue is empty and no SubMover is left, m_DestroyOnComplete is
 * destroyed if it is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AIMover : MonoBehaviour 
{
  public string m_ID;
  public Transform m_Object;
  public GameObject m_DestroyOnComplete;

  [System.Serializable]
  public class MoverStep
  {
    public string m_ID;
    public Transform m_Target;
    
    [System.Serializable]
    public class Component 
    {
      /// <summary>
      /// Only position and scale use this snap distance. Rotation snaps when it is under a fixed 1
      /// degree.
      /// </summary>
      public float m_SetThreshold;
      /// <summary>
      /// If this is zero or less, the component is skipped, so it never keeps its step running.
      /// </summary>
      public float m_MaxAcc;
      public float m_MaxSpeed;
    };

    public Component m_Position;
    public Component m_Scale;
    public Component m_Rotation;

    public enum WaitForOptions
    {
      none,
      previous,
      scripted
    }

    public WaitForOptions m_WaitFor;
    public float m_Delay;

    public string m_EventStart;
    public string m_EventMove;
    public string m_EventEnd;
  };

  class SubMover
  {
    public SubMover( AIMover parent, MoverStep Step )
    {
      aiMover = parent;
      step = Step;
    }

    public AIMover aiMover { get; private set; }
    public MoverStep step { get; private set; }

    public bool Process( float fTime )
    {
      // Counts the components still moving on this tick. Process returns true only when the count
      // is zero.
      int nCompleted = 0;

      if( step.m_Position.m_MaxAcc > 0.0f )
      {
        Vector3 vTarget = step.m_Target.localPosition;
        Vector3 vOffset = vTarget - aiMover.m_Object.localPosition;

        // Compares squared lengths, so a threshold of 0.1 is checked against 0.01. A snap leaves
        // posVel as it is, and the next step starts with that velocity.
        if( vOffset.sqrMagnitude < AIUtils.Square( step.m_Position.m_SetThreshold ) )
          aiMover.m_Object.localPosition = vTarget;
        else
        {
          Vector3 vAcc = AIUtils.CalcAcc(
            vOffset, aiMover.posVel,
            step.m_Position.m_MaxAcc, step.m_Position.m_MaxSpeed,
            fTime );
          // Velocity is updated before position is moved with it.
          aiMover.posVel += vAcc * fTime;
          aiMover.m_Object.localPosition += aiMover.posVel * fTime;

          nCompleted++;
        }
      }

      if( step.m_Scale.m_MaxAcc > 0.0f )
      {
        Vector3 vTarget = step.m_Target.localScale;
        Vector3 vOffset = vTarget - aiMover.m_Object.localScale;

        if( vOffset.sqrMagnitude < AIUtils.Square( step.m_Scale.m_SetThreshold ) )
          aiMover.m_Object.localScale = vTarget;
        else
        {
          Vector3 vAcc = AIUtils.CalcAcc(
            vOffset, aiMover.sclVel,
            step.m_Scale.m_MaxAcc, step.m_Scale.m_MaxSpeed,
            fTime );
          aiMover.sclVel += vAcc * fTime;
          aiMover.m_Object.localScale += aiMover.sclVel * fTime;

          nCompleted++;
        }
      }
      
      if( step.m_Rotation.m_MaxAcc > 0.0f )
      {
        Quaternion qTarget = step.m_Target.localRotation;
        float fAngle = Quaternion.Angle( aiMover.m_Object.localRotation, qTarget );

        if( fAngle < 1.0f )
          aiMover.m_Object.localRotation = qTarget;
        else
        {
          // The angle in degrees serves as a one-dimensional offset. RotateTowards caps each tick
          // at angSpeed*fTime degrees, so it cannot pass qTarget.
          float fAngAcc = AIUtils.CalcAcc(
            fAngle, aiMover.angSpeed,
            step.m_Rotation.m_MaxAcc, step.m_Rotation.m_MaxSpeed,
            fTime );
          aiMover.angSpeed += fAngAcc * fTime;

          aiMover.m_Object.localRotation = Quaternion.RotateTowards(
            aiMover.m_Object.localRotation, qTarget,
            aiMover.angSpeed * fTime );

          nCompleted++;
        }
      }


      return nCompleted == 0;
    }

  }

  public MoverStep m_CurrentStep { get; private set; }
  public Vector3 posVel { get; private set; }
  public float angSpeed { get; private set; }
  public Vector3 sclVel { get; private set; }

  public List<MoverStep> m_Steps;

  AIMoverEvent m_StartEvent;
  List<SubMover> m_SubMoverList;
  Queue<MoverStep> m_StepQueue;
  bool m_StepperRunning;
  bool m_ControllerRunning;

  void Start()
  {
    m_SubMoverList = new List<SubMover>();

    // Start must run before EnqueueStep, because it creates the queue. The queue is seeded from
    // m_Steps.
    m_StepQueue = new Queue<MoverStep>( m_Steps );
    StartCoroutine( crStepper() );
  }

  public void EnqueueStep( MoverStep step )
  {
    m_StepQueue.Enqueue( step );
    // This flag stops a second stepper from draining the same queue.
    if( !m_StepperRunning )
      StartCoroutine( crStepper() );
  }

  IEnumerator crStepper()
  {
    m_StepperRunning = true;
    while( m_StepQueue.Count > 0 )
    {
      m_CurrentStep = m_StepQueue.Dequeue();

      // The event is kept so the scripted wait can poll its wait flag. With no start event name it
      // is null, and a scripted step does not wait.
      m_StartEvent = SendEvent( m_CurrentStep.m_EventStart );

      switch( m_CurrentStep.m_WaitFor )
      {

      case MoverStep.WaitForOptions.previous:
        // Waits until no SubMover is active, not only the one from the step before.
        while( m_SubMoverList.Count > 0 )
          yield return null;
        break;

      case MoverStep.WaitForOptions.scripted:
        while( m_StartEvent != null && m_StartEvent.wait )
          yield return null;
        break;

      }

      if( m_CurrentStep.m_Delay > 0.0f )
        yield return new WaitForSeconds( m_CurrentStep.m_Delay );

      SendEvent( m_CurrentStep.m_EventMove );
      AddSubMover( new SubMover( this, m_CurrentStep ) );
    }
    // The flag is cleared before the final wait. A step enqueued during that wait starts a new
    // stepper, and this one still runs the destroy.
    m_StepperRunning = false;

    while( m_SubMoverList.Count > 0 )
      yield return null;

    if( m_DestroyOnComplete != null )
      ZDestroy.Destroy( m_DestroyOnComplete, 0.0f, true );
  }

  void AddSubMover( SubMover m )
  {
    m_SubMoverList.Add( m );

    if( !m_ControllerRunning )
      StartCoroutine( crSubMoverController() );
  }

  AIMoverEvent SendEvent( string s )
  {
    AIMoverEvent evt = null;
    if( !string.IsNullOrEmpty( s ) )
    {
      evt = new AIMoverEvent( s, this );
      ZEventSystem.Raise( evt );
    }

    return evt;
  }

  IEnumerator crSubMoverController()
  {
    // Finished movers are gathered here and removed after the loop. Removing them from the list
    // during the foreach would throw.
    var removes = new List<SubMover>();

    m_ControllerRunning = true;
    while( m_SubMoverList.Count > 0 )
    {

      // One frame delta is read once and shared by all SubMovers on this tick.
      float fDeltaTime = Time.deltaTime;
      foreach( var m in m_SubMoverList )
      {
        if( m.Process( fDeltaTime ) )
        {
          removes.Add( m );
          if( m.step != null )
            SendEvent( m.step.m_EventEnd );
        }
      }

      removes.ForEach( m => m_SubMoverList.Remove( m ) );
      removes.Clear();

      yield return null;
    }
    m_ControllerRunning = false;
  }

}
