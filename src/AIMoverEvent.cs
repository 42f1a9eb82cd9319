public class AIMoverEvent : ZGameEvent
{
  public string m_sEvent;
  public AIMover m_Mover;
  public bool wait;

  public AIMoverEvent( string sEvent, AIMover pMover )
  {
    m_sEvent = sEvent;
    m_Mover = pMover;
  }
}
