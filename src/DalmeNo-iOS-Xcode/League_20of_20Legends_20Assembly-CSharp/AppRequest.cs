/*
 * Parses a JSON app request into an AppRequest that holds the message, creation time, sender, gift
 * type and quantity. It keeps the raw text so that toJSON returns it unchanged. Accepting a gift
 * calls zFriendFlixUser.acceptGift, then onAcceptGift marks the request accepted, handles
 * unlock-level-set gifts and raises GiftAcceptedEvent. fromJSON has to run before acceptGift, or
 * the gift type and quantity keep their initial values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class GiftAcceptedEvent : ZGameEvent
{
	public AppRequest m_Request = null;

	public GiftAcceptedEvent( AppRequest request )
	{
		m_Request = request;
	}
}

public class AppRequest
{
	public zFriendFlixUser.GiftTypes m_GiftType;
	public string m_Msg = string.Empty;
	public bool m_IsRequest = false;
	/// <summary>
	/// Stays -1 when fromJSON finds no known gift key in the "data" object.
	/// </summary>
	public int m_Quantity = -1;
	public zUser m_From = null;

	/// <summary>
	/// Once set, both acceptGift and onAcceptGift do nothing, so each request is accepted at most
	/// once.
	/// </summary>
	private bool m_Accepted = false;

	public DateTime m_Created = new DateTime();

	public string m_RawData = string.Empty;

	public AppRequest()
	{
	}

	public void acceptGift()
	{
		if ( !m_Accepted )
		{
			zFriendFlixUser.acceptGift(m_GiftType, m_Quantity, false /* auto expand */, null /* expanded accounts */, 0 /* num expanded */);
			onAcceptGift(true);
		}
	}

	public IEnumerator tryAcceptGiftAsync(zFriendFlixUser.CAsyncOperationResult oResult)
	{
		yield break;
	}

	void onAcceptGift( bool bAccepted )
	{
		if ( bAccepted && !m_Accepted )
		{
			m_Accepted = true;
			switch ( m_GiftType )
			{
				case zFriendFlixUser.GiftTypes.unlocklevelset:

					if ( zFriendFlixUser.acceptUnlockLevelSetGift( this ) )
					{
					}
					break;

				default:
					break;
			}

			// Raised only on the first acceptance, after any handling for the gift type.
			ZEventSystem.Raise( new GiftAcceptedEvent( this ) );
		}
	}

	public string toJSON()
	{
		return m_RawData;
	}

	public void fromJSON( string sJSON )
	{
		m_RawData = sJSON;

		Hashtable ht = (Hashtable)ZMiniJSON.Decode( sJSON, ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble );

		if ( ht != null )
		{
			m_Msg = (string)ht["message"];
			// If the date fails to parse, TryParseExact sets m_Created to default(DateTime).
			DateTime.TryParseExact( (string)ht["date"], FBUtil.GetDateFormat(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out m_Created );

			string sFBID = (string)ht["from"];

			string sFromFirstName = string.Empty;
			string sFromFullName = string.Empty;

			// Use the name in our friend list.  It is more reliably formatted we think.
			zFriendFlixFriendDataManager.FriendInfo friend = zFriendFlixFriendDataManager.instance.findFriendFromFacebookID( sFBID );

			if ( friend != null )
			{
				sFromFirstName = friend.FirstName;
				sFromFullName = friend.FullName;
			}
			else if ( ht.ContainsKey("name") )
			{
				sFromFullName = ht["name"] as string;
				if ( sFromFullName != null )
				{
					// A null separator array splits on whitespace, so "Ann Lee" gives the first
					// name "Ann".
					string[] parts = sFromFullName.Split( (char[])null, StringSplitOptions.RemoveEmptyEntries );
					sFromFirstName = ( parts != null && parts.Length >= 1 ) ? parts[0] : string.Empty;
				}
			}

			// The sender is built only when a first name came from the friend list or from the
			// "name" field; otherwise m_From stays null.
			if ( !string.IsNullOrEmpty( sFromFirstName ) )
			{
				m_From = new zUser( zFriendFlixUser.getUniqueFacebookUserName( sFBID ), null );
				m_From.setString( zUser.data.FacebookId, sFBID, UserDataStore.LocalAndServer );
				m_From.setString( zUser.data.FirstName, sFromFirstName, UserDataStore.LocalAndServer );
				m_From.setString( zUser.data.FullName, sFromFullName, UserDataStore.LocalAndServer );
				m_From.setBool( zUser.data.HasAppInstalled, true, UserDataStore.LocalAndServer );
			}

			if ( ht.ContainsKey( "data" ) )
			{
				Hashtable htData = (Hashtable)ht["data"];

				bool bFoundGiftType = false;
				// The first gift type, in the order Enum.GetValues returns, whose key appears in
				// the data wins.
				foreach ( zFriendFlixUser.GiftTypes kGiftType in ( zFriendFlixUser.GiftTypes [] )Enum.GetValues( typeof( zFriendFlixUser.GiftTypes ) ) )
				{
					if ( htData.ContainsKey( zFriendFlixUser.getKeyForGiftType( kGiftType ) ) )
					{
						m_GiftType = kGiftType;
						bFoundGiftType = true;
						break;
					}
				}

				if ( bFoundGiftType )
				{
					m_Quantity = zUser.getInt( htData[zFriendFlixUser.getKeyForGiftType( m_GiftType )] );
				}

				// Without an "isrequest" key, m_IsRequest keeps its previous value, false for a
				// new request.
				if ( htData.ContainsKey( "isrequest" ) )
				{
					m_IsRequest = (bool)htData["isrequest"];
				}
			}
		}
	}
}
