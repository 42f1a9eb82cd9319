/*
 * Modify applies a coin change to a ParseUserData object and Revert undoes it, keeping the current
 * user's coin buckets in step. Before the buckets change, Modify saves the bucket table as a
 * string, and Revert writes that saved copy back. Revert therefore only makes sense after Modify
 * has run on the same instance. Subclasses add their own steps through the protected virtual
 * methods, which run around the coin change.
 */
using UnityEngine;

public abstract class CParseWalletModifier
{
	// Protected properties

	public int m_nTotalPurchaseCents { get; protected set; }

	// Abstract functions

	abstract public bool Modify(ParseUserData oPUD); // apply the modification to the given ParseUserData object
	abstract public void Revert(ParseUserData oPUD); // revert the modification to the given ParseUserData object
}

public class CParseWalletModifierEarn : CParseWalletModifier
{
	// Protected member variables

	protected int m_nCoinsToAdd = 0;
	private string m_sCachedCoinBucketTable;

	// Constructor

	public CParseWalletModifierEarn(int nCoinsToAdd)
	{
		m_nCoinsToAdd = nCoinsToAdd;

		m_sCachedCoinBucketTable = null;
	}

	// CParseWalletModifier overrides

	public override bool Modify(ParseUserData oPUD)
	{
		oPUD.Increment("Coins", m_nCoinsToAdd);

		// A zero or negative amount still changes Coins above but skips the snapshot and
		// ModifyInternal, so the cache stays null and Revert leaves the buckets alone.
		if (m_nCoinsToAdd > 0)
		{
			m_sCachedCoinBucketTable = zCurrentUser.instance.GetCoinBucketsAsString();

			ModifyInternal(oPUD);
		}

		return true;
	}

	public override void Revert(ParseUserData oPUD)
	{
		oPUD.Increment("Coins", -m_nCoinsToAdd);

		if(m_sCachedCoinBucketTable != null)
		{
			zCurrentUser.instance.SetCoinBucketsFromString(m_sCachedCoinBucketTable);
		}

		RevertInternal(oPUD);
	}

	// Protected functions

	protected virtual void ModifyInternal(ParseUserData oPUD) {}
	protected virtual void RevertInternal(ParseUserData oPUD) {}
}

public class CParseWalletModifierEarnFromGrind : CParseWalletModifierEarn
{
	// Constructor

	public CParseWalletModifierEarnFromGrind(int nTotalCoinsToAdd) : base(nTotalCoinsToAdd) {}

	// CParseWalletModifierEarn overrides

	protected override void ModifyInternal(ParseUserData oPUD)
	{
		string sCoinBucketKey = zFriendFlixUser.CalcCoinBucketKey("Grind", 0.0f);
		zCurrentUser.instance.EarnCoins(m_nCoinsToAdd, sCoinBucketKey);

		// force this to be 0, since we aren't buying them in exchange for real money
		m_nTotalPurchaseCents = 0;
	}
}

public class CParseWalletModifierSpend : CParseWalletModifier
{
	// Protected properties

	protected int m_nCoinsToRemove { get; private set; }

	// Protected member variables
	protected bool m_bFailedBecauseOfInsufficientFunds = false;
	protected string m_sCachedCoinBucketTable;

	// Constructor

	public CParseWalletModifierSpend(int nCoinsToRemove)
	{
		m_nCoinsToRemove = nCoinsToRemove;
		m_nTotalPurchaseCents = 0;

		m_sCachedCoinBucketTable = null;
	}

	// CParseWalletModifier overrides

	public override bool Modify(ParseUserData oPUD)
	{
		int nCoins = 0;
		if (oPUD.TryGetInt("Coins", out nCoins) == true)
		{
			// For example, with 50 Coins, removing 30 leaves 20 and returns true. Removing 60 sets
			// the insufficient-funds flag and returns false with nothing changed. A missing Coins
			// key also returns false, but does not set the flag.
			if (nCoins >= m_nCoinsToRemove)
			{
				PreModifyInternal(oPUD);

				oPUD.Increment("Coins", -m_nCoinsToRemove);

				if (m_nCoinsToRemove > 0)
				{
					// The snapshot is taken before SpendCoins alters the buckets, so Revert can
					// restore them exactly.
					m_sCachedCoinBucketTable = zCurrentUser.instance.GetCoinBucketsAsString();

					m_nTotalPurchaseCents = zCurrentUser.instance.SpendCoins(m_nCoinsToRemove);
				}

				ModifyInternal(oPUD);

				return true;
			}
			else
			{
				m_bFailedBecauseOfInsufficientFunds = true;
			}
		}

		return false;
	}

	public override void Revert(ParseUserData oPUD)
	{
		// PreRevertInternal runs before the coins and buckets are restored, mirroring
		// PreModifyInternal running before the deduction.
		PreRevertInternal(oPUD);

		oPUD.Increment("Coins", m_nCoinsToRemove);

		if (!string.IsNullOrEmpty(m_sCachedCoinBucketTable))
		{
			zCurrentUser.instance.SetCoinBucketsFromString(m_sCachedCoinBucketTable);
		}

		RevertInternal(oPUD);
	}

	// Public functions

	public bool FailedBecauseOfInsufficientFunds() { return m_bFailedBecauseOfInsufficientFunds; }

	// Protected functions

	protected virtual void PreModifyInternal(ParseUserData oPUD) { }
	protected virtual void ModifyInternal(ParseUserData oPUD) { }
	protected virtual void PreRevertInternal(ParseUserData oPUD) { }
	protected virtual void RevertInternal(ParseUserData oPUD) { }
}
