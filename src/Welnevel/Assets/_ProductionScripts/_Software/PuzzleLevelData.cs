/*
 * Builds the runtime description of the selected level and answers piece requests while it is
 * played. The constructor loads the level and its resources, reads the grid size from the map
 * text, and creates one Filler per fill entry, keyed by coordinates. It resolves every referenced
 * piece-set ID by layering game, set and level definitions and following inherit chains. It then
 * sets up the collectible manager, insert countdown, tags and goal, in that order, since later
 * steps read earlier results. During play, GetPieceSetData(BoardSpot) serves queued collectible
 * inserts before filler output, and GetAddOn rolls add-ons against per-puzzle limits.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class PuzzleLevelData
{
  /// <summary>
  /// Any of space, comma, period or colon separates map cells; consecutive delimiters produce empty
  /// cells that still take a column.
  /// </summary>
  public static char [] delimiters = " ,.:".ToCharArray();
  #region Parameters
  public PuzzleLevelGame       puzzleLevelGame { get; private set; }
  public PuzzleLevelSet        puzzleLevelSet { get; private set; }
  public PuzzleLevel           puzzleLevel { get; private set; }
  public PuzzleLevelGameRes    puzzleLevelGameRes { get; private set; }
  public PuzzleLevelSetRes     puzzleLevelSetRes { get; private set; }
  public int pID { get; private set; }
  public int columns { get; private set; }
  public int rows { get; private set; }
  public int scoreGoal { get; private set; }
  public List<CRPair> noShuffleCRPairs { get; private set; }
  public CollectibleManager collectibleManager { get; private set; }
  /// <summary>
  /// isCollectibleRound, isService and collectibleType read collectibleManager, which the
  /// constructor creates only after the piece sets are built.
  /// </summary>
  public bool isCollectibleRound { get { return collectibleManager.collectibles.Count > 0; } }
  public bool isTimed { get { return puzzleLevel.isTimed; } }
  public bool isService { get { return collectibleManager.isService; } }
  public bool isDropper { get; private set; }
  public HashSet<string> mapIDs { get; private set; }
  public HashSet<string> fillIDs { get; private set; }
  public HashSet<string> collectibleIDs { get; private set; }
  public HashSet<string> allIDs { get; private set; }

  private Filler defaultFiller { get; set; }
  public Dictionary<CRPair, Filler> fillerDict { get; private set; }
  /// <summary>
  /// The round's collectible type comes from the first collectible alone.
  /// </summary>
  public PuzzleLevel.CollectibleRequirement.CTypes collectibleType
  { get { return isCollectibleRound ? collectibleManager.collectibles[0].requirement.m_Type : PuzzleLevel.CollectibleRequirement.CTypes.None; } }
  public List<PuzzleLevel.ChainBuilder> chainBuilders { get; private set; }
  private Dictionary<string, PieceSetData> pieceSets { get; set; }
  /// <summary>
  /// A collectible piece waiting in the insert queue. Its delay counts draws relative to the entry
  /// before it.
  /// </summary>
  public class PieceInsert
  {
    PuzzleLevel.CollectibleRequirement.SubRequirement m_sub;
    public PieceInsert( PuzzleLevel.CollectibleRequirement.SubRequirement sr, int nDelay )
    {
      m_sub = sr;
      delay = nDelay;
    }

    public int delay { get; set; }
    public string id { get { return m_sub.m_PieceSetID; } }
    public string validSpawns { get { return m_sub.m_ValidSpawns; } }

    /// <summary>
    /// A spot qualifies when no spawn restriction is set or no spot is given. Otherwise its print
    /// must appear case-insensitively as a substring of validSpawns.
    /// </summary>
    public bool isValid( BoardSpot bs )
    {
      return string.IsNullOrEmpty( validSpawns ) || null == bs || -1 != validSpawns.IndexOf( bs.print, StringComparison.OrdinalIgnoreCase );
    }
  }
  public List<PieceInsert> pieceInserts { get; private set; }
  /// <summary>
  /// Keeps pieceInserts ordered with delays stored as differences from the previous entry. Example:
  /// stored [2, 3] means absolute 2 and 5. A request of 4 subtracts 2 at index 0, then ties or
  /// undercuts the 3 at index 1, so it goes there as 2 and the old entry becomes 1, giving [2, 2,
  /// 1].
  /// </summary>
  public void PieceRequest( PuzzleLevel.CollectibleRequirement.SubRequirement sr, int nDelay )
  {
    PieceInsert pi = new PieceInsert( sr, nDelay );

    // Insert at proper point
    for ( int i = 0; i < pieceInserts.Count; ++i )
    {
      PieceInsert pi2 = pieceInserts[i];
      int diff = pi.delay - pi2.delay;
      // A request equal to an existing absolute delay is placed before it, and the later entry's
      // difference drops to 0.
      if ( 0 >= diff )
      {
        pieceInserts.Insert( i, pi );
        pi2.delay -= pi.delay;
        return;
      }
      pi.delay = diff;
    }

    // Or insert at end
    pieceInserts.Add( pi );
  }

  /// <summary>
  /// The default filler may also sit in fillerDict, but resetting a flag twice has no further
  /// effect.
  /// </summary>
  public void ResetTimedFillForMove()
  {
    if ( defaultFiller != null )
    {
      defaultFiller.ResetTimedFillForMove();
    }
    foreach ( var item in fillerDict )
    {
      item.Value.ResetTimedFillForMove();
    }
  }

  public void RebuildPieceSetData()
  {
    string [] exclusions = BuildPieceSetExclusions();
    foreach ( PieceSetData psd in pieceSets.Values )
    {
      psd.BuildPieceSet( this, exclusions );
    }
  }
  public string [] BuildPieceSetExclusions()
  {
    // The single exclusion token depends on whether the puzzle is currently in its post round;
    // with no puzzle it is "PR+".
    return new string []{(null != Puzzle.get) && Puzzle.get.isPostRound ? "PR-" : "PR+"};
  }
  /// <summary>
  /// Every draw first counts down toward the next collectible insert, then serves the head of the
  /// insert queue if its delay has run out, and otherwise asks the filler for this spot.
  /// </summary>
  public PieceSetData GetPieceSetData( BoardSpot bs = null )
  {
    // Collectible Insert
    if ( 0 >= --m_nCollectibleInsertCountdown )
    {
      PuzzleLevel.CollectibleRequirement.SubRequirement sr = collectibleManager.SelectCollectible();
      if ( sr != null )
      {
        // The next insert is due one add interval later. The queued piece waits 1 to 3 draws,
        // because Range with ints excludes the upper bound.
        m_nCollectibleInsertCountdown += Puzzle.get.puzzleLevelData.puzzleLevel.m_CollectibleAddInterval;
        PieceRequest( sr, UnityEngine.Random.Range( 1, 4 ) );
      }
      else
      {
        // With no collectible to select, the countdown is parked at int.MaxValue so insertion
        // effectively stops.
        m_nCollectibleInsertCountdown = int.MaxValue;
      }
    }

    // Check for an insert countdown hit
    if ( 0 < pieceInserts.Count)
    {
      PieceInsert insert = pieceInserts[0];
      // Only the head is decremented, because the others hold relative delays. A delay of 1 fires
      // on the draw after the one that queued it. If the spot is not valid, the insert stays
      // queued and is retried on later draws.
      if ( 0 > --insert.delay && pieceInserts[0].isValid( bs ) )
      {
        return GetPieceSetData( pieceInserts.PopFirst().id );
      }
    }

    // Get next fill
    string fillNext = GetFillNext( bs );
    // A null ID at the end of a fill deck yields a null PieceSetData.
    return GetPieceSetData( fillNext );
  }

  string GetFillNext( BoardSpot bs )
  {
    Filler filler;
    // A null spot, or one without its own filler, falls back to the first filler defined.
    if ( bs != null && fillerDict.TryGetValue( bs.coordinates, out filler ) )    
    {
      return filler.CalcNextFill();      
    }

    return defaultFiller.CalcNextFill();
  }

  /// <summary>
  /// Returns null for a null ID or one that was not resolved in the constructor.
  /// </summary>
  public PieceSetData GetPieceSetData( string sID )
  {
    PieceSetData psd;
    if ( sID != null && pieceSets.TryGetValue( sID, out psd ) )
    {
      return psd;
    }

    return null;
  }

  /// <summary>
  /// The cell is found by splitting the row text and taking the column-th piece, counting empty
  /// pieces, just as columns does.
  /// </summary>
  public PieceSetData GetMapPieceSetData( CRPair cr )
  {
    var rowText = puzzleLevel.m_Map[cr.row];
    var psidStr = rowText.Split( delimiters)[cr.col].Trim();
    var psd = GetPieceSetData( psidStr );
    return psd;
  }
  
  public PuzzleLevel.ChainBuilder GetChainBuilder( PuzzleLevel.ChainBuilder.eTypes cbType )
  {
    // Indexed by enum value; the entry is null when the level defines no builder of that type.
    return chainBuilders[(int)cbType];
  }
  #endregion

  #region Logic

  /// <summary>
  /// Draws left until the next collectible insert. The constructor starts it at the level's add
  /// interval, or at int.MaxValue when that interval is zero or negative.
  /// </summary>
  int m_nCollectibleInsertCountdown;

  public PuzzleLevelData()
  {
    pID = LocalSaveData.addInt( "PuzzleID", 1 );

    LevelInfo li = Game.Get.selected;
    
    puzzleLevel = li.LoadPuzzleLevel();
    puzzleLevelSet = li.puzzleLevelSet;
    puzzleLevelGame = li.puzzleLevelGame;
    puzzleLevelGameRes = (PuzzleLevelGameRes)Resources.Load( "PuzzleLevelGameRes" );
    puzzleLevelGameRes.Build();
    puzzleLevelSetRes = li.loadPuzzleSetRes;

    // The column count is taken from the first map row only.
    columns = puzzleLevel.m_Map[0].Split( delimiters ).Length;
    rows = puzzleLevel.m_Map.Length;

    scoreGoal = li.scoreGoal;

    // m_NoShuffle is a comma-separated coordinate list, and empty entries are skipped.
    noShuffleCRPairs = new List<CRPair>( puzzleLevel.m_NoShuffle.Split(',').Where( c => !string.IsNullOrEmpty( c ) ).Select( c => new CRPair( c ) ) );

    pieceSets = new Dictionary<string, PieceSetData>();
    pieceInserts = new List<PieceInsert>();
    addOnTrackers = new List<AddonTracker>();
    foreach (var item in puzzleLevel.m_PieceAddOns)
    {
      addOnTrackers.Add( new AddonTracker( item ) );
    }

    int numTypes = Enum.GetNames( typeof( PuzzleLevel.ChainBuilder.eTypes ) ).Length;
    chainBuilders = new List<PuzzleLevel.ChainBuilder>( numTypes );
    for ( int i = 0; i < numTypes; ++i )
    {
      chainBuilders.Add( puzzleLevel.m_ChainBuilders.Find( cb => (int)cb.m_Type == i ) );
    }

    // Fillers
    fillerDict = new Dictionary<CRPair, Filler>();
    // The first fill entry becomes the default filler. A coordinate listed by two entries makes
    // Dictionary.Add throw.
    foreach ( FillerData fd in puzzleLevel.m_Fills )
    {
      Filler f = new Filler( fd );
      if ( null == defaultFiller )
      {
        defaultFiller = f;
      }

      foreach ( string id in fd.m_Coordinates )
      {
        fillerDict.Add( new CRPair( id ), f );
      }
    }

    // PieceSets
    mapIDs = new HashSet<string>( puzzleLevel.m_Map.SelectMany( row => row.Split( delimiters ) ).Where( s => !string.IsNullOrEmpty( s ) ) );
    // fillIDs covers the IDs that any coordinate filler or the default filler can produce.
    fillIDs = new HashSet<string>( fillerDict.Values.Add( defaultFiller ).SelectMany( f => f.allPSDs ) );
    collectibleIDs = new HashSet<string>( puzzleLevel.m_Collectibles.SelectMany( c => c.m_Requirements.Select( r => r.m_PieceSetID ) ) );
    allIDs = new HashSet<string>( mapIDs.Concat( fillIDs ).Concat( collectibleIDs ) );
    // Layers run from most general to most specific: game resources, level-set resources, then the
    // level itself.
    var arrSets = new PuzzlePieceSet[][]{puzzleLevelGameRes.m_Sets, puzzleLevelSetRes.m_Sets, puzzleLevel.m_Sets};
    List< Dictionary<string, PuzzlePieceSet>> listSetsPer = new List< Dictionary<string, PuzzlePieceSet>>();
    int nDepth = 0;
    foreach ( PuzzlePieceSet[] arrSetsdepth in arrSets )
    {
      Dictionary<string, PuzzlePieceSet> setsPer= new Dictionary<string, PuzzlePieceSet>();
      listSetsPer.Add( setsPer );
      if ( null != arrSetsdepth )
      {
        foreach ( PuzzlePieceSet pp in arrSetsdepth )
        {
          // Within one layer, a repeated ID keeps the last definition.
          setsPer[pp.m_ID] = pp;
        }
      }
      ++nDepth;
    }

    string[] exclusions = BuildPieceSetExclusions();
    foreach ( string sID in allIDs )
    {
      Stack<PuzzlePieceSet> st = new Stack<PuzzlePieceSet>();
      // Searches from the most specific layer down, and only the first layer that defines the ID
      // is used.
      for ( int nFindDepth = listSetsPer.Count - 1; nFindDepth >= 0; --nFindDepth )
      {
        PuzzlePieceSet pp;
        if ( listSetsPer[nFindDepth].TryGetValue( sID, out pp ) )
        {
          st.Push( pp );
          string sInherit = pp.m_Inherit;
          // Follows the inherit chain. Each inherited set is looked up at the current depth or
          // below, never above, and sets already on the stack are skipped so a cycle ends the
          // chain.
          while ( !string.IsNullOrEmpty( sInherit ) )
          {
            PuzzlePieceSet ppInherit = null;
            // Example: level "A" inherits "B", defined only in the game layer. "A" is pushed from
            // depth 2, the search for "B" drops to depth 0, and the stack ends with "B" on top of
            // "A".
            for ( ; nFindDepth >= 0; --nFindDepth )
            {
              // If inherit is found at this depth and is not one we've already encountered
              if ( listSetsPer[nFindDepth].TryGetValue( sInherit, out ppInherit ) && !st.Contains( ppInherit ) )
              {
                break;
              }
            }

            if ( nFindDepth < 0 )
            {
              break;
            }

            st.Push( ppInherit );
            sInherit = ppInherit.m_Inherit;
          }
          
          break;
        }
      }

      // An ID found in no layer still gets a PieceSetData, built from an empty stack.
      pieceSets[sID] = new PieceSetData( st, this, exclusions );      
    }

    // Collectible Manager
    collectibleManager = new CollectibleManager( puzzleLevel.m_Collectibles, this );

    // Dropper
    {
      List<PuzzleLevel.CollectibleRequirement> lcr = puzzleLevel.m_Collectibles;
      // The level counts as a dropper when its first collectible requirement is of type Dropper.
      isDropper = 0 < lcr.Count && lcr[0].m_Type == PuzzleLevel.CollectibleRequirement.CTypes.Dropper;
    }
    
    // Collectible Insert
    m_nCollectibleInsertCountdown = 0 >= puzzleLevel.m_CollectibleAddInterval ? int.MaxValue : puzzleLevel.m_CollectibleAddInterval;

    BuildTags();
    CalcMicroEventsGoal();
  }

  public System.Collections.Generic.List<AddonTracker> addOnTrackers { get; private set; }
  /// <summary>
  /// Matches on mod type and parameter. An unmatched mod gets a fresh tracker that is not stored,
  /// so its counts are not shared between calls.
  /// </summary>
  public AddonTracker GetAOT( PuzzlePieceSet.WeightedPieceMod wpm )
  {
    foreach ( AddonTracker aot in addOnTrackers )
    {
      if ( aot.wpm.m_ModType == wpm.m_ModType && aot.wpm.m_Parameter == wpm.m_Parameter )
      {
        return aot;
      }
    }
    return new AddonTracker( wpm );
  }

  /// <summary>
  /// Counts how many pieces carry one add-on now and over the whole puzzle, against limits that
  /// default to 9999.
  /// </summary>
  public class AddonTracker
  {
    public AddonTracker()
    {
      maxOnBoard = 9999;
      maxForPuzzle = 9999;
    }

    /// <summary>
    /// Only positive limits replace the defaults; zero or negative values keep 9999.
    /// </summary>
    public AddonTracker( PuzzleLevel.WeightedPieceModLimited wpml ) : this( (PuzzlePieceSet.WeightedPieceMod)wpml )
    {
      if ( null != wpml )
      {
        if ( 0 < wpml.m_MaxOnBoard )
        {
          maxOnBoard = wpml.m_MaxOnBoard;
        }
        if ( 0 < wpml.m_MaxForPuzzle )
        {
          maxForPuzzle = wpml.m_MaxForPuzzle;
        }
      }
    }

    public AddonTracker( PuzzlePieceSet.WeightedPieceMod wpm ) : this()
    {      
      this.wpm = wpm;
    }

    public PuzzlePieceSet.WeightedPieceMod wpm { get; private set; }
    /// <summary>
    /// Looks up the add-on's definition in the game resources by mod type index, through the
    /// current puzzle.
    /// </summary>
    public PuzzlePieceMod ppm { get { return Puzzle.get.puzzleLevelData.puzzleLevelGameRes.m_PieceAddOns[(int)wpm.m_ModType]; } }

    public int onboard { get; private set; }
    public int total { get; private set; }

    public int maxOnBoard { get; private set; }
    public int maxForPuzzle { get; private set; }

    public bool canAdd { get { return ( onboard < maxOnBoard ) && ( total < maxForPuzzle ); } }
    /// <summary>
    /// Adding raises both counts, while removal lowers only the on-board count, so total keeps
    /// every add ever made.
    /// </summary>
    public void InUse( bool bInUse )
    {
      if ( bInUse )
      {
        ++onboard;
        ++total;
      }
      else
      {
        --onboard;
      }
    }

 
  }
    
  /// <summary>
  /// The piece set's own add-ons are rolled first, then the level-wide trackers, each with a 0-100
  /// roll reduced by the percentage of each tracker that can still add. Example: percentages 30 and
  /// 20 with a roll of 40 leave 10 and then -10, so the second wins; rolls at or above the sum pick
  /// nothing.
  /// </summary>
  public AddonTracker GetAddOn( PuzzlePiece ppPrefab, PieceSetData psd )
  {
    if ( null == ppPrefab )
    {
       return null;
    }

    if (psd.modAddOn != null)
    {
      float fRand = UnityEngine.Random.Range(0.0f, 100.0f);
      foreach (var item in psd.modAddOn)
      {
        if (item.aot.canAdd)
        {
          fRand -= item.wpm.m_Percentage;
          if (fRand < 0.0f)
          {
            // A winner whose spawning is disabled in the post round is passed over during it; the
            // roll stays negative, so the next tracker that can add is returned.
            if (!item.aot.ppm.m_PostRoundSpawnDisabled || !Puzzle.get.isPostRound)
              return item.aot;
          }
        }
      }
    }

    // Don't add addons to non-matchable pieces
    if ( !ppPrefab.IsMatchingType )
    {
      // This check comes after the piece-set add-ons, so only the level-wide trackers are withheld
      // from non-matching pieces.
      return null;
    }

    if ( 0 < addOnTrackers.Count )
    {
      float fRand = UnityEngine.Random.Range( 0.0f, 100f );
      foreach ( AddonTracker aot in addOnTrackers )
      {
        if ( aot.canAdd )
        {
          fRand -= aot.wpm.m_Percentage;
          if ( fRand <= 0.0f )
          {
            return aot;
          }
        }
      }
    }

    return null;
  }

  /// <summary>
  /// A comma-separated, de-duplicated summary of level features, built once by the constructor.
  /// </summary>
  public string tags { get; private set; }

  void BuildTags()
  {
    var tagSet = new HashSet<string>();

    // Objective
    tagSet.Add( "OBJ_" + ( collectibleType == PuzzleLevel.CollectibleRequirement.CTypes.None ? "Score" : collectibleType.ToString() ) );

    // Assistance style
    tagSet.Add( "AS_" + puzzleLevel.m_AssistanceStyle );

    // Piece Deck Multiples
    tagSet.Add( "PSDM_" + puzzleLevel.m_PieceSequencerDeckMultiples );

    // Scoring style
    if ( isTimed )
    {
      // Objective, assistance style and deck multiple tags are always added first; for example, a
      // round without collectibles gets "OBJ_Score".
      tagSet.Add( "Timed" );
    }

    // IceBlock(s)
    if ( puzzleLevel.m_IceBlocks.Count > 0 )
    {
      tagSet.Add( "IceBlock" );
    }

    // Transports
    foreach ( Transport.eTypes ttype in new HashSet<Transport.eTypes>( puzzleLevel.m_Transports.Select( t => t.m_Type ) ) )
    {
      tagSet.Add( ttype.ToString() );
    }

    // Tutorial
    if ( puzzleLevel.m_FTUESteps.Count > 0 )
    {
      tagSet.Add( "FTUE" );
    }

    // Colors and Addons
    int nMaxColorCount = 0;

    // Map piece sets contribute both their own and their board tags, while fill sets below
    // contribute only their own tags.
    foreach ( string id in mapIDs )
    {
      PieceSetData psd = GetPieceSetData( id );
      if ( psd != null )
      {
        psd.log( true ); // Build tags inside of it
        tagSet.UnionWith( psd.tags );
        tagSet.UnionWith( psd.tagsBoard );
        nMaxColorCount = Mathf.Max( nMaxColorCount, psd.matchingTypes.Count );
      }
    }

    // We have to include the fills as well, as some are only present in there.
    foreach ( string id in fillIDs )
    {
      PieceSetData psd = GetPieceSetData( id );
      if ( psd != null )
      {
        psd.log( false );
        tagSet.UnionWith( psd.tags );

        nMaxColorCount = Mathf.Max( nMaxColorCount, psd.matchingTypes.Count );
      }
    }

    // The color tag holds the largest count of matching types in any single map or fill piece set.
    tagSet.Add( "C_" + nMaxColorCount );

    // Misc Tags
    if ( !string.IsNullOrEmpty( puzzleLevel.m_Tags ) )
    {
      tagSet.UnionWith( puzzleLevel.m_Tags.Split(',') );
    }

    // Clean up


    tags = string.Join( ",", tagSet.Select( s => s.Trim() ).ToArray() );
  }

  public int microEventsGoal { get; private set; }
  /// <summary>
  /// The goal is the sum of lock counts for lock rounds, the sum of all sub-requirement counts for
  /// other collectible rounds, and the score goal otherwise.
  /// </summary>
  void CalcMicroEventsGoal()
  {
    microEventsGoal = 0;
    if ( isCollectibleRound )
    {
      switch ( collectibleType )
      {
      case PuzzleLevel.CollectibleRequirement.CTypes.Lock:
        // All locks
        foreach ( PieceSetData psd in puzzleLevel.m_Map.SelectMany( row => row.Split( delimiters ) ).Select( id => GetPieceSetData( id ) ).Where( psd => null != psd ) )
        {
          // Each map cell counts separately, so a piece set used in three cells adds its lock
          // count three times; unknown or empty cells give null and are skipped.
          microEventsGoal += psd.pieceSetBase.m_BoardMods.m_Lock;
        }
        break;
      default:
        {
          foreach ( Collectible c in collectibleManager.collectibles )
          {
            foreach ( var sr in c.requirement.m_Requirements )
            {
              microEventsGoal += sr.m_Count;
            }
          }
        }
        break;
      }
    }
    else
    {
      microEventsGoal = scoreGoal;
    }
  }
  /// <summary>
  /// Mirrors CalcMicroEventsGoal. It reads lock hits, finished sub-requirements plus active
  /// collection, or score.
  /// </summary>
  public int microEventsProgress
  {
    get
    {
      int progress = 0;
      if ( isCollectibleRound )
      {
        switch ( collectibleType )
        {
        case PuzzleLevel.CollectibleRequirement.CTypes.Lock:
          progress = Puzzle.get.lockHits;
          break;
        default:
          {
            foreach ( Collectible c in collectibleManager.collectibles )
            {
              int mo = 0;
              // mo stays 0, so mpi equals max(0, mp) for every index. Example: subLevel 3,
              // activeCount 1 and counts [5, 4, 6] give mp = 2, so indices 0 and 1 add 9.
              int mp = c.subLevel - c.activeCount;
              List<PuzzleLevel.CollectibleRequirement.SubRequirement> l_cr = c.requirement.m_Requirements;
              for ( int cri = 0; cri < l_cr.Count; ++cri )
              {
                int moi = l_cr [cri].m_Count; // From Start
                int mpi = Mathf.Max( 0, mp - mo ); // Remaining
                if ( cri < mpi )
                {
                  progress += moi;
                }
              }

              if ( null != c.activeSubs )
              {
                for ( int i = 0; i < c.activeSubs.Count; ++i )
                {
                  progress += c.activeSubs [i].collected;
                }
              }
            }
          }
          break;
        }
      }
      else
      {
        progress = Puzzle.get.progressEvent.score;
      }
      return progress;
    }
  }

  /// <summary>
  /// Example: progress 30 against a goal of 120 gives 0.25; progress past the goal is clamped to 1.
  /// </summary>
  public float percentComplete { get { return Mathf.Clamp01( (float)microEventsProgress / (float)microEventsGoal ); } }
  #endregion
}
