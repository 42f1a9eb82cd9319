/*
 * Runs an outfit shop screen whose selection follows whichever grid slot is centred. On start it
 * reads seven named slot objects under the grid and wraps each displayable outfit in a slot view
 * that builds chef previews for up to two colour variations. Buttons reach the component through
 * UI message events: these equip the selected outfit, switch its variation, open or close the help
 * popup, or start a coin purchase coroutine. The purchase passes a wallet modifier that checks
 * funds, snapshots the owned-outfit values and deducts coins, and that can restore those values on
 * revert. After a successful purchase, heart and coin animations play in sequence and the total
 * panels are refreshed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChefShop : MonoBehaviour
{
	/// <summary>
	/// Shop-side model of one outfit, built either from a ChefShopManager.ChefOutfit record or as
	/// the built-in default. Ownership is stored once and later flipped by the purchase flow, while
	/// Equipped is queried again on every read.
	/// </summary>
	private class ChefShopOutfit
	{
		/// <summary>
		/// Loaded prefabs and tint for one look of an outfit; the variation buttons show Color, and
		/// the previews use the two prefabs.
		/// </summary>
		public class Variation
		{
			/// <summary>
			/// Resources.Load returns null when no asset has that name, and the as cast gives null
			/// for a non-GameObject asset. BuildOutfitSlot hides the whole slot when either prefab
			/// of any variation ends up null.
			/// </summary>
			public Variation(ChefShopManager.ChefOutfit.Variation oVariation)
			{
				OutfitPrefab = Resources.Load(oVariation.m_ChefOutfitPrefabName) as GameObject;
				HatPrefab = Resources.Load(oVariation.m_HatPrefabName) as GameObject;
				Color = oVariation.m_Color;
			}

			/// <summary>
			/// Leaves both prefabs null and Color at its default. CreateDefaultOutfit uses this
			/// form, and that outfit bypasses the null-prefab check in BuildOutfitSlot.
			/// </summary>
			public Variation()
			{
				OutfitPrefab = null;
				HatPrefab = null;
			}

			public GameObject OutfitPrefab
			{
				get;
				private set;
			}

			public GameObject HatPrefab
			{
				get;
				private set;
			}

			public Color Color
			{
				get;
				private set;
			}
		}

		public ChefShopOutfit(ChefShopManager.ChefOutfit oOutfit)
		{
			this.Identifier = oOutfit.m_Identifier;
			this.DisplayName = oOutfit.m_DisplayName;
			// Cost reads 0 when this product is null.
			this.CoinPurchaseProduct = CoinPurchaseProducts.instance.getProduct(oOutfit.m_CoinProductIdentifier);
			this.DailyBonus = oOutfit.DailyBonus;
			this.MaxHearts = oOutfit.MaxHearts;
			// Sampled once here; after a purchase PurchaseOutfitCR sets Owned directly rather than
			// rebuilding the outfit.
			this.Owned = zFriendFlixUser.OwnsChefOutfit(zCurrentUser.instance, this.Identifier);
			this.Variations = new List<Variation>();
			foreach (var oVariation in oOutfit.m_Variations)
			{
				this.Variations.Add(new Variation(oVariation));
			}
		}

		private ChefShopOutfit()
		{
		}

		/// <summary>
		/// The default outfit is owned unconditionally and has no coin product, so Cost is 0. Its
		/// single empty variation keeps the variation buttons hidden, because they need more than
		/// one variation.
		/// </summary>
		public static ChefShopOutfit CreateDefaultOutfit()
		{
			var oOutfit = new ChefShopOutfit();

			oOutfit.Identifier = ChefShopManager.DEFAULT_OUTFIT_IDENTIFIER;
			oOutfit.DisplayName = Localization.Get("#Outfit_Default");
			oOutfit.DailyBonus = 0;
			oOutfit.MaxHearts = 0;
			oOutfit.Owned = true;
			oOutfit.Variations = new List<ChefShopOutfit.Variation>();
			oOutfit.Variations.Add(new ChefShopOutfit.Variation());

			return oOutfit;
		}

		public int Identifier
		{
			get;
			private set;
		}

		public string DisplayName
		{
			get;
			private set;
		}

		public CoinPurchaseProduct CoinPurchaseProduct
		{
			get;
			private set;
		}

		public int DailyBonus
		{
			get;
			private set;
		}

		public int MaxHearts
		{
			get;
			private set;
		}

		public List<Variation> Variations
		{
			get;
			private set;
		}

		public bool Owned
		{
			get;
			set;
		}

		/// <summary>
		/// An identifier of -1 from GetEquippedOutfit means nothing is equipped and is mapped to
		/// the default outfit. The default therefore reads as equipped until another outfit is
		/// chosen.
		/// </summary>
		public bool Equipped
		{
			get
			{
				int nEquippedOutfitIdentifier = -1;
				int nEquippedVariation = -1;
				zFriendFlixUser.GetEquippedOutfit(zCurrentUser.instance, out nEquippedOutfitIdentifier, out nEquippedVariation);

				if (nEquippedOutfitIdentifier == -1)
				{
					nEquippedOutfitIdentifier = ChefShopManager.DEFAULT_OUTFIT_IDENTIFIER;
				}

				return (nEquippedOutfitIdentifier == this.Identifier);
			}
		}

		public int Cost
		{
			get
			{
				if (this.CoinPurchaseProduct != null)
					return this.CoinPurchaseProduct.Cost;
				return 0;
			}
		}
	}

	/// <summary>
	/// Binds one outfit to its grid slot object. It finds the check icon, the particle objects and
	/// the markers "position01" and "position02" under the avatar child, builds a chef preview
	/// under each marker that has a variation, and shows only the selected variation's marker.
	/// </summary>
	private class OutfitSlot
	{
		private int m_SelectedVariationIndex = 0;
		/// <summary>
		/// Two entries, matching the two variation buttons; variations past the second get no
		/// marker.
		/// </summary>
		private GameObject[] m_VariationMarkers = new GameObject[2];
		/// <summary>
		/// Per-marker flag, so RecacheRenderers runs only the first time a marker is shown, while
		/// ForceUpdate runs on every selection.
		/// </summary>
		private bool[] m_CachedRenderers = new bool[2];

		public OutfitSlot(ChefShopOutfit oOutfit, GameObject oSlotObject)
		{
			this.SlotObject = oSlotObject;
			this.Outfit = oOutfit;

			GameObject avatar = GetChildGameObject(oSlotObject, "pf_local_friend_avatar");

			this.CheckIcon = GetChildGameObject(oSlotObject, "check");
			this.OwnedFX = GetChildGameObject(avatar, "owned_fx");
			this.UnlockFX = GetChildGameObject(avatar, "unlock_fx");

			for (int i = 0; i < m_VariationMarkers.Length; i++)
			{
				// i = 0 looks up "position01" and i = 1 looks up "position02".
				m_VariationMarkers[i] = GetChildGameObject(avatar, "position0" + (i + 1));

				if (m_VariationMarkers[i] != null)
				{
					// A marker past the outfit's variation count gets no overrides and no
					// BuildChef call. The default outfit has one variation, so only marker 0 is
					// built, with null prefabs.
					if (this.Outfit.Variations.Count > i)
					{
						ChefBuilder chefBuilder = m_VariationMarkers[i].GetComponentInChildren<ChefBuilder>();
						if (chefBuilder != null)
						{
							chefBuilder.m_ChefOverride = this.Outfit.Variations[i].OutfitPrefab;
							chefBuilder.m_HatOverride = this.Outfit.Variations[i].HatPrefab;
							// Makes the preview show this outfit's prefabs rather than the user's
							// currently equipped look.
							chefBuilder.m_IgnoreEquippedOutfit = true;
							chefBuilder.BuildChef(true);
						}
					}
				}
			}

			int nEquippedOutfitIdentifier = -1;
			int nEquippedVariation = -1;
			zFriendFlixUser.GetEquippedOutfit(zCurrentUser.instance, out nEquippedOutfitIdentifier, out nEquippedVariation);

			// The equipped outfit opens on its equipped variation, and every other outfit opens on
			// the first. Because the setter re-equips an equipped outfit, building the equipped
			// slot writes the values just read back through EquipChefOutfit.
			if (this.Outfit.Identifier == nEquippedOutfitIdentifier)
			{
				this.SelectedVariationIndex = nEquippedVariation;
			}
			else
			{
				this.SelectedVariationIndex = 0;
			}
		}

		public ChefShopOutfit Outfit
		{
			get;
			set;
		}

		public GameObject SlotObject
		{
			get;
			set;
		}

		public GameObject OwnedFX
		{
			get;
			set;
		}

		public GameObject UnlockFX
		{
			get;
			set;
		}

		public GameObject CheckIcon
		{
			get;
			set;
		}

		/// <summary>
		/// Indexes the markers with the selected variation, so the index must be 0 or 1 and that
		/// marker must exist for this to return a builder.
		/// </summary>
		public ChefBuilder chefBuilder
		{
			get
			{
				return m_VariationMarkers[this.SelectedVariationIndex].GetComponentInChildren<ChefBuilder>();
			}
		}

		public int SelectedVariationIndex
		{
			get
			{
				return m_SelectedVariationIndex;
			}

			// Activates only the chosen marker and refreshes its render queue. If this outfit is
			// the equipped one, the new variation is saved as equipped at once; on an unowned or
			// unequipped outfit the choice only changes the preview. The value is not
			// range-checked, and an index outside 0–1 hides both markers.
			set
			{
				m_SelectedVariationIndex = value;

				for (int i = 0; i < m_VariationMarkers.Length; i++)
				{
					if (m_VariationMarkers[i] != null)
					{
						m_VariationMarkers[i].SetActive(i == m_SelectedVariationIndex);

						if (i == m_SelectedVariationIndex)
						{
							RenderQueueOverride renderQueueOverride = m_VariationMarkers[i].GetComponentInParent<RenderQueueOverride>();
							if (renderQueueOverride != null)
							{
								if (!m_CachedRenderers[i])
								{
									m_CachedRenderers[i] = true;
									renderQueueOverride.RecacheRenderers();
								}

								renderQueueOverride.ForceUpdate();
							}
						}
					}
				}

				if (IsEquipped())
				{
					zFriendFlixUser.EquipChefOutfit(zCurrentUser.instance, this.Outfit.Identifier, m_SelectedVariationIndex);
				}
			}
		}

		/// <summary>
		/// Looks up a direct child by name only. It returns null for a null parent or a missing
		/// child, so CheckIcon, OwnedFX and UnlockFX are null when the slot prefab lacks those
		/// children.
		/// </summary>
		private GameObject GetChildGameObject(GameObject oParent, string sChildName)
		{
			if (oParent != null
				&& oParent.transform != null)
			{
				Transform oChild = oParent.transform.FindChild(sChildName);
				if (oChild != null)
					return oChild.gameObject;
			}
			return null;
		}

		/// <summary>
		/// Reads the equipped outfit fresh, so an equip made through EquipOutfit applies to later
		/// variation changes on this slot.
		/// </summary>
		private bool IsEquipped()
		{
			int nEquippedOutfitIdentifier = -1;
			int nEquippedVariation = -1;
			zFriendFlixUser.GetEquippedOutfit(zCurrentUser.instance, out nEquippedOutfitIdentifier, out nEquippedVariation);

			return (this.Outfit.Identifier == nEquippedOutfitIdentifier);
		}
	}

	public GameObject m_ChefPrefab;
	public UICharacterSelectGrid m_Grid;
	public GameObject m_EquipButton;
	public GameObject m_BuyButton;
	public UILabel m_PriceLabel;
	public UILabel m_OutfitNameLabel;
	public UILabel m_OutfitDailyBonusValueLabel;
	public UILabel m_OutfitDailyLabel;
	public UILabel m_OutfitDailyBonusAdditionalValueLabel;
	public UIWidget m_OutfitDailyBonusIcon;
	public UILabel m_OutfitMaxHeartsValueLabel;
	public UIWidget m_OutfitMaxHeartsIcon;
	public GameObject m_OpenLockIcon;
	public GameObject m_TotalInfo;
	public GameObject m_OutfitInfo;
	public GameObject m_CoinGlow;
	public UILabel m_TotalDailyBonusValueLabel;
	public UILabel m_TotalMaxHeartsValueLabel;
	public GameObject m_VariationButton1;
	public GameObject m_VariationButton2;
	public GameObject m_VariationCheckmark1;
	public GameObject m_VariationCheckmark2;
	public GameObject m_OutfitPurchaseFX;
	public GameObject m_OutfitHelpPopupPrefab;
	public GameObject m_HelpButton;

	public GameObject m_AnimHeartPrefab;
	public GameObject m_AnimCoinPrefab;

	public GameObject m_EquipButtonCheck;
	public GameObject m_EquipButtonUse;

	public GameObject m_OriginalPrice;

	public GameObject m_BankButton;

	private GameObject m_CurPopupInstance;
	private bool m_Destroyed;
	private bool m_bCoinStoreShowing;
	private bool m_bGiftConfirmShowing;
	private ZEventBank m_EventBank;
	private static Dictionary<string, int> bss;
	/// <summary>
	/// Holds only the outfits that passed the checks in BuildOutfitSlot, in slot order. Each slot's
	/// UIButtonZ.m_IntData stores its index in this list.
	/// </summary>
	private List<OutfitSlot> m_oOutfits = new List<OutfitSlot>();
	/// <summary>
	/// Stays -1 until the first successful SelectOutfit. The message handlers, showHelp and
	/// UpdateVariationButtons index m_oOutfits with it directly.
	/// </summary>
	private int m_nCurrentSelectedOutfit = -1;
	/// <summary>
	/// Outfit identifier to centre on the next time HackCenterNextFrame runs, which reads it once
	/// and resets it to -1; a negative value centres on the equipped outfit. As a static int it
	/// starts at 0, not -1.
	/// </summary>
	public static int CenteredOutfitOverride { get; set; }
	/// <summary>
	/// Clears the per-outfit labels, fills the totals from the current user, builds the slots and
	/// selects the first kept outfit. It then sets the check icons, forces render-queue updates on
	/// inactive children too, and defers centring to a coroutine.
	/// </summary>
	void Start()
	{
		m_PriceLabel.text = string.Empty;
		m_OutfitNameLabel.text = string.Empty;
		m_OutfitDailyBonusValueLabel.text = string.Empty;
		m_OutfitMaxHeartsValueLabel.text = string.Empty;
		m_OutfitDailyBonusAdditionalValueLabel.text = string.Empty;

		int nDailyCoinBonus = zFriendFlixUser.GetDailyCoinBonus(zCurrentUser.instance);
		int nMaxHearts = zFriendFlixUser.MaxLives;

		m_TotalDailyBonusValueLabel.text = nDailyCoinBonus.ToString();
		m_TotalMaxHeartsValueLabel.text = nMaxHearts.ToString();

		// Slots are looked up by name, Slot1 through Slot7; any name that isn't found is skipped.
		const int nOutfitCount = 7;
		for (int i = 0; i < nOutfitCount; i++)
		{
			BuildOutfitSlot(i);
		}

		// Index 0 is the first outfit kept, not necessarily Slot1. This drives the buy/equip
		// buttons and info labels until a grid reposition moves the selection to the centred slot.
		if (m_oOutfits.Count > 0)
		{
			SelectOutfit(0);
		}

		UpdateSlotIcons();

		RenderQueueOverride[] list = m_Grid.GetComponentsInChildren<RenderQueueOverride>(true);
		for (int i = 0; i < list.Length; i++)
		{
			list[i].ForceUpdate();
		}

		StartCoroutine(HackCenterNextFrame());
	}

	private void BuildOutfitSlot(int nSlotIndex)
	{
		// nSlotIndex 0 looks up "Slot1"; the lookup covers direct children of the grid only.
		Transform oSlot = m_Grid.gameObject.transform.FindChild("Slot" + (nSlotIndex + 1));
		if (oSlot != null)
		{
			GameObject oSlotObject = oSlot.gameObject;
			ChefShopSlot oShopSlot = oSlotObject.GetComponent<ChefShopSlot>();
			if (oShopSlot != null)
			{
				ChefShopOutfit oShopOutfit = null;

				// The name "default" builds the local default outfit; any other name is resolved
				// through ChefShopManager.
				if (oShopSlot.m_ChefShopOutfit == "default")
				{
					oShopOutfit = ChefShopOutfit.CreateDefaultOutfit();
				}
				else
				{
					ChefShopManager.ChefOutfit oChefOutfit = ChefShopManager.Get.GetOutfit(oShopSlot.m_ChefShopOutfit);
					if (oChefOutfit != null && oChefOutfit.m_DisplayInStore)
					{
						oShopOutfit = new ChefShopOutfit(oChefOutfit);

						// One variation missing either prefab rejects the whole outfit, which is
						// then treated like an unknown one.
						foreach (ChefShopOutfit.Variation oVariation in oShopOutfit.Variations)
						{
							if (oVariation.HatPrefab == null || oVariation.OutfitPrefab == null)
							{
								oShopOutfit = null;
								break;
							}
						}
					}
				}

				// A slot with a ChefShopSlot component is deactivated when no outfit survives the
				// checks. A slot without the component keeps its current active state.
				if (oShopOutfit == null)
				{
					oSlotObject.SetActive(false);
				}
				else
				{
					oSlotObject.SetActive(true);
					m_oOutfits.Add(new OutfitSlot(oShopOutfit, oSlotObject));

					UIButtonZ oButtonZ = oSlot.gameObject.GetComponentInChildren<UIButtonZ>();
					// Stores the index in m_oOutfits, so hidden slots leave no gaps; for example,
					// if Slot2 was hidden, Slot3's button gets 1. OnCharacterSelectGridReposition
					// maps the centred slot back to an outfit through this value.
					if (oButtonZ != null)
						oButtonZ.m_IntData = m_oOutfits.Count - 1;
				}
			}
		}
	}

	private IEnumerator HackCenterNextFrame()
	{
		// Everything below runs starting one frame after Start.
		yield return null;

		int nEquippedOutfitIdentifier = -1;
		int nEquippedVariation = -1;
		zFriendFlixUser.GetEquippedOutfit(zCurrentUser.instance, out nEquippedOutfitIdentifier, out nEquippedVariation);

		Transform oCenter = null;

		int nCenteredOutfit = nEquippedOutfitIdentifier;

		if (ChefShop.CenteredOutfitOverride >= 0)
		{
			nCenteredOutfit = ChefShop.CenteredOutfitOverride;
			ChefShop.CenteredOutfitOverride = -1;  // clear it out, only used once
		}

		// Matches on outfit identifier. If no kept outfit matches, for instance because the target
		// slot was hidden, the grid is simply recentred.
		foreach (OutfitSlot oOutfitSlot in m_oOutfits)
		{
			if (oOutfitSlot.Outfit.Identifier == nCenteredOutfit)
			{
				oCenter = oOutfitSlot.SlotObject.transform;
				break;
			}
		}

		if (oCenter != null)
		{
			m_Grid.gameObject.GetComponent<UICenterOnChild>().CenterOn(oCenter);
		}
		else
		{
			m_Grid.gameObject.GetComponent<UICenterOnChild>().Recenter();
		}

		// On the first visit, input is blocked for 20 frames and then the help popup opens. The
		// seen flag is saved only when that point is reached, so a shop disabled during the wait
		// shows the popup again on the next visit.
		if (LocalSaveData.getBool("HasSeenChefShopInfoPopup", false) == false)
		{
			UIGlobal.instance.EnableInput(false);

			const int nWaitFrames = 20;
			int i = 0;
			while (i < nWaitFrames && !m_Destroyed)
			{
				yield return null;
				i++;
			}

			if (!m_Destroyed)
			{
				UIGlobal.instance.EnableInput(true);
				LocalSaveData.setBool("HasSeenChefShopInfoPopup", true);
				LocalSaveData.save();
				showHelp();
			}
		}
	}

	/// <summary>
	/// Disables multi-touch while the shop is enabled and subscribes the handlers through an event
	/// bank. It also hooks grid repositioning, so centring a slot changes the selection.
	/// </summary>
	void OnEnable()
	{
		UIGlobal.instance.m_PrimaryUICamera.allowMultiTouch = false;

		m_EventBank = new ZEventBank(
			ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent),
			ZEventBank.Listener<ResetChefShopOutfitParticlesEvent>(OnResetChefShopOutfitParticlesEvent),
			ZEventBank.Listener<ShowCoinStoreEvent>(OnShowCoinStoreEvent),
			ZEventBank.Listener<HideCoinStoreEvent>(OnHideCoinStoreEvent),
			ZEventBank.Listener<ShowUIIAPGiftConfirmationEvent>(OnShowUIIAPGiftConfirmationEvent)
			);

		if (m_Grid != null)
		{
			m_Grid.onReposition += OnCharacterSelectGridReposition;
		}

		m_Destroyed = false;
	}

	/// <summary>
	/// Undoes OnEnable and sets m_Destroyed, which stops the first-visit wait in
	/// HackCenterNextFrame. An open popup is torn down without its closing animation.
	/// </summary>
	void OnDisable()
	{
		m_EventBank.RemoveAll();
		UIGlobal.instance.m_PrimaryUICamera.allowMultiTouch = true;
		ZEventSystem.RemoveListener<UIMessageEvent>(OnUIMessageEvent);
		ZEventSystem.RemoveListener<ResetChefShopOutfitParticlesEvent>(OnResetChefShopOutfitParticlesEvent);

		if (m_Grid != null)
		{
			m_Grid.onReposition -= OnCharacterSelectGridReposition;
		}

		m_Destroyed = true;

		if (m_CurPopupInstance != null)
		{
			destroyPopup(false);
		}
	}

	/// <summary>
	/// The bank button is enabled only while neither the coin store nor the gift confirmation is
	/// showing; the two flags are combined in UpdateBankButtonEnabled.
	/// </summary>
	void OnShowUIIAPGiftConfirmationEvent(ShowUIIAPGiftConfirmationEvent e)
	{
		m_bGiftConfirmShowing = e.Shown;

		UpdateBankButtonEnabled();
	}

	void OnShowCoinStoreEvent(ShowCoinStoreEvent e)
	{
		m_bCoinStoreShowing = true;

		UpdateBankButtonEnabled();
	}

	void OnHideCoinStoreEvent(HideCoinStoreEvent e)
	{
		m_bCoinStoreShowing = false;

		UpdateBankButtonEnabled();
	}

	void UpdateBankButtonEnabled()
	{
		if (m_BankButton != null)
		{
			UIButton oButton = m_BankButton.GetComponentInChildren<UIButton>();
			UIGlobal.setButtonEnabledSafe(oButton, !m_bCoinStoreShowing && !m_bGiftConfirmShowing);
		}
	}

	/// <summary>
	/// Reads the centre-most slot's stored index and selects that outfit; SelectOutfit ignores a
	/// repeat of the current index.
	/// </summary>
	void OnCharacterSelectGridReposition()
	{
		GameObject oCenterMostChild = m_Grid.GetCenterMostChild();
		if (oCenterMostChild != null)
		{
			UIButtonZ buttonZ = oCenterMostChild.GetComponentInChildren<UIButtonZ>();
			if (buttonZ != null)
			{
				SelectOutfit(buttonZ.m_IntData);
			}
		}
	}

	/// <summary>
	/// Plays the owned particles on the selected slot and stops them on every other slot. Each
	/// slot's OwnedFX needs a ParticleSystem component.
	/// </summary>
	private void OnResetChefShopOutfitParticlesEvent(ResetChefShopOutfitParticlesEvent e)
	{
		for (int i = 0; i < m_oOutfits.Count; ++i)
		{
			if (i == m_nCurrentSelectedOutfit)
				m_oOutfits[i].OwnedFX.GetComponent<ParticleSystem>().Play();
			else
				m_oOutfits[i].OwnedFX.GetComponent<ParticleSystem>().Stop();
		}
	}

	/// <summary>
	/// showPopup returns null while another popup is open, so a second help request does nothing.
	/// Otherwise the popup receives the selected outfit's hearts and bonus and the selected
	/// variation's prefabs.
	/// </summary>
	private void showHelp()
	{
		if (m_OutfitHelpPopupPrefab != null)
		{
			GameObject popupObject = showPopup(m_OutfitHelpPopupPrefab);

			if (popupObject != null)
			{
				ChefShopHelpPopup chefPopup = popupObject.GetComponent<ChefShopHelpPopup>();

				if (chefPopup != null)
				{
					ChefShopOutfit oOutfit = m_oOutfits[m_nCurrentSelectedOutfit].Outfit;

					int nVariation = m_oOutfits[m_nCurrentSelectedOutfit].SelectedVariationIndex;
					ChefShopOutfit.Variation oVariation = oOutfit.Variations[nVariation];

					chefPopup.Setup(oOutfit.MaxHearts, oOutfit.DailyBonus, oVariation.OutfitPrefab, oVariation.HatPrefab);
				}
			}
		}
	}

	/// <summary>
	/// Dispatches on the button's click command. m_IntData is used only by selectOutfitVariation,
	/// as the variation index, and the other commands act on the current selection.
	/// </summary>
	void OnUIMessageEvent(UIMessageEvent e)
	{
		int nDataInt = e.buttonZ.m_IntData;
		switch (e.buttonZ.m_ClickCommand)
		{
			case "equipcharacter":
			{
				EquipOutfit(m_oOutfits[m_nCurrentSelectedOutfit]);
			}
			break;

			case "confirmBuyCharacter":
			{
				// Runs as a coroutine because the purchase call is itself a coroutine; the outcome
				// is handled inside PurchaseOutfitCR.
				StartCoroutine(PurchaseOutfitCR(m_oOutfits[m_nCurrentSelectedOutfit]));
			}
			break;

			case "EditUser":
			break;

			case "selectOutfitVariation":
			{
				m_oOutfits[m_nCurrentSelectedOutfit].SelectedVariationIndex = nDataInt;

				UpdateVariationButtons();
			}
			break;

			case "showHelp":
			{
				showHelp();
			}
			break;

			case "cancelChefShopHelp":
			{
				destroyPopup(true);
			}
			break;

			// The back button first closes an open popup. With no popup open, it requests the map
			// state, but only when no modal dialog is active.
			case "backbutton":
				{
					if (m_CurPopupInstance != null)
					{
						destroyPopup(true);
					}
					else
					{
						if (!UIGlobal.instance.isModalDialogActive())
						{
							ZEventSystem.Raise(new GameRequestStateEvent(Game.eStates.map, Game.eStates.map));
						}
					}
				}
				break;
		}
	}

	/// <summary>
	/// Out-of-range indices are ignored, and reselecting the current index refreshes nothing. The
	/// buttons, prices and labels update only when the selection actually changes.
	/// </summary>
	private void SelectOutfit(int nIndex)
	{
		if (nIndex < 0 || nIndex >= m_oOutfits.Count)
		{
			return;
		}

		if (m_nCurrentSelectedOutfit != nIndex)
		{
			if (m_nCurrentSelectedOutfit >= 0)
			{
				m_oOutfits[m_nCurrentSelectedOutfit].OwnedFX.GetComponent<ParticleSystem>().Stop();
			}

			m_nCurrentSelectedOutfit = nIndex;

			m_oOutfits[m_nCurrentSelectedOutfit].OwnedFX.GetComponent<ParticleSystem>().Play();

			ChefShopOutfit currentSelectedOutfit = m_oOutfits[m_nCurrentSelectedOutfit].Outfit;
			// The default outfit counts as owned regardless of the user's stored outfit list.
			bool bOwnsOutfit = ( currentSelectedOutfit.Identifier == ChefShopManager.DEFAULT_OUTFIT_IDENTIFIER || zFriendFlixUser.OwnsChefOutfit(zCurrentUser.instance, currentSelectedOutfit.Identifier));

			m_EquipButton.SetActive(bOwnsOutfit);
			m_BuyButton.SetActive(!bOwnsOutfit);

			if (bOwnsOutfit)
			{
				m_EquipButtonCheck.SetActive(currentSelectedOutfit.Equipped);
				m_EquipButtonUse.SetActive(!currentSelectedOutfit.Equipped);
			}

			UILabel oOriginalCostLabel = null;

			if (m_OriginalPrice != null)
			{
				UILabel[] originalPriceLabels = m_OriginalPrice.GetComponentsInChildren<UILabel>(true);
				if (originalPriceLabels != null && originalPriceLabels.Length > 0)
				{
					oOriginalCostLabel = originalPriceLabels[0];
				}
			}

			// The original price is shown only when its label exists, the product is discounted
			// and the outfit is not yet owned.
			bool bHasOriginalPrice = (oOriginalCostLabel != null)
									&& currentSelectedOutfit.CoinPurchaseProduct != null
									&& currentSelectedOutfit.CoinPurchaseProduct.IsDiscounted
									&& !zFriendFlixUser.OwnsChefOutfit(zCurrentUser.instance, currentSelectedOutfit.Identifier);

			UIGlobal.setActiveSafe(m_OriginalPrice, bHasOriginalPrice);

			if (bHasOriginalPrice)
			{
				UIGlobal.setLabelTextSafe(oOriginalCostLabel, currentSelectedOutfit.CoinPurchaseProduct.OriginalCost.ToString());
			}

			UpdateVariationButtons();

			DisplayInfoForOutfit(currentSelectedOutfit);
		}
	}

	/// <summary>
	/// Hides both variation buttons for outfits with one variation. With two or more, it tints the
	/// buttons from the first two variations and marks the selected index with a border and
	/// checkmark.
	/// </summary>
	private void UpdateVariationButtons()
	{
		ChefShopOutfit outfit = m_oOutfits[m_nCurrentSelectedOutfit].Outfit;

		bool bShowVariationButtons = (outfit.Variations.Count > 1);
		m_VariationButton1.SetActive(bShowVariationButtons);
		m_VariationButton2.SetActive(bShowVariationButtons);

		if (bShowVariationButtons)
		{
			m_VariationButton1.transform.FindChild("color").gameObject.GetComponentInChildren<UIWidget>().color = outfit.Variations[0].Color;
			m_VariationButton2.transform.FindChild("color").gameObject.GetComponentInChildren<UIWidget>().color = outfit.Variations[1].Color;

			GameObject[] variationButtonArray = { m_VariationButton1, m_VariationButton2 };

			int nVariationIndex = m_oOutfits[m_nCurrentSelectedOutfit].SelectedVariationIndex;

			for (int i = 0; i < variationButtonArray.Length; i++)
			{
				variationButtonArray[i].transform.FindChild("border").gameObject.SetActive(i == nVariationIndex);
			}

			GameObject[] variationMarkerButtonArray = { m_VariationCheckmark1, m_VariationCheckmark2 };

			for (int i = 0; i < variationMarkerButtonArray.Length; i++)
			{
				UIGlobal.setActiveSafe(variationMarkerButtonArray[i], i == nVariationIndex);
			}
		}
	}

	/// <summary>
	/// Shows the check icon only on the equipped outfit's slot, with -1 (nothing equipped) mapped
	/// to the default outfit.
	/// </summary>
	private void UpdateSlotIcons()
	{
		int nEquippedOutfitIdentifier = -1;
		int nEquippedVariation = -1;
		zFriendFlixUser.GetEquippedOutfit(zCurrentUser.instance, out nEquippedOutfitIdentifier, out nEquippedVariation);

		if (nEquippedOutfitIdentifier == -1)
		{
			// default
			nEquippedOutfitIdentifier = ChefShopManager.DEFAULT_OUTFIT_IDENTIFIER;
		}

		foreach (OutfitSlot oOutfit in m_oOutfits)
		{
			oOutfit.CheckIcon.SetActive(oOutfit.Outfit.Identifier == nEquippedOutfitIdentifier);
		}
	}

	/// <summary>
	/// The lock icon, the extra bonus label and the heart gain widgets are shown only for outfits
	/// not yet owned. DisplayInfoForOutfit passes !Owned, and the purchase flow passes false.
	/// </summary>
	private void SetOutfitInfoVisible(bool bVisible)
	{
		if (m_OutfitInfo != null)
		{
			m_OpenLockIcon.SetActive(bVisible);
			UIGlobal.setActiveSafe(m_OutfitDailyBonusAdditionalValueLabel, bVisible);
			UIGlobal.setActiveSafe(m_OutfitMaxHeartsIcon, bVisible);
			UIGlobal.setActiveSafe(m_OutfitMaxHeartsValueLabel, bVisible);
		}
	}

	/// <summary>
	/// Fills the labels from the outfit: a DailyBonus of 5 shows as "+5" in both bonus labels. The
	/// price shows Cost, which is 0 for the default outfit. The heart panel is then redrawn to
	/// preview this outfit's hearts.
	/// </summary>
	private void DisplayInfoForOutfit(ChefShopOutfit oOutfit)
	{
		SetOutfitInfoVisible(!oOutfit.Owned);

		m_OutfitNameLabel.text = oOutfit.DisplayName;
		m_OutfitDailyBonusValueLabel.text = "+" + oOutfit.DailyBonus.ToString();
		m_OutfitDailyBonusAdditionalValueLabel.text = "+" + oOutfit.DailyBonus.ToString();
		m_OutfitMaxHeartsValueLabel.text = "+" + oOutfit.MaxHearts.ToString();
		m_PriceLabel.text = oOutfit.Cost.ToString();
		DisplayTotalHearts();
	}

	/// <summary>
	/// Previews the selected outfit's bonus on top of the user's daily total while it is unowned.
	/// For example, a base of 10 with an unowned +5 outfit shows 15. After a purchase the outfit is
	/// owned, so the plain total is shown.
	/// </summary>
	private void DisplayTotalCoins()
	{
		int nDailyCoinBonus = zFriendFlixUser.GetDailyCoinBonus(zCurrentUser.instance);
		Vector3 vCoinScale = new Vector3(0.805858f, 0.805858f, 0.805858f);
		ChefShopOutfit oOutfit = GetCurrentSelectedOutfit();
		if (oOutfit != null && !zFriendFlixUser.OwnsChefOutfit(zCurrentUser.instance, oOutfit.Identifier))
		{
			nDailyCoinBonus += oOutfit.DailyBonus;
		}

		m_TotalDailyBonusValueLabel.text = nDailyCoinBonus.ToString();
		m_TotalDailyBonusValueLabel.transform.localScale = vCoinScale;
	}

	/// <summary>
	/// The slot icons, equip button state and achievement update only when EquipChefOutfit reports
	/// success.
	/// </summary>
	private void EquipOutfit(OutfitSlot oOutfitSlot)
	{
		if (zFriendFlixUser.EquipChefOutfit(zCurrentUser.instance, oOutfitSlot.Outfit.Identifier, oOutfitSlot.SelectedVariationIndex))
		{
			UpdateSlotIcons();

			m_EquipButtonCheck.SetActive(true);
			m_EquipButtonUse.SetActive(false);

			GameMetaPlatform.instance.UnlockAchievement(GameMetaPlatform.Achievement.EquipOutfit);
		}
	}

	/// <summary>
	/// Builds a wallet modifier for this outfit and waits for the coin purchase coroutine, which
	/// reports its outcome through oPurchaseResult. On success it records ownership, swaps buy for
	/// equip, fills lives, saves, plays the unlock effects and animations, and equips the outfit
	/// with the slot's selected variation.
	/// </summary>
	private IEnumerator PurchaseOutfitCR(OutfitSlot oOutfit)
	{
		CPurchaseResult oPurchaseResult = new CPurchaseResult();

		CBuyChefShopOutfitWalletModifier oModifier = new CBuyChefShopOutfitWalletModifier(oOutfit.Outfit.Identifier, oOutfit.Outfit.CoinPurchaseProduct.Cost, oOutfit.Outfit.DailyBonus);

		yield return StartCoroutine(CoinPurchaseProducts.instance.tryPurchaseProductCR(oOutfit.Outfit.CoinPurchaseProduct.ID, oPurchaseResult, oModifier));

		if (oPurchaseResult.m_oPurchaseResult == CoinPurchaseProducts.PurchaseResult.Success)
		{
			// Ownership is recorded here on the user as well as inside the modifier's Modify.
			zFriendFlixUser.AddChefOutfit(zCurrentUser.instance, oOutfit.Outfit.Identifier, oOutfit.Outfit.DailyBonus);

			bool bOwnsOutfit = zFriendFlixUser.OwnsChefOutfit(zCurrentUser.instance, oOutfit.Outfit.Identifier);

			m_EquipButton.SetActive(bOwnsOutfit);
			m_BuyButton.SetActive(!bOwnsOutfit);

			// Give full lives after a purchase
			Game.Get.progressTracking.life.SetMaxed();

			zCurrentUser.instance.save();

			// Updates the cached outfit, so a later reselection hides the unowned info panel.
			oOutfit.Outfit.Owned = true;

			oOutfit.UnlockFX.SetActive(true);
			oOutfit.OwnedFX.GetComponent<ParticleSystem>().Play();

			zAudioController.Play("GameIntroPresent");

			// Started without waiting, so the code below runs while the hearts and coins are still
			// animating.
			StartCoroutine(crHeartCoinBonusPresentation(oOutfit.Outfit.MaxHearts));

			UpdateSlotIcons();

			SetOutfitInfoVisible(false);

			// Random.Range with int arguments excludes the maximum, so the version is 0, 1 or 2.
			oOutfit.chefBuilder.chef.ParamSet(Chef.eParams.Version, Random.Range(0, 3));
			oOutfit.chefBuilder.chef.Play(Chef.eParams.Cheer);

			EquipOutfit(oOutfit);

			m_EquipButtonCheck.SetActive(true);
			m_EquipButtonUse.SetActive(false);

			UIGlobal.setActiveSafe(m_OriginalPrice, false);
		}
	}

	/// <summary>
	/// Spend step used by the coin purchase. Modify checks ownership and funds, snapshots the
	/// owned-outfit values, adds the outfit and deducts coins. Revert refunds the coins and writes
	/// the snapshot back.
	/// </summary>
	public class CBuyChefShopOutfitWalletModifier : CParseWalletModifierSpend
	{
		public enum EResult
		{
			Success,
			Failed,
			AlreadyOwned,
			NotEnoughFunds
		};

		private int m_nCoinBonus;
		private int m_nOutfitIdentifier = -1;

		private List<int> m_oOldOwnedOutfits;
		/// <summary>
		/// Snapshot of the purchased-values string, restored by Revert.
		/// </summary>
		private string m_sOldeOwnedOutfitPurchasedValues;

		public CBuyChefShopOutfitWalletModifier(int nIdentifier, int nCost, int nCoinBonus) : base(nCost)
		{
			Result = EResult.Failed;

			m_nOutfitIdentifier = nIdentifier;
			m_nCoinBonus = nCoinBonus;
		}

		public EResult Result { get; private set; }

		public override bool Modify(ParseUserData oPUD)
		{
			Result = EResult.Failed;

			// An outfit that is already owned leaves the wallet untouched and reports
			// AlreadyOwned.
			if (zFriendFlixUser.OwnsChefOutfit(zCurrentUser.instance, m_nOutfitIdentifier))
			{
				Result = EResult.AlreadyOwned;
			}
			else
			{
				int nCurrentCoinCount = 0;
				// If "Coins" is missing from the user data, Result stays Failed and nothing
				// changes.
				if (oPUD.TryGetInt("Coins", out nCurrentCoinCount))
				{
					// With 120 coins and a cost of 100 the purchase proceeds; with 80 it reports
					// NotEnoughFunds and sets the insufficient-funds flag.
					if (nCurrentCoinCount >= m_nCoinsToRemove)
					{
						// Taken before AddChefOutfit, so Revert can restore the state from before
						// the purchase; a null list is stored as an empty one.
						m_oOldOwnedOutfits = zCurrentUser.instance.getListInt("OwnedOutfits", UserDataStore.LocalAndServer);

						if (m_oOldOwnedOutfits == null)
						{
							m_oOldOwnedOutfits = new List<int>();
						}

						m_sOldeOwnedOutfitPurchasedValues = zCurrentUser.instance.getString("OwnedOutfitPurchasedValues", string.Empty, UserDataStore.LocalAndServer);

						// Coins are deducted only after the outfit is added successfully; the
						// bucket table is cached before SpendCoins changes it.
						if (zFriendFlixUser.AddChefOutfit(zCurrentUser.instance, m_nOutfitIdentifier, m_nCoinBonus))
						{
							oPUD.Increment("Coins", -m_nCoinsToRemove);
							m_sCachedCoinBucketTable = zCurrentUser.instance.GetCoinBucketsAsString();
							m_nTotalPurchaseCents = zCurrentUser.instance.SpendCoins(m_nCoinsToRemove);
							Result = EResult.Success;
						}
					}
					else
					{
						Result = EResult.NotEnoughFunds;
						m_bFailedBecauseOfInsufficientFunds = true;
					}
				}
			}

			return Result == EResult.Success;
		}

		/// <summary>
		/// Restores the coins, both owned-outfit values and, when a table was cached, the coin
		/// buckets, then marks the result Failed.
		/// </summary>
		public override void Revert(ParseUserData oPUD)
		{
			oPUD.Increment("Coins", m_nCoinsToRemove);

			zCurrentUser.instance.setListInt("OwnedOutfits", m_oOldOwnedOutfits, UserDataStore.LocalAndServer);
			zCurrentUser.instance.setString("OwnedOutfitPurchasedValues", m_sOldeOwnedOutfitPurchasedValues, UserDataStore.LocalAndServer);

			if (!string.IsNullOrEmpty(m_sCachedCoinBucketTable))
			{
				zCurrentUser.instance.SetCoinBucketsFromString(m_sCachedCoinBucketTable);
			}

			Result = EResult.Failed;
		}
	};

	private ChefShopOutfit GetCurrentSelectedOutfit()
	{
		if (m_nCurrentSelectedOutfit >= 0 && m_nCurrentSelectedOutfit < m_oOutfits.Count)
		{
			return m_oOutfits[m_nCurrentSelectedOutfit].Outfit;
		}

		return null;
	}

	/// <summary>
	/// Runs after the purchase, when MaxLives already includes the new hearts, so they fill the
	/// last slots. For example, MaxLives 8 with 3 gained animates heart_slot_6, 7 and 8, one every
	/// half second.
	/// </summary>
	private IEnumerator crDisplayGainedHeartEffects(int nGainedHearts)
	{
		if (m_TotalInfo == null)
		{
			yield break;
		}

		int nStart = zFriendFlixUser.MaxLives - nGainedHearts;

		for (int i = 0; i < nGainedHearts; i++)
		{
			Transform oSlotTransform = m_TotalInfo.transform.FindChild("heart_slot_" + (nStart + i + 1));

			if (oSlotTransform != null)
			{
				GameObject animHeart = Prefabber.Build(m_AnimHeartPrefab, this.transform);
				ZEventSystem.Raise(new AnimateToTargetEvent(animHeart, m_OutfitMaxHeartsValueLabel.transform, oSlotTransform, this.transform, AnimateToTargetEvent.eAnimType.PuzzleToHUDAB));
				yield return new WaitForSeconds(0.5f);
				Transform oHeartTransform = oSlotTransform.FindChild("fx_heart_unlock");
				if (oHeartTransform != null)
				{
					oHeartTransform.gameObject.SetActive(value : true);
				}
			}
		}
	}

	/// <summary>
	/// Flies a coin from the outfit's bonus label to the total label and plays the purchase burst.
	/// It then redraws the total, which no longer adds this outfit's bonus once it is owned.
	/// </summary>
	private IEnumerator crDisplayGainedCoinEffects()
	{
		GameObject animCoin = Prefabber.Build(m_AnimCoinPrefab, this.transform);
		ZEventSystem.Raise(new AnimateToTargetEvent(animCoin, m_OutfitDailyBonusValueLabel.transform, m_TotalDailyBonusValueLabel.transform, this.transform, AnimateToTargetEvent.eAnimType.PuzzleToHUDAB));
		yield return new WaitForSeconds(0.5f);

		if (m_OutfitPurchaseFX != null)
		{
			m_OutfitPurchaseFX.GetComponent<ParticleSystem>().Play();
		}

		DisplayTotalCoins();
	}

	/// <summary>
	/// Plays hearts first, then redraws the heart panel, pauses one second and plays the coin
	/// effect.
	/// </summary>
	private IEnumerator crHeartCoinBonusPresentation(int nGainedHearts)
	{
		yield return StartCoroutine(crDisplayGainedHeartEffects(nGainedHearts));
		DisplayTotalHearts();
		yield return new WaitForSeconds(1.0f);
		yield return StartCoroutine(crDisplayGainedCoinEffects());
	}

	/// <summary>
	/// Visible slots come from BaseLives plus the MaxHearts of every listed outfit, capped at 12.
	/// Filled hearts equal MaxLives, and an unowned selection adds preview hearts after them. For
	/// example, BaseLives 5 and an outfit sum of 4 give 9 slots; with MaxLives 6 and a +2
	/// selection, slots 1–6 show hearts, 7–8 show added hearts and 10–12 are hidden.
	/// </summary>
	private void DisplayTotalHearts()
	{
		if (m_TotalInfo == null)
		{
			return;
		}

		const int nMaxHeartSlots = 12;

		int nMaxHearts = zFriendFlixUser.BaseLives;
		foreach (OutfitSlot slot in m_oOutfits)
		{
			nMaxHearts += slot.Outfit.MaxHearts;
		}

		nMaxHearts = Mathf.Min(nMaxHeartSlots, nMaxHearts);

		int nCurrentHearts = zFriendFlixUser.MaxLives;
		int nAdditionalHearts = 0;

		ChefShopOutfit currentOutfit = GetCurrentSelectedOutfit();
		if (currentOutfit != null && !zFriendFlixUser.OwnsChefOutfit(zCurrentUser.instance, currentOutfit.Identifier))
		{
			nAdditionalHearts = currentOutfit.MaxHearts;
		}

		int nPreviewHearts = nCurrentHearts + nAdditionalHearts;

		for (int i = 0; i < nMaxHeartSlots; i++)
		{
			Transform oSlotTransform = m_TotalInfo.transform.FindChild("heart_slot_" + (i + 1));

			if (oSlotTransform != null)
			{
				if (i < nMaxHearts)
				{
					oSlotTransform.gameObject.SetActive(true);

					Transform oHeartTransform = oSlotTransform.FindChild("heart");
					Transform oHeartAddedTransform = oSlotTransform.FindChild("heart_added");

					if (oHeartTransform != null && oHeartAddedTransform != null)
					{
						UIGlobal.setActiveSafe(oHeartTransform.gameObject, i < nCurrentHearts);
						UIGlobal.setActiveSafe(oHeartAddedTransform.gameObject, (i >= nCurrentHearts && i < nPreviewHearts));
					}
				}
				else
				{
					oSlotTransform.gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Allows one popup at a time and returns null if one is already open. It hides the help
	/// button, holds the grid's outfits disabled, asks the coin store to close, pushes the modal
	/// and briefly blocks the back button.
	/// </summary>
	private GameObject showPopup(GameObject prefab, bool bForceDelay = false)
	{
		if (m_CurPopupInstance == null)
		{
			if (m_HelpButton != null)
			{
				m_HelpButton.SetActive(false);
			}

			if ((m_Grid != null))
			{
				// if there is an outfit hack component, tell it to disable dynamic outfits while the popup is open
				ChefShopHideOutfitsHack oHack = m_Grid.GetComponent<ChefShopHideOutfitsHack>();
				if (oHack != null)
				{
					oHack.enable(false);
					oHack.m_HackHoldEnable = true;
				}
			}

			ZEventSystem.Raise(new RequestRemoveCoinStoreEvent());

			m_CurPopupInstance = UIGlobal.instance.showModalDialog(prefab);
			UIGlobal.instance.pushPopup(m_CurPopupInstance, bForceDelay);
			UIGlobal.instance.disableBackbutton(0.3f);

			return m_CurPopupInstance;
		}

		return null;
	}

	/// <summary>
	/// Clears the hold flag before calling enable, and only then restores the outfits.
	/// </summary>
	private IEnumerator delayEnableOutfits(float fDelay, bool bEnable)
	{
		yield return new WaitForSeconds(fDelay);

		ChefShopHideOutfitsHack oHack = m_Grid.GetComponent<ChefShopHideOutfitsHack>();
		if (oHack != null)
		{
			oHack.m_HackHoldEnable = false;
			oHack.enable(bEnable);
		}
	}

	/// <summary>
	/// Re-shows m_HelpButton once the delay has passed.
	/// </summary>
	private IEnumerator delayEnableBankButton(float fDelay)
	{
		yield return new WaitForSeconds(fDelay);

		m_HelpButton.SetActive(true);
	}

	/// <summary>
	/// Starts the restore coroutines only when this object is active, since a coroutine cannot be
	/// started on an inactive one. The popup itself is removed only when it is the top popup.
	/// </summary>
	private void destroyPopup(bool bPlayAnim = true)
	{
		if (m_CurPopupInstance != null)
		{
			if (m_HelpButton != null && gameObject.activeInHierarchy)
			{
				StartCoroutine(delayEnableBankButton(0.4f));
			}

			if ((m_Grid != null) && gameObject.activeInHierarchy)
			{
				StartCoroutine(delayEnableOutfits(bPlayAnim ? 0.4f : 0f, true));
			}

			// if the popup is not top, ignore this request cause it will be raised by a subsequent call
			if (m_CurPopupInstance != UIGlobal.instance.topPopup())
			{
				return;
			}

			UIGlobal.instance.removeModalDialog(m_CurPopupInstance);
			UIGlobal.instance.popPopup(bPlayAnim, true);

			// Without the closing animation, the instance is destroyed right away.
			if (bPlayAnim == false)
			{
				ZDestroy.Destroy(m_CurPopupInstance);
			}

			m_CurPopupInstance = null;
		}
		else
		{
			//destroyed already
		}
	}

}
