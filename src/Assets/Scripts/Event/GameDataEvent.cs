using UnityEngine;

//================================================================================
/*!	Raised through the ZEventSystem when new game data has been loaded */
//================================================================================
public class GameDataEvent : ZGameEvent {

}
