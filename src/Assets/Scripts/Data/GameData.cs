/*
 * Fetches game tables from a Parse-backed service and keeps the last good copy in static state.
 * crFetch runs as a coroutine: it registers FetchGameDataCallback, queues a fetch passing the last
 * update time, and polls each frame until the callback clears the fetching flag. On success it
 * fills a fresh dictionary, swaps it in and raises GameDataEvent; otherwise earlier data stays.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class zGameData {
	public enum eTables {
		GameConfig,
		Qualifications,
		Credits
	}

	static object						m_pLock				= new object();
	static bool							ms_bFetchingGameData= false;
	static ZParseObject					ms_oParseData		= null;
	static string						ms_sFetchGameDataError= null;
	/// <summary>
	/// Live data, replaced whole only after every table is read, so readers never see a half-filled
	/// set.
	/// </summary>
	static Dictionary<eTables,string>	m_pData				= null;
	/// <summary>
	/// Non-null while a fetch runs, which makes it the guard against overlapping fetches.
	/// </summary>
	static Dictionary<eTables,string>	m_pLoadingData		= null;

	////
	//
	// MARK: Statics
	//
	public static DateTime	updateDateTime	{ get; private set; }
	public static bool		hasData			{ get { return m_pData != null; } }
	public static bool		lastSyncSucceeded{ get; set; }

	////
	//
	// Game Data
	//
	public static string GetGameData( eTables table ) { string value; if ( m_pData != null && m_pData.TryGetValue( table, out value ) ) { return value; } return null; }

	////
	//
	// Coroutines
	//
	public static IEnumerator crFetch() {
		lock ( m_pLock ) {
			// A second call during a fetch ends at once instead of queueing another request.
			if ( m_pLoadingData != null ) { yield break; }
			m_pLoadingData			= new Dictionary<eTables, string>();
			ms_bFetchingGameData	= true;
			ms_sFetchGameDataError	= null;

			CParseWrapper.SetFetchGameDataCallback( FetchGameDataCallback );
			CParseWrapper.QueueOperationIfNecessary( CParseWrapper.EOperation.FetchGameData, updateDateTime );
			while ( ms_bFetchingGameData ) {
				yield return null;
			}

			if ( ms_sFetchGameDataError == null ) {
				lastSyncSucceeded	= true;
				ZParseObject oGameData = ms_oParseData;
				if ( oGameData != null ) {
					try {
						foreach ( eTables db in AIUtils.GetEnumValues<eTables>() ) {
							// Each enum member's name is the field key, so renaming a member
							// changes which field is read.
							m_pLoadingData[ db ] = oGameData.GetString( db.ToString() );
						}

						if ( oGameData.UpdatedAt != null ) {
							updateDateTime	= oGameData.UpdatedAt.Value;
						}

						m_pData	= m_pLoadingData;
						ZEventSystem.Raise( new GameDataEvent() );
					}
					catch {
						lastSyncSucceeded	= false;
					}
				}
			}
			else {
				lastSyncSucceeded	= false;
			}
			// Cleared on every outcome so a later crFetch can start.
			m_pLoadingData	= null;
		}
	}

	////
	//
	// MARK: Callbacks
	//
	static void FetchGameDataCallback( ZParseObject oData, string sError ) {
		ms_oParseData			= oData;
		ms_sFetchGameDataError	= sError;
		ms_bFetchingGameData	= false;
	}
}
