/*
 * Hands out the next piece-set ID used to refill a board spot. Each call first gives the timed
 * fills a chance. A timed fill becomes eligible once the moves or seconds left fall to its start
 * time, and it grows likelier as they keep falling; one that wins is used up. Otherwise the
 * one-shot m_Fill sequence is played in order, then m_FillLoop repeats, or null is returned when
 * there is no loop.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Filler
{
  private string[] m_Fill;
  private string[] m_FillLoop;
  private int      m_Index;
  private List<TimedFill> m_pTimedFillList;

  public Filler( FillerData fd )
  {
    m_Fill = fd.m_Fill ?? new string [0];
    // Negative indices address m_Fill. With three entries, m_Index runs -3, -2, -1 to give slots
    // 0, 1, 2, and from 0 on it counts through the loop instead.
    m_Index = -m_Fill.Length;
    m_FillLoop = fd.m_FillLoop ?? new string [0];

    m_pTimedFillList = new List<TimedFill>();
    if ( fd.m_TimedFillDataList != null )
    {
      foreach ( TimedFillData tfd in fd.m_TimedFillDataList )
      {
        TimedFill tf = new TimedFill( tfd );
        m_pTimedFillList.Add( tf );                
      }        
    }

  }

  public bool hasLoop
  {
    get
    {
      return m_FillLoop.Length > 0;
    }
  }

  public IEnumerable<string> allPSDs
  {
    get
    {
      var q = m_Fill.Union( m_FillLoop ).Union( m_pTimedFillList.Select( tf => tf.m_pData.m_FillID ) ).Distinct();
      return q;
    }
  }

  /// <summary>
  /// Each timed fill is rolled at most once per move, because CalcNextFill clears this flag when it
  /// rolls one.
  /// </summary>
  public void ResetTimedFillForMove()
  {
    foreach ( TimedFill tf in m_pTimedFillList )
    {
      tf.m_bCalcForThisMove = true;
    }
  }

  public string CalcNextFill()
  {
    if ( m_pTimedFillList.Count > 0 )
    {
      TimedFill pCorrectTimedFill = null;
      // One roll is shared by every timed fill checked in this call, and the first fill whose
      // chance reaches it wins.
      float fRand = Random.Range( 0.0f, 100.0f );
      int nPuzzleMetter = 0;
      if ( Puzzle.get.puzzleLevelData.isTimed )
      {
        nPuzzleMetter = Puzzle.get.timerEvent.timeLeft;
      }
      else
      {
        nPuzzleMetter = Puzzle.get.movesEvent.movesLeft;          
      }

      foreach ( TimedFill tf in m_pTimedFillList )
      {
        if ( !tf.m_bCalcForThisMove )
        {
          continue;        
        }

        int nDiffFromStartTime = nPuzzleMetter - tf.m_pData.m_StartTime;
        // A positive difference means the meter is still above the start time, so this fill is not
        // yet eligible.
        if ( nDiffFromStartTime > 0 )
        {
          continue;
        }

        tf.m_bCalcForThisMove = false;

        // Example: start time 10 with 7 moves left gives a difference of -3; a starting chance of
        // 5 and an increment of 10 give 5 + 3 * 10 = 35, so a roll of 35 or less wins.
        float fChanceForFillThisMove = tf.m_pData.m_StartingChance + ( -nDiffFromStartTime * tf.m_pData.m_ChanceIncrement );

        if ( fChanceForFillThisMove >= fRand )
        {
          pCorrectTimedFill = tf;
          break;                    
        }
      }

      if ( pCorrectTimedFill != null )
      {
        // Removing the winner means each timed fill is produced at most once per Filler.
        m_pTimedFillList.Remove( pCorrectTimedFill );
        return pCorrectTimedFill.m_pData.m_FillID;
      }
    }

    if ( m_Index >= 0 )
    {
      if ( !hasLoop )
      {
        return null;  // End of piece deck.
      }
      return m_FillLoop [m_Index++ % m_FillLoop.Length];
    }
    else
    {
      return m_Fill [m_Fill.Length + m_Index++];
    }    
  }
}
