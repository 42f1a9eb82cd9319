/*
 * Builds the out-of-moves or out-of-time screen shown when a puzzle level ends unfinished, and
 * offers paid extra moves or time. Awake reads the level and progress data, sets the explanation,
 * the collectible icons, the title and which buy-button group is visible. It also picks an
 * animation for the encouragement character and builds that character. Start then reads that
 * choice, fills in the price and quantity, shows the sale button when a cost override undercuts
 * the base cost, starts the character animation and reports the offer to analytics. The quit and
 * play-on handlers report the player's answer, and coin-store events hide or restore parts of this
 * screen while the bank is open.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIOutOfMoves : MonoBehaviour
{
	public bool m_HackShowTimeText = true;

	const string m_IAPIdentifier = "com.ixrotix.buymoremoves";

	public GameObject m_NoMoves;

	public GameObject m_EndGameButton;

	public UICollectible m_CollectiblePrefab;

	public Transform[] m_CollectibleLocators;

	public UILabel m_Title;

	public GameObject m_ExplanationCloseGroup;

	public GameObject m_ExplanationNotCloseGroup;

	public UILabel m_ExplanationTextClose;

	public UILabel m_ExplanationTextNotClose;

	public GameObject m_EncourageCharMarker;
	public GameObject m_NoCharAnimBadStuff;
	public GameObject m_NoCharAnimPlayOn;
	public List<GameObject> m_HackHideForBankScreen;
	public MeshRenderer m_HackTitleMesh;

	[System.Serializable]
	public class ButtonGroup
	{
		public GameObject m_GameObject;
		public GameObject m_UIBuyButton;
		[System.Serializable]
		public class ButtonData
		{
			public GameObject m_GameObject;
			public UILabel m_CostLabel;
			public UILabel m_OldCostLabel;
			public UILabel m_QuantityLabel;
		}
		public ButtonData m_BuyButtonNormal;
		public ButtonData m_BuyButtonSale;

		/// <summary>
		/// Writes the same three texts into both the normal and the sale form, so switching between
		/// them later always shows matching values.
		/// </summary>
		public void SetCostAndQuantity(string sCost, string sOldCost, string sQuantity)
		{
			SetCostAndQuantity(m_BuyButtonNormal, sCost, sOldCost, sQuantity);
			SetCostAndQuantity(m_BuyButtonSale, sCost, sOldCost, sQuantity);
		}
		private void SetCostAndQuantity(ButtonData oButtonData, string sCost, string sOldCost, string sQuantity)
		{
			if (oButtonData != null)
			{
				UIGlobal.setLabelTextSafe(oButtonData.m_CostLabel, sCost);
				UIGlobal.setLabelTextSafe(oButtonData.m_OldCostLabel, sOldCost);
				UIGlobal.setLabelTextSafe(oButtonData.m_QuantityLabel, sQuantity);
			}
		}

		/// <summary>
		/// Only the shared buy button is disabled; the two label sets are left alone.
		/// </summary>
		public void DisableButtons()
		{
			if (m_UIBuyButton != null)
			{
				UIGlobal.setButtonEnabledSafe(m_UIBuyButton.GetComponent<UIButton>(), false);
			}
		}
	}

	public ButtonGroup m_BuyMovesButtonGroup;
	public ButtonGroup m_BuyTimeButtonGroup;

	/// <summary>
	/// Whichever of the two groups matches the level type, chosen in Awake and used by Start and
	/// ShowSaleButtons.
	/// </summary>
	private ButtonGroup m_ButtonGroup;
	private ButtonGroup.ButtonData m_ButtonData;

	private string m_CoinProductID = "moremoves";

	/// <summary>
	/// Stays true if either explanation group is unassigned; otherwise Awake sets it from
	/// CalcExplanation, and it gates whether a character can be shown.
	/// </summary>
	private bool m_bCanShowCharacter = true;

	void Awake()
	{
		// CalcExplanation must run before CalcEncourageCharacterType at the end of this method,
		// because its closeness result decides m_bCanShowCharacter.
		bool bIsCloseToObjective = false;
		if ((m_ExplanationCloseGroup != null) && (m_ExplanationNotCloseGroup != null))
		{
			string sExplanation = CalcExplanation(out bIsCloseToObjective);
			if (bIsCloseToObjective == true)
			{
				m_bCanShowCharacter = true;
				m_ExplanationCloseGroup.SetActive(true);
				m_ExplanationNotCloseGroup.SetActive(false);
				m_ExplanationTextClose.text = sExplanation;
			}
			else
			{
				m_bCanShowCharacter = false;
				m_ExplanationNotCloseGroup.SetActive(true);
				m_ExplanationCloseGroup.SetActive(false);
				m_ExplanationTextNotClose.text = sExplanation;
			}
		}

		PuzzleLevelData oPuzzleLevelData = Puzzle.get.puzzleLevelData;
		PuzzleProgressEvent oProgressEvent = Puzzle.get.progressEvent;

		List<Collectible> collectibles = oPuzzleLevelData.collectibleManager.collectibles;
		int index = 0;
		// Each collectible takes the next locator in order, so the locator array needs at least as
		// many entries as the level has collectibles.
		foreach (Collectible c in collectibles)
		{
			GameObject go = Prefabber.Build(m_CollectiblePrefab.gameObject, m_CollectibleLocators[index++], true);
			UICollectible uiCollectible = go.GetComponent<UICollectible>();
			uiCollectible.Setup(c, true);
		}

		bool bIsTimed = oPuzzleLevelData.isTimed;
		bool bNoPossibleFail = oProgressEvent.noPossibleFail;
		bool bCollectiblesAchieved = oProgressEvent.collectiblesAchieved;
		// Buying is allowed unless the board has no possible fail, or this is a collectible round
		// whose collectibles are already achieved.
		bool bCanBuyMore = !bNoPossibleFail && (!oPuzzleLevelData.isCollectibleRound || !bCollectiblesAchieved);

		// Only the group for the current level type is shown; the other is hidden.
		m_ButtonGroup = bIsTimed ? m_BuyTimeButtonGroup : m_BuyMovesButtonGroup;
		if (m_BuyTimeButtonGroup != null)
		{
			UIGlobal.setActiveSafe(m_BuyTimeButtonGroup.m_GameObject, bIsTimed);
		}
		if (m_BuyMovesButtonGroup != null)
		{
			UIGlobal.setActiveSafe(m_BuyMovesButtonGroup.m_GameObject, !bIsTimed);
		}
		// hide purchase button if can't purchase more.
		if (bCanBuyMore == false)
		{
			if (m_ButtonGroup != null)
			{
				if (m_ButtonGroup.m_BuyButtonNormal != null)
				{
					UIGlobal.setActiveSafe(m_ButtonGroup.m_BuyButtonNormal.m_GameObject, false);
				}
				if (m_ButtonGroup.m_BuyButtonSale != null)
				{
					UIGlobal.setActiveSafe(m_ButtonGroup.m_BuyButtonSale.m_GameObject, false);
				}
			}
		}

		// The no-moves marker shows exactly when the progress event reports no possible fail.
		UIGlobal.setActiveSafe(m_NoMoves, bNoPossibleFail);
		// A close-to-objective title takes priority over the timed and moves titles.
		if (bIsCloseToObjective == true)
		{
			UIGlobal.setLabelTextSafe(m_Title, "#OutOfMoves_Close_Title");
		}
		else if (bIsTimed == true)
		{
			UIGlobal.setLabelTextSafe(m_Title, "#Out_Of_Time");
		}
		else
		{
			UIGlobal.setLabelTextSafe(m_Title, "#Out_Of_Moves");
		}

		// Must be set before CalcEncourageCharacterType, which forces the Sad animation when it is
		// true.
		m_bNoMorePossibleMoves = bNoPossibleFail;
		CalcEncourageCharacterType();
	}

	/// <summary>
	/// Recomputes the same buy rule as Awake from the current puzzle state rather than keeping a
	/// stored copy.
	/// </summary>
	bool CanBuyMore()
	{
		PuzzleLevelData oPuzzleLevelData = Puzzle.get.puzzleLevelData;
		PuzzleProgressEvent oProgressEvent = Puzzle.get.progressEvent;
		bool bNoPossibleFail = oProgressEvent.noPossibleFail;
		bool bCollectiblesAchieved = oProgressEvent.collectiblesAchieved;
		bool bCanBuyMore = !bNoPossibleFail && (!oPuzzleLevelData.isCollectibleRound || !bCollectiblesAchieved); 
		return bCanBuyMore;
	}

	/// <summary>
	/// Shows either the sale or the normal buy form, and neither when buying is not allowed;
	/// nothing changes unless the sale form and its object are assigned.
	/// </summary>
	void ShowSaleButtons(bool bShowSale)
	{
		// Show normal buy button if can buy more but no sale available.
		bool bCanBuyMore = CanBuyMore();
		if (m_ButtonGroup != null)
		{
			if (m_ButtonGroup.m_BuyButtonSale != null)
			{
				if (m_ButtonGroup.m_BuyButtonSale.m_GameObject != null)
				{
					if (m_ButtonGroup.m_BuyButtonNormal != null)
					{
						UIGlobal.setActiveSafe(m_ButtonGroup.m_BuyButtonNormal.m_GameObject, (bShowSale == false) && (bCanBuyMore));
					}

					if (m_ButtonGroup.m_BuyButtonSale != null)
					{
						UIGlobal.setActiveSafe(m_ButtonGroup.m_BuyButtonSale.m_GameObject, (bShowSale == true) && (bCanBuyMore));
					}
				}
			}
		}
	}

	void Start()
	{
		// Picks the coin product by level type; m_ButtonGroup was chosen by the same isTimed flag
		// in Awake, so the price matches the visible group.
		m_CoinProductID = Puzzle.get.puzzleLevelData.isTimed ? "moretime" : "moremoves";
		CoinPurchaseProduct product = CoinPurchaseProducts.instance.getProduct(m_CoinProductID);
		if (product != null)
		{
			int product_cost = product.Cost;

			// Hack, so score gets to override this
			if ((Puzzle.get == null) || (Puzzle.get.OutOfMovesCostOverride.HasValue))
			{
				product_cost = Puzzle.get.OutOfMovesCostOverride.Value;
			}

			// For example, a base cost of 10 and an override of 7 give cost "7" and old cost "10";
			// a quantity of 5 becomes "+5", followed by the localized seconds word on timed
			// levels.
			if (m_ButtonGroup != null)
			{
				string sCost = product_cost.ToString();
				string sOldCost = product.Cost.ToString();
				string sQuantity = "+" + product.Quantity.ToString();
				if (Puzzle.get.puzzleLevelData.isTimed)
				{
					if (m_HackShowTimeText)
						sQuantity += " " + Localization.Get("#MyKitchen_Secs");
				}
				m_ButtonGroup.SetCostAndQuantity(sCost, sOldCost, sQuantity);
			}


			// A sale is shown only when the effective cost is below the base cost, as in the 7
			// against 10 example; otherwise the normal form set up in Awake stays.
			if (product_cost < product.Cost)
			{
				ShowSaleButtons(true);
			}
		}

		// m_eEncourageAnim and the animator were set in Awake, so Awake must have run before this.
		if (m_EncourageCharAnimator != null)
		{
			string sEncourageAnimParam = string.Empty;
			switch (m_eEncourageAnim)
			{
				case EncourageAnim.Sad:
					sEncourageAnimParam = "OutOfMoves_Sad";
					break;
				case EncourageAnim.Energetic:
					sEncourageAnimParam = "OutOfMoves_Energetic";
					m_EncourageCharAnimator.SetInteger("StarLevel", 3);
					break;
				case EncourageAnim.Urge:
					sEncourageAnimParam = "OutOfMoves_Urge";
					break;
			}
			// Each chosen animation fires the shared OutOfMoves trigger and sets its own bool;
			// with no choice the animator is left untouched.
			if (sEncourageAnimParam != string.Empty)
			{
				m_EncourageCharAnimator.SetTrigger("OutOfMoves");
				m_EncourageCharAnimator.SetBool(sEncourageAnimParam, true);
			}
		}


		if (ShouldPresentAnalyticsOffer())
		{
			Analytics.Offer(GetAnalyticsOfferID(), Analytics.eAMOfferAction.presented);
		}

		// The no-character layout is selected when no animation was chosen; an empty type is set
		// otherwise.
		ToggleForType toggle = this.GetComponent<ToggleForType>();
		if (toggle != null)
		{
			if (EncourageAnim.None == m_eEncourageAnim)
			{
				toggle.SetSpecifiedType("NoCharAnim");
			}
			else
			{
				toggle.SetSpecifiedType("");		// fix the object if it was left by another screen
			}
		}

	}

	/// <summary>
	/// When no more moves are possible, the presented, declined and accepted analytics events are
	/// all skipped, so each offer is reported either completely or not at all.
	/// </summary>
	public bool ShouldPresentAnalyticsOffer()
	{
		return !m_bNoMorePossibleMoves;
	}

	/// <summary>
	/// Yields for example "OutOfMoves_None" with no character, or "OutOfMoves_Sad_Chef" or
	/// "OutOfMoves_Urge_Friend", with the suffix chosen by m_bUsingFriend.
	/// </summary>
	public string GetAnalyticsOfferID()
	{
		string sOfferID = "OutOfMoves_" + m_eEncourageAnim.ToString();
		if (EncourageAnim.None != m_eEncourageAnim)
		{
			if (m_bUsingFriend)
			{
				sOfferID += "_Friend";
			}
			else
			{
				sOfferID += "_Chef";
			}
		}
		return sOfferID;
	}

	[System.Serializable]
	public class EncourageAnimAttachments
	{
		public EncourageAnim m_Anim;
		public Body.Attachment m_Attachment;
	}
	public List<EncourageAnimAttachments> m_EncourageAnimAttachments;

	public enum EncourageAnim
	{
		None,
		Sad,
		Energetic,
		Urge,
		Count,
	}

	private Animator m_EncourageCharAnimator = null;
	private Renderer[] m_EncourageCharRenderers = null;
	private EncourageAnim m_eEncourageAnim = EncourageAnim.None;
	private bool m_bUsingFriend = false;
	private bool m_bNoMorePossibleMoves = false;

	/// <summary>
	/// Chooses one of Sad, Energetic or Urge at random (Random.Range with int bounds excludes the
	/// upper bound, so indices 0 to 2), forcing Sad when no more moves are possible, and leaves
	/// None when the character may not show or no marker is set.
	/// </summary>
	void CalcEncourageCharacterType()
	{
		m_eEncourageAnim = EncourageAnim.None;
		if (m_bCanShowCharacter && m_EncourageCharMarker != null)
		{
			List<EncourageAnim> aEncourageAnim = new List<EncourageAnim>()
			{
				EncourageAnim.Sad,
				EncourageAnim.Energetic,
				EncourageAnim.Urge,
			};
			if (aEncourageAnim.Count > 0)
			{
				int ichoice = UnityEngine.Random.Range(0, aEncourageAnim.Count);
				m_eEncourageAnim = aEncourageAnim[ichoice];
			}
			if (m_bNoMorePossibleMoves)
			{
				m_eEncourageAnim = EncourageAnim.Sad;
			}
		}

		// Every attachment entry matching the chosen animation is added before BuildChef, so the
		// built character includes them.
		if ((m_eEncourageAnim != EncourageAnim.None) && (m_EncourageCharMarker != null))
		{
			ChefBuilder oChefBuilder = m_EncourageCharMarker.GetComponentInChildren<ChefBuilder>();
			if (oChefBuilder != null)
			{
				foreach (EncourageAnimAttachments oAttachments in m_EncourageAnimAttachments)
				{
					if (m_eEncourageAnim == oAttachments.m_Anim)
					{
						oChefBuilder.m_Attachments.Add(oAttachments.m_Attachment);
					}
				}

				oChefBuilder.BuildChef(true);
				if (oChefBuilder.chef != null)
				{
					// Both the animator and the event emitter get the same out-of-moves
					// controller, so events fire from the states that Start triggers.
					RuntimeAnimatorController oAnimatorController = FriendBuilder.GetControllerForState(Actor.eParams.OutOfMoves);


					Animator oAnimator = oChefBuilder.chef.gameObject.GetComponent<Animator>();
					if (oAnimator != null)
					{
						oAnimator.runtimeAnimatorController = oAnimatorController;
						m_EncourageCharAnimator = oAnimator;
					}
					MecanimEventEmitter oMecanimEventEmitter = oChefBuilder.chef.gameObject.GetComponent<MecanimEventEmitter>();
					if (oMecanimEventEmitter != null)
					{
						oMecanimEventEmitter.animatorController = oAnimatorController;
					}
					// These renderers are cached so the coin-store handlers can hide and restore
					// the character.
					m_EncourageCharRenderers = oChefBuilder.chef.gameObject.GetComponentsInChildren<Renderer>();
				}
			}
		}
	}

	private void DisableButtons()
	{
		if (m_ButtonGroup != null)
		{
			m_ButtonGroup.DisableButtons();
		}
		if (m_EndGameButton != null)
		{
			UIGlobal.setButtonEnabledSafe(m_EndGameButton.GetComponent<UIButton>(), false);
		}
	}

	/// <summary>
	/// Buttons are disabled first so neither choice can be made again; the quit animation runs only
	/// when a character is shown.
	/// </summary>
	public void DoQuitChoice()
	{
		DisableButtons();

		if (ShouldPresentAnalyticsOffer())
		{
			Analytics.Offer(GetAnalyticsOfferID(), Analytics.eAMOfferAction.declined);
		}

		if (EncourageAnim.None == m_eEncourageAnim)
		{
			return;
		}

		if (m_EncourageCharAnimator != null)
		{
			m_EncourageCharAnimator.SetTrigger("OutOfMoves_Quit");
		}
	}

	/// <summary>
	/// With no character, the play-on objects replace the bad-stuff objects directly; otherwise the
	/// animator plays the continue trigger.
	/// </summary>
	public void DoPlayOnChoice()
	{
		DisableButtons();

		if (ShouldPresentAnalyticsOffer())
		{
			Analytics.Offer(GetAnalyticsOfferID(), Analytics.eAMOfferAction.accepted);
		}

		if (EncourageAnim.None == m_eEncourageAnim)
		{
			UIGlobal.setActiveSafe(m_NoCharAnimBadStuff, false);
			UIGlobal.setActiveSafe(m_NoCharAnimPlayOn, true);
		}
		else if (m_EncourageCharAnimator != null)
		{
			m_EncourageCharAnimator.SetTrigger("OutOfMoves_Continue");
		}
	}

	// CODE FOR COIN BANK

	private ZEventBank m_EventBank = null;
	/// <summary>
	/// The listeners live only while this component is enabled; OnDisable removes them all.
	/// </summary>
	void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent),
			ZEventBank.Listener<ShowCoinStoreEvent>(OnShowCoinStoreEvent),
			ZEventBank.Listener<RequestRemoveCoinStoreEvent>(OnRequestRemoveCoinStoreEvent)
		);
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	private void OnUIMessageEvent(UIMessageEvent e)
	{
	}

	/// <summary>
	/// Hides the listed objects, the title mesh and the character's renderers while the coin store
	/// is open; the remove handler below restores them.
	/// </summary>
	private void OnShowCoinStoreEvent(ShowCoinStoreEvent e)
	{
		if (m_HackHideForBankScreen != null)
		{
			foreach (GameObject go in m_HackHideForBankScreen)
			{
				UIGlobal.setActiveSafe(go, false);
			}
		}

		if (m_HackTitleMesh != null)
		{
			m_HackTitleMesh.enabled = false;
		}

		if (m_EncourageCharRenderers != null)
		{
			foreach (Renderer attachment in m_EncourageCharRenderers)
			{
				attachment.enabled = false;
			}
		}
	}

	private void OnRequestRemoveCoinStoreEvent(RequestRemoveCoinStoreEvent e)
	{
		if (m_HackHideForBankScreen != null)
		{
			foreach (GameObject go in m_HackHideForBankScreen)
			{
				UIGlobal.setActiveSafe(go, true);
			}
		}

		if (m_HackTitleMesh != null)
		{
			m_HackTitleMesh.enabled = true;
		}

		if (m_EncourageCharRenderers != null)
		{
			foreach (Renderer attachment in m_EncourageCharRenderers)
			{
				attachment.enabled = true;
			}
		}
	}

	// CALCULATION

	static public string CalcExplanation(out bool bIsCloseToObjective)
	{
		bIsCloseToObjective = false;
		string sExplanation = string.Empty;

		PuzzleLevelData oPuzzleLevelData = Puzzle.get.puzzleLevelData;
		if (oPuzzleLevelData.isCollectibleRound)
		{
			List<Collectible> collectibles = oPuzzleLevelData.collectibleManager.collectibles;
			if (collectibles == null || collectibles.Count <= 0)
			{
				if (oPuzzleLevelData.isTimed)
				{
					sExplanation = "#Out_Of_Time";
				}
				else
				{
					sExplanation = "#Out_Of_Moves";
				}
			}

			// Sums the remaining count per requirement type, skipping collectibles of type None.
			Dictionary<PuzzleLevel.CollectibleRequirement.CTypes, int> dict = new Dictionary<PuzzleLevel.CollectibleRequirement.CTypes, int>();
			foreach (Collectible c in collectibles)
			{
				PuzzleLevel.CollectibleRequirement.CTypes eType = c.requirement.m_Type;
				if (eType == PuzzleLevel.CollectibleRequirement.CTypes.None)
				{
					continue;
				}
				int iToFill = c.left;
				int iTotal = 0;
				dict.TryGetValue(eType, out iTotal);
				iTotal += iToFill;
				dict[eType] = iTotal;
			}

			PuzzleLevel.CollectibleRequirement.CTypes eType2 = PuzzleLevel.CollectibleRequirement.CTypes.None;
			int iQuantity2 = 0;
			// Picks the type with the smallest positive remaining total; for example Ice 3 and
			// Dropper 5 select Ice with 3, and all-zero totals leave None.
			foreach (KeyValuePair<PuzzleLevel.CollectibleRequirement.CTypes, int> kvp in dict)
			{
				if (kvp.Value <= 0)
				{
					continue;
				}
				if ((kvp.Value < iQuantity2) || (eType2 == PuzzleLevel.CollectibleRequirement.CTypes.None))
				{
					eType2 = kvp.Key;
					iQuantity2 = kvp.Value;
				}
			}

			string sThreshold = null;
			switch (eType2)
			{
				case PuzzleLevel.CollectibleRequirement.CTypes.Dropper:
					sThreshold = "OutOfMovesDropperCloseThreshold";
					break;
				case PuzzleLevel.CollectibleRequirement.CTypes.CustomerOrder:
					sThreshold = "OutOfMovesCustomerCloseThreshold";
					break;
				case PuzzleLevel.CollectibleRequirement.CTypes.Jelly:
					sThreshold = "OutOfMovesIceCloseThreshold";
					break;
				case PuzzleLevel.CollectibleRequirement.CTypes.Lock:
					sThreshold = "OutOfMovesTrayCloseThreshold";
					break;
				case PuzzleLevel.CollectibleRequirement.CTypes.TipsAndJar:
					sThreshold = "OutOfMovesTipJarCloseThreshold";
					break;
				case PuzzleLevel.CollectibleRequirement.CTypes.ChainBooster:
					sThreshold = "OutOfMovesChainCloseThreshold";
					break;
				case PuzzleLevel.CollectibleRequirement.CTypes.SpongeAndPlates:
					sThreshold = "OutOfMovesDishesCloseThreshold";
					break;
				default:
					sThreshold = "OutOfMovesCustomerCloseThreshold";
					break;
			}
			// Config value with a fallback of 1; unknown types and None use the customer
			// threshold.
			int iThreshold = Config.getValue<int>(sThreshold, 1);

			// With a threshold of 2, Ice 1 counts as close and uses the singular object key, while
			// Ice 3 is not close.
			if (iQuantity2 <= iThreshold)
			{
				bIsCloseToObjective = true;
				string sObjectNameLocKey = "#Objective_Object_";
				switch (eType2)
				{
					case PuzzleLevel.CollectibleRequirement.CTypes.Dropper:
						sObjectNameLocKey += "Dropper";
						break;
					case PuzzleLevel.CollectibleRequirement.CTypes.CustomerOrder:
						sObjectNameLocKey += "Customer";
						break;
					case PuzzleLevel.CollectibleRequirement.CTypes.Jelly:
						sObjectNameLocKey += "Ice";
						break;
					case PuzzleLevel.CollectibleRequirement.CTypes.Lock:
						sObjectNameLocKey += "Tray";
						break;
					case PuzzleLevel.CollectibleRequirement.CTypes.TipsAndJar:
						sObjectNameLocKey += "TipJar";
						break;
					case PuzzleLevel.CollectibleRequirement.CTypes.ChainBooster:
						sObjectNameLocKey += "Chain";
						break;
					case PuzzleLevel.CollectibleRequirement.CTypes.SpongeAndPlates:
						sObjectNameLocKey += "Dishes";
						break;
				}
				if (iQuantity2 == 1)
				{
					sObjectNameLocKey += "_Singular";
				}
				else
				{
					sObjectNameLocKey += "_Plural";
				}
				sExplanation = string.Format(Localization.Get("#OutOfMoves_Close_Desc_Generic"), iQuantity2, Localization.Get(sObjectNameLocKey));
			}
			else
			{
				bIsCloseToObjective = false;
				// For None and any unlisted type no case matches, so the explanation stays empty
				// or keeps the out-of-moves or out-of-time key set above.
				switch (eType2)
				{
					case PuzzleLevel.CollectibleRequirement.CTypes.Dropper:
						sExplanation = "#OutOfMoves_Dropper_Desc";
						break;
					case PuzzleLevel.CollectibleRequirement.CTypes.CustomerOrder:
						sExplanation = "#OutOfMoves_Customer_Desc";
						break;
					case PuzzleLevel.CollectibleRequirement.CTypes.Jelly:
						sExplanation = "#OutOfMoves_Ice_Desc";
						break;
					case PuzzleLevel.CollectibleRequirement.CTypes.Lock:
						sExplanation = "#OutOfMoves_Tray_Desc";
						break;
					case PuzzleLevel.CollectibleRequirement.CTypes.TipsAndJar:
						sExplanation = "#OutOfMoves_TipJar_Desc";
						break;
					case PuzzleLevel.CollectibleRequirement.CTypes.ChainBooster:
						sExplanation = "#OutOfMoves_Chain_Desc";
						break;
					case PuzzleLevel.CollectibleRequirement.CTypes.SpongeAndPlates:
						sExplanation = "#OutOfMoves_Dishes_Desc";
						break;
				}
			}
		}
		else
		{
			// For example a goal of 20000 and a score of 16000 give 4000, which is within the
			// default threshold of 5000, so the result is close.
			int iScoreDifference = oPuzzleLevelData.scoreGoal - Puzzle.get.progressEvent.score;
			int iThreshold = Config.getValue<int>("OutOfMovesScoreCloseThreshold", 5000);
			if (iScoreDifference <= iThreshold)
			{
				bIsCloseToObjective = true;
				sExplanation = string.Format(Localization.Get("#OutOfMoves_Score_Close"), iScoreDifference);
				if (iScoreDifference == 1)
				{
					sExplanation = string.Format(Localization.Get("#OutOfMoves_Close_Generic"), iScoreDifference, Localization.Get("#Objective_Object_Score_Singular"));
				}
				else
				{
					sExplanation = string.Format(Localization.Get("#OutOfMoves_Close_Generic"), iScoreDifference, Localization.Get("#Objective_Object_Score_Plural"));
				}
			}
			else
			{
				bIsCloseToObjective = false;
				if (Game.Get.selected.isQuest)
				{
					sExplanation = "#OutOfMoves_Score_Quest_Desc";
				}
				else
				{
					sExplanation = "#OutOfMoves_Score_Desc";
				}
			}
		}

		return sExplanation;
	}
}
