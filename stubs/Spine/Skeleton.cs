// Stand-in for Spine's Spine.Skeleton: the posed skeleton of one character - its current skin and
// its slots with their attachments and colours. With no skeleton files here, any slot name asked
// for exists (made on first use); there are no bones to pose.
using System.Collections.Generic;

namespace Spine
{
	public class Skeleton
	{
		readonly Dictionary<string, Slot> slotsByName = new Dictionary<string, Slot>();

		public SkeletonData Data { get; private set; }
		public Skin Skin { get; set; }
		public List<Slot> Slots { get; private set; }

		public Skeleton(SkeletonData data)
		{
			Data = data;
			Slots = new List<Slot>();
		}

		public void SetSkin(string skinName)
		{
			Skin = new Skin(skinName);
		}

		public Slot FindSlot(string slotName)
		{
			if (slotName == null)
				return null;
			Slot slot;
			if (!slotsByName.TryGetValue(slotName, out slot))
			{
				slot = new Slot(slotName);
				slotsByName[slotName] = slot;
				Slots.Add(slot);
			}
			return slot;
		}

		// Shows the named attachment in the slot; a null name empties the slot.
		public void SetAttachment(string slotName, string attachmentName)
		{
			FindSlot(slotName).Attachment = attachmentName == null ? null : new Attachment(attachmentName);
		}

		public void SetToSetupPose()
		{
			SetBonesToSetupPose();
			SetSlotsToSetupPose();
		}

		public void SetBonesToSetupPose()
		{
		}

		public void SetSlotsToSetupPose()
		{
			foreach (Slot slot in Slots)
				slot.SetToSetupPose();
		}
	}
}
