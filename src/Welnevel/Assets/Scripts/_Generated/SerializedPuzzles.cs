/*
 * Serializes a list of puzzle levels to XML while keeping the key out of it; Destroy frees each
 * level through Unity and drops the list.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using System;

public class SerializedPuzzles
{
  [XmlIgnore]
  public string m_Key;
  public List<PuzzleLevel> m_Puzzles;

  public SerializedPuzzles() { }

  public void Destroy()
  {
    foreach ( PuzzleLevel pl in m_Puzzles )
    {
      UnityEngine.Object.Destroy( pl );
    }
    m_Puzzles = null;
  }
}
