// Stand-in for the Spine runtime's Skeleton, Slot and Attachment: named slots, each showing the attachment of its name,
// with a colour.
using System.Collections.Generic;

namespace Spine
{
	public class Skeleton
	{
		public List<Slot> slots = new List<Slot>();

		public Skeleton(SkeletonDataAsset data)
		{
			if (data != null)
				foreach (string name in data.slotNames) slots.Add(new Slot(name));
		}
	}

	public class Slot
	{
		public string Name;
		public float R = 1f, G = 1f, B = 1f, A = 1f;
		public Attachment Attachment;

		public Slot(string name) { Name = name; Attachment = new Attachment(name); }
		public override string ToString() { return Name; }
	}

	public class Attachment
	{
		public string Name;

		public Attachment(string name) { Name = name; }
		public override string ToString() { return Name; }
	}
}
