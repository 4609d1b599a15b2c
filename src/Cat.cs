using UnityEngine;
using Spine.Unity;

/// <summary>
/// A cat on a Spine UI skeleton: its skin, the accessories shown in its slots and the animation it
/// plays. Until its owner dresses it (SetSkin, ShowAttachment, ResetAppearance or catAccessories),
/// it wears the player's equipped accessories and follows their changes.
/// </summary>
public class Cat : MonoBehaviour
{
	const string DefaultSkin = "short-white";
	const string IdleAnimation = "idle";
	const string TalkAnimation = "talk";
	const string OnFireAnimation = "on_fire";

	public SkeletonGraphic skeleton;

	private CatEquipmentMap _catAccessories;
	private bool followsPlayer = true;
	private CustomizationManager subscribedManager;
	// The looping animation a one-shot talk returns to.
	private string loopAnimation = IdleAnimation;

	/// <summary>
	/// This cat's own outfit; setting it stops the cat following the player's equipment.
	/// </summary>
	public CatEquipmentMap catAccessories
	{
		get { return _catAccessories; }
		set
		{
			_catAccessories = value;
			StopFollowingPlayer();
		}
	}

	void Awake()
	{
		if (skeleton == null) {
			skeleton = GetComponentInChildren<SkeletonGraphic>();
		}
	}

	void Start()
	{
		if (followsPlayer) {
			subscribedManager = CustomizationManager.instance;
			subscribedManager.OnCatAccessoriesChanged += PlayerAccessoriesChanged;
			DressAsPlayer();
		}
	}

	void OnDestroy()
	{
		StopFollowingPlayer();
	}

	private void StopFollowingPlayer()
	{
		followsPlayer = false;
		if (subscribedManager != null) {
			subscribedManager.OnCatAccessoriesChanged -= PlayerAccessoriesChanged;
			subscribedManager = null;
		}
	}

	private void PlayerAccessoriesChanged()
	{
		DressAsPlayer();
	}

	/// <summary>
	/// The player's skin, then the accessories of the player's equipment, over empty slots.
	/// </summary>
	private void DressAsPlayer()
	{
		CatEquipmentMap equipped = CustomizationManager.instance.equippedAccessories;
		CatAccessory skin = null;
		if (equipped != null) {
			equipped.TryGetValue(CatAccessory.AccessoryCategory.Skin, out skin);
		}
		ApplySkin(skin == null ? DefaultSkin : skin.attachmentName);

		if (equipped == null) {
			return;
		}

		foreach (CatAccessory accessory in equipped.Values) {
			if (accessory != null && accessory.category != CatAccessory.AccessoryCategory.Skin) {
				ApplyAttachment(accessory.slotName, accessory.attachmentName);
			}
		}
	}

	private void ApplySkin(string skinName)
	{
		if (skeleton == null || skeleton.Skeleton == null) {
			return;
		}

		skeleton.Skeleton.SetSkin(skinName);
		// The slots go back to what the new skin shows, which drops any accessory shown before.
		skeleton.Skeleton.SetSlotsToSetupPose();
	}

	private void ApplyAttachment(string slotName, string attachmentName)
	{
		if (skeleton == null || skeleton.Skeleton == null || string.IsNullOrEmpty(slotName)) {
			return;
		}

		skeleton.Skeleton.SetAttachment(slotName, attachmentName);
	}

	public void SetSkin(string skinName)
	{
		StopFollowingPlayer();
		ApplySkin(skinName);
	}

	public void ShowAttachment(string slotName, string attachmentName)
	{
		StopFollowingPlayer();
		ApplyAttachment(slotName, attachmentName);
	}

	/// <summary>
	/// The default skin with no accessories.
	/// </summary>
	public void ResetAppearance()
	{
		StopFollowingPlayer();
		_catAccessories = null;
		ApplySkin(DefaultSkin);
	}

	public void StartStageBehavior()
	{
		loopAnimation = IdleAnimation;
		ResetAndStartAnimation(IdleAnimation);
	}

	public void StopAllAnimation()
	{
		if (skeleton == null || skeleton.AnimationState == null) {
			return;
		}

		skeleton.AnimationState.ClearTracks();
		if (skeleton.Skeleton != null) {
			skeleton.Skeleton.SetBonesToSetupPose();
		}
	}

	public void TalkInfinitely()
	{
		loopAnimation = TalkAnimation;
		ResetAndStartAnimation(TalkAnimation);
	}

	public void OnFireInfinitely()
	{
		loopAnimation = OnFireAnimation;
		ResetAndStartAnimation(OnFireAnimation);
	}

	public void IdleInfinitely()
	{
		loopAnimation = IdleAnimation;
		ResetAndStartAnimation(IdleAnimation);
	}

	/// <summary>
	/// One talk, then back to the looping animation.
	/// </summary>
	public void Talk()
	{
		if (skeleton == null || skeleton.AnimationState == null) {
			return;
		}

		skeleton.AnimationState.SetAnimation(0, TalkAnimation, false);
		skeleton.AnimationState.AddAnimation(0, loopAnimation, true, 0);
	}

	public void ResetAndStartAnimation(string animationName)
	{
		if (skeleton == null || skeleton.AnimationState == null) {
			return;
		}

		skeleton.AnimationState.ClearTracks();
		if (skeleton.Skeleton != null) {
			skeleton.Skeleton.SetBonesToSetupPose();
		}
		skeleton.AnimationState.SetAnimation(0, animationName, true);
	}
}
