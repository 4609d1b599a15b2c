/*
 * Feeds a TableView with rows for whichever tab currentTab selects: Endorsements, Shop, Cat or
 * Staff. The table asks for a row count, a height per row and a cell per row. All three compute
 * the same layout from this object's lists and from live state in the manager singletons, so a
 * change to one layout must be mirrored in the other two. Cells are recycled by reuse identifier
 * and are configured each time they are handed out. SetIncrement broadcasts a new step to static
 * listeners, and cells pick up the value when they are next configured.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Tacticsoft;
using IdleEngine;

public class HybridTableviewController : MonoBehaviour, ITableViewDataSource
{
	public ActiveTask activeTask;

	//tells the datasource which cell types we want to use for a given tab selection
	public InvestmentTab currentTab; 

	protected NextActiveSkillCell nextActiveSkillCell;

	/// <summary>
	/// These are the row sources for the Staff and Shop tabs. This class only reads investments,
	/// packages and perks, while UpdateBundles rebuilds bundles.
	/// </summary>
	public List<PassiveTask> investments = new List<PassiveTask> ();

	public List<Package> packages = new List<Package> ();

	public List<Package> bundles = new List<Package> ();

	public List<Perk> perks = new List<Perk> ();

	/// <summary>
	/// This one dictionary is handed to every investment cell, so all of those cells share the same
	/// scene cache.
	/// </summary>
	public Dictionary<string, InvestmentScene> sceneCache = new Dictionary <string, InvestmentScene>();

	public InvestmentCell investmentCellPrefab;
	public EndorsementCell endorsementCellPrefab;
	public PackageCell packageCellPrefab;
	public OfferwallCell offerwallCellPrefab;
	public BuyEndorsementCell buyEndorsementCellPrefab;
	public RetireCell retireCellPrefab;
	public BannerCell bannerCellPrefab;
	public PerkCell perkCellPrefab;

	public ActiveSkillCell activeCellPrefab;
	public AbilityCell abilityCellPrefab;
	public CatCustomizationCell customizationCellPrefab;

	public PromotionMainCell promotionMainCell;
	public NewPromotionCell newPromotionCell;
	public SocialOfferCell socialOfferCellPrefab;

	public TableView tableView;

	public delegate void IncrementChangedDelegate(int newIncrement);
	/// <summary>
	/// Static, so every instance of this controller shares the same listeners.
	/// </summary>
	public static IncrementChangedDelegate OnIncrementChanged;
	
	[NonSerialized]
	public int increment = 1;
	
	// Use this for initialization
	public void Start () 
	{
		tableView.dataSource = this;

		StartCoroutine(LockScrollViewAtStart());
	}
	
	// Update is called once per frame
	public void Update () 
	{
	}
	
	/// <summary>
	/// Returns the list to the top shortly after Start. The hundredth-of-a-second wait means at
	/// least one frame passes after the data source is assigned.
	/// </summary>
	public IEnumerator LockScrollViewAtStart()
	{
		yield return new WaitForSeconds(.01f);
		tableView.scrollY = 0;
	}
	
	/// <summary>
	/// Does not reload the table. Active-skill and investment cells only get the new value when
	/// GetCellForRowInTableView configures them again.
	/// </summary>
	public void SetIncrement(int increment)
	{
		this.increment = increment;
		if(OnIncrementChanged != null)
		{
			OnIncrementChanged(increment);
		}
	}
	
	public bool ShowNewPromoCell()
	{
		return ShowPromoCell() && GildManager.instance.UnusedGildCurrency() > 0;
	}
	
	/// <summary>
	/// True once the player has prestiged or earned any gild currency. ShowNewPromoCell also
	/// requires unused gild currency, so it can be true only when this is true.
	/// </summary>
	public bool ShowPromoCell()
	{
		return AchievementManager.instance.GetRecord("num_prestige") > 0 || GildManager.instance.LifetimeGildCurrency() > 0;
	}

	//unpurchased, unexpired bundles
	private List<Package> UpdateBundles()
	{
		// Keeps bundle-category packages that were never bought and either have no expiration or
		// expire after the current local time. The result is stored in bundles for the height and
		// cell methods.
		List<Package> activeBundles = new List<Package> ();

		List<Package> packages = InventoryManager.instance.Packages ();		
		for(int i=0; i<packages.Count; i++)
		{
			Package package = packages [i];
			if (package.Category.Equals ("bundle") && package.GetTimesPurchased () == 0) {
				if (!package.HasExpiration () || (package.Expiration () > System.DateTime.Now)) {
					activeBundles.Add (package);
				}
			}
		}

		bundles = activeBundles;

		return bundles;
	}
	
	/// <summary>
	/// Endorsements gets retire, buy and banner rows plus one row per owned item, or only the first
	/// two rows when nothing is owned. In Shop, the 3 stands for the offerwall and two banners. Cat
	/// gets customization and active-skill rows plus one row per ability. Staff gets one row per
	/// investment plus one for each promotion cell shown. Any other tab lists only the investments.
	/// </summary>
	public int GetNumberOfRowsForTableView(TableView tableView)
	{
		if (currentTab == InvestmentTab.Endorsements) {
			int numOwned = PrestigeItemManager.instance.GetOwnedPrestigeItems().Count;
			return numOwned > 0? numOwned + 3: 2;
		} else if (currentTab == InvestmentTab.Shop) {
			// This row count is the only place the bundles list is refreshed, so heights and cells
			// use the list built by the last call.
			return perks.Count + packages.Count + UpdateBundles ().Count + 3 + SocialOfferCell.ClaimableOffers();
		} else if (currentTab == InvestmentTab.Cat) {
			return 2 + AbilityManager.instance.abilities.Count;
		} else if (currentTab == InvestmentTab.Staff) {
			int extras = 0;
			extras += ShowPromoCell()? 1: 0;
			extras += ShowNewPromoCell()? 1: 0;
			return investments.Count + extras;
		}

		return investments.Count;
	}

	//row height = height for row in tableview
	public float GetHeightForRowInTableView(TableView tableView, int row)
	{
		// Take 5 investments with both promotion cells shown. Row 0 is the new-promotion cell,
		// rows 1 to 5 are investments, and row 6 (investments.Count plus the offset) is the main
		// promotion cell. When ShowPromoCell is false, the row count stops before promotionRow, so
		// that row is never requested.
		if (currentTab == InvestmentTab.Staff) {
      int newPromotionOffset = ShowNewPromoCell()? 1: 0;
			int promotionRow = investments.Count + newPromotionOffset;
			if (row == 0 && ShowNewPromoCell ()) {
				return (newPromotionCell.transform as RectTransform).rect.height;
			} else if (row == promotionRow) {
				return (promotionMainCell.transform as RectTransform).rect.height;
			} else {
				return (investmentCellPrefab.transform as RectTransform).rect.height;
			}
		} else if (currentTab == InvestmentTab.Cat) {
			if (row == 0) {
				return (customizationCellPrefab.transform as RectTransform).rect.height;
			} else if (row == 1) {
				return (activeCellPrefab.transform as RectTransform).rect.height;
			} else {
				return (abilityCellPrefab.transform as RectTransform).rect.height;
			}
		} else if (currentTab == InvestmentTab.Endorsements) {
			if (row == 0) {
				return (retireCellPrefab.transform as RectTransform).rect.height;
			} else if (row == 1) {
				return (buyEndorsementCellPrefab.transform as RectTransform).rect.height;
			} else if (row == 2) {
				return (bannerCellPrefab.transform as RectTransform).rect.height;
			} else {
                return (endorsementCellPrefab.transform as RectTransform).rect.height;
            }			
		} else if (currentTab == InvestmentTab.Shop) {
			// Call the counts B bundles, S claimable offers and P perks. Rows below B are bundles,
			// then come S offer rows. Row B+S is the offerwall, B+S+1 and B+S+P+2 are banners,
			// perks run up to B+S+P+1, and packages follow. For B=1, S=1, P=2 and 2 packages this
			// gives 9 rows: bundle 0, offer 1, offerwall 2, banner 3, perks 4-5, banner 6,
			// packages 7-8.
			if (row < bundles.Count) {
				return (packageCellPrefab.transform as RectTransform).rect.height;
			} else if (row < bundles.Count + SocialOfferCell.ClaimableOffers()) {
				return (socialOfferCellPrefab.transform as RectTransform).rect.height;
			} else if (row == bundles.Count + SocialOfferCell.ClaimableOffers()) {
				if (GameController.instance.IsOfferwallUnlocked ()) {
					return (offerwallCellPrefab.transform as RectTransform).rect.height;
				} else {
					// A locked offerwall keeps its row but collapses to zero height, and the cell
					// method also deactivates it.
					return 0f;
				}
			} else if (row == bundles.Count + SocialOfferCell.ClaimableOffers() + 1 || row == bundles.Count + SocialOfferCell.ClaimableOffers() + perks.Count + 2) {
				return (bannerCellPrefab.transform as RectTransform).rect.height;
			} else if (row <= bundles.Count + SocialOfferCell.ClaimableOffers() + perks.Count + 1) {
				return (perkCellPrefab.transform as RectTransform).rect.height;
			} else {
				return (packageCellPrefab.transform as RectTransform).rect.height;
			}
		}
		// Tabs not handled above get zero-height rows.
		return 0;
	}
	
	/// <summary>
	/// Each branch asks the table for a recycled cell with the prefab's reuse identifier and
	/// instantiates the prefab only when none is free. It then configures the cell for this row,
	/// because a recycled cell still holds whatever an earlier row set on it.
	/// </summary>
	public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
	{
		TableViewCell cell = null;
		if (currentTab == InvestmentTab.Endorsements) {
			if (row == 0) {
				RetireCell retireCell = tableView.GetReusableCell(retireCellPrefab.reuseIdentifier) as RetireCell;
				if (retireCell == null) {
					retireCell = Instantiate(retireCellPrefab);
				}
				cell = retireCell;
			} else if (row == 1) {
				BuyEndorsementCell buyEndorsementCell = tableView.GetReusableCell(buyEndorsementCellPrefab.reuseIdentifier) as BuyEndorsementCell;
				if (buyEndorsementCell == null) {
					buyEndorsementCell = Instantiate(buyEndorsementCellPrefab);
				}
				cell = buyEndorsementCell;
			} else if (row == 2) {
				BannerCell bannerCell = tableView.GetReusableCell(bannerCellPrefab.reuseIdentifier) as BannerCell;
				if (bannerCell == null) {
					bannerCell = Instantiate(bannerCellPrefab);
				}
				bannerCell.titleText.text = "Owned Endorsements";
				cell = bannerCell;
			} else {
				EndorsementCell endorsementCell = tableView.GetReusableCell(endorsementCellPrefab.reuseIdentifier) as EndorsementCell;
				if (endorsementCell == null) {
					endorsementCell = Instantiate(endorsementCellPrefab);
				}
				// Owned items start after the three fixed rows, so row 3 shows owned item 0.
				endorsementCell.SetPrestigeItem(PrestigeItemManager.instance.GetOwnedPrestigeItems()[row - 3]);
				cell = endorsementCell;
			}
		} else  if (currentTab == InvestmentTab.Shop) {
			if (row < bundles.Count) {
				PackageCell packageCell = tableView.GetReusableCell(packageCellPrefab.reuseIdentifier) as PackageCell;
				if (packageCell == null) {
					packageCell = Instantiate(packageCellPrefab);
				}
				Package package = bundles[row];				
				packageCell.SetPackage (package);
				cell = packageCell;
			} else  if (row < bundles.Count + SocialOfferCell.ClaimableOffers()) {
				SocialOfferCell offerCell = tableView.GetReusableCell(socialOfferCellPrefab.reuseIdentifier) as SocialOfferCell;
				if (offerCell == null) {
					offerCell = Instantiate(socialOfferCellPrefab);
				}
				// The first offer row shows Facebook while that offer is unclaimed. Every other
				// offer row shows Twitter.
				if (row == bundles.Count && !SocialOfferCell.HasClaimedFacebook()) {
					offerCell.SetFacebook ();
				} else {
					offerCell.SetTwitter ();
				}

				cell = offerCell;
			} else if (row == bundles.Count + SocialOfferCell.ClaimableOffers()) {
				OfferwallCell offerwallCell = tableView.GetReusableCell (offerwallCellPrefab.reuseIdentifier) as OfferwallCell;
				if (offerwallCell == null) {
					offerwallCell = Instantiate(offerwallCellPrefab);
				}
				offerwallCell.gameObject.SetActive (GameController.instance.IsOfferwallUnlocked ());
				cell = offerwallCell;
			} else if (row == bundles.Count + SocialOfferCell.ClaimableOffers() + 1) {
				BannerCell bannerCell = tableView.GetReusableCell(bannerCellPrefab.reuseIdentifier) as BannerCell;
				if (bannerCell == null) {
					bannerCell = Instantiate(bannerCellPrefab);
				}
				bannerCell.titleText.text = "Super Powers";
				cell = bannerCell;
			} else if (row <= bundles.Count + SocialOfferCell.ClaimableOffers() + perks.Count + 1) {
				PerkCell perkCell = tableView.GetReusableCell(perkCellPrefab.reuseIdentifier) as PerkCell;
				if (perkCell == null) {
					perkCell = Instantiate(perkCellPrefab);
				}
				// Perks start two rows after the offers, past the offerwall and the first banner.
				// In the 9-row example, row 4 gives index 4 - 1 - 1 - 2 = 0.
				Perk perk = perks [row - bundles.Count - SocialOfferCell.ClaimableOffers() - 2];				
				perkCell.SetPerk (perk);

				cell = perkCell;
			} else if (row == bundles.Count + SocialOfferCell.ClaimableOffers() + perks.Count + 2) {
				BannerCell bannerCell = tableView.GetReusableCell(bannerCellPrefab.reuseIdentifier) as BannerCell;
				if (bannerCell == null) {
					bannerCell = Instantiate(bannerCellPrefab);
				}
				bannerCell.titleText.text = "Packages";
				cell = bannerCell;
			} else {
				PackageCell packageCell = tableView.GetReusableCell(packageCellPrefab.reuseIdentifier) as PackageCell;
				if (packageCell == null) {
					packageCell = Instantiate(packageCellPrefab);
				}
				// Packages start after the offerwall, both banners and all perks. In the 9-row
				// example, row 7 gives index 7 - 1 - 1 - 2 - 3 = 0.
				Package package = packages[row - bundles.Count - SocialOfferCell.ClaimableOffers()-perks.Count-3];				
				packageCell.SetPackage (package);
				cell = packageCell;
			}
		} else if (currentTab == InvestmentTab.Cat) {
			if (row == 0) {
				CatCustomizationCell customCell = tableView.GetReusableCell(customizationCellPrefab.reuseIdentifier) as CatCustomizationCell;
				if (customCell == null) {
					customCell = Instantiate(customizationCellPrefab);
				}
				cell = customCell;
			} else if (row == 1) {
				ActiveSkillCell activeCell = tableView.GetReusableCell(activeCellPrefab.reuseIdentifier) as ActiveSkillCell;
				if (activeCell == null) {
					activeCell = Instantiate(activeCellPrefab);
				}
                // This cell always shows the first active task and takes the current increment.
                activeCell.increment = increment;
				ActiveTask task = TaskManager.instance.activeTasks[0];
				if (task != null)
				{
					activeCell.SetTask(task);
				}
				cell = activeCell;
			} else {
				AbilityCell abilityCell = tableView.GetReusableCell(abilityCellPrefab.reuseIdentifier) as AbilityCell;
				if (abilityCell == null) {
					abilityCell = Instantiate(abilityCellPrefab);
				}
				abilityCell.SetAbility(AbilityManager.instance.abilities[row - 2]);
				cell = abilityCell;
			}
		} else if (currentTab == InvestmentTab.Staff) {
			bool ShowPromo = ShowNewPromoCell();
			int newPromotionOffset = ShowPromo? 1: 0;
			int promotionRow = investments.Count + newPromotionOffset;
			if (row == 0 && ShowPromo) {
				NewPromotionCell promoCell = tableView.GetReusableCell(newPromotionCell.reuseIdentifier) as NewPromotionCell;
				if (promoCell == null) {
					promoCell = Instantiate(newPromotionCell);
					// A clone copies the prefab's active state, so new staff-tab cells are
					// switched on explicitly. Recycled cells are returned as they are.
					promoCell.gameObject.SetActive(true);
				}
				cell = promoCell;
			} else if (row == promotionRow) {
				PromotionMainCell promoCell = tableView.GetReusableCell(promotionMainCell.reuseIdentifier) as PromotionMainCell;
				if (promoCell == null) {
					promoCell = Instantiate(promotionMainCell);
					promoCell.gameObject.SetActive(true);
				}
				cell = promoCell;
			} else {
				InvestmentCell investeeCell = tableView.GetReusableCell(investmentCellPrefab.reuseIdentifier) as InvestmentCell;
				if (investeeCell == null) {
					investeeCell = Instantiate(investmentCellPrefab);
					investeeCell.gameObject.SetActive(true);
				}
				// Every investment cell gets the same cache object, and the speed-bar texture is
				// loaded through Resources each time a cell is configured.
				investeeCell.sceneCache = sceneCache;
                investeeCell.speedbar.texture = Resources.Load("Images/investments-speed_bar-lobbyists@2x") as Texture;
				// Subtracting the offset skips the new-promotion row, so when that row is shown,
				// row 1 maps to investment 0.
				investeeCell.SetTask(investments[row - newPromotionOffset], increment);
				cell = investeeCell;
			}
		}

		// Stays null for any tab that no branch handles.
		return cell;
	}
	
	public void ReloadData()
	{
		tableView.ReloadData ();
	}		
}
