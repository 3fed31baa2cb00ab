/*
 * Hands out message categories for find results from a fixed pool of sixteen, one per search
 * description, so the results of up to sixteen distinct searches stay apart in message storage.
 * GetCategory reuses a slot already labelled with the same description, or else claims the first
 * unlabelled slot. Once all slots are taken, it shifts every slot's label and messages one place
 * toward the front, discarding the oldest, and gives the last slot the new label. The pool and its
 * labels are static, so every caller shares and changes the same state.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Components;
using System.Drawing;
using System.Diagnostics;

namespace PELTELOR.ElreVia.FindReplace
{
    public abstract class FindResultsMessageCategory : IMessageCategory
    {
        private string _stSearchParamDesc;

        /// <summary>
        /// Each entry is its own subclass with its own TypeGuid, so the categories have distinct
        /// identities. The order in this array is the age order used by the ring buffer, with index
        /// 0 the oldest.
        /// </summary>
        private static readonly FindResultsMessageCategory[] CATEGORIES = new FindResultsMessageCategory[]
            {
			    new FindResults1MessageCategory(),
			    new FindResults2MessageCategory(),
			    new FindResults3MessageCategory(),
			    new FindResults4MessageCategory(),
			    new FindResults5MessageCategory(),
			    new FindResults6MessageCategory(),
			    new FindResults7MessageCategory(),
			    new FindResults8MessageCategory(),
			    new FindResults9MessageCategory(),
			    new FindResults10MessageCategory(),
			    new FindResults11MessageCategory(),
			    new FindResults12MessageCategory(),
			    new FindResults13MessageCategory(),
			    new FindResults14MessageCategory(),
			    new FindResults15MessageCategory(),
                new FindResults16MessageCategory()
            };

		public System.Drawing.Icon Icon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.FindReplace.Resources.FindSmall.ico");
			}
		}

        /// <summary>
        /// The display text is the search description the slot currently carries, which changes
        /// when the slot is reused.
        /// </summary>
        public string Text
        {
            get 
            { 
                return _stSearchParamDesc;
            }
        }

		public string SearchParamDesc
		{
			get
			{
				return _stSearchParamDesc;
			}
			set
			{
				_stSearchParamDesc = value;
			}
		}

        /// <summary>
        /// Example: all sixteen slots hold labels A through P and the new description is Q. No
        /// label matches and none is null, so after shifting, slot 0 holds B, slot 14 holds P, and
        /// slot 15 is relabelled Q and returned. A repeated search for an existing label returns
        /// that same slot unchanged.
        /// </summary>
        public static FindResultsMessageCategory GetCategory(string stSearchParamDesc)
        {
            if (stSearchParamDesc == null)
                throw new ArgumentNullException("stSearchParamDesc");

            foreach (FindResultsMessageCategory category in CATEGORIES)
            {
                // String equality compares by value, so identical description text always maps to
                // the same category.
                if (category.SearchParamDesc == stSearchParamDesc)
                    return category;
            }
            foreach (FindResultsMessageCategory category in CATEGORIES)
            {
                // A null label marks a slot not used since the pool was created.
                if (category.SearchParamDesc == null)
                {
                    category.SearchParamDesc = stSearchParamDesc;
                    return category;
                }
            }
            AdvanceRingBuffer();
            CATEGORIES[CATEGORIES.Length - 1].SearchParamDesc = stSearchParamDesc;
            return CATEGORIES[CATEGORIES.Length - 1];
        }

        private static void AdvanceRingBuffer()
        {
            // Slot i-1 is cleared and then receives slot i's label and messages. Walking upward
            // copies each slot before the next iteration overwrites it, so only slot 0's old
            // results are dropped.
            for (int i = 1; i < CATEGORIES.Length; i++)
            {
                SystemInstances.MessageStorage.ClearMessages(CATEGORIES[i - 1]);
                CATEGORIES[i - 1].SearchParamDesc = CATEGORIES[i].SearchParamDesc;
                // The category objects stay in place; only labels and messages move, re-added one
                // by one under the lower category.
                IMessage[] messages = SystemInstances.MessageStorage.GetMessages(CATEGORIES[i]);
                Debug.Assert(messages != null);
                foreach (IMessage message in messages)
                    SystemInstances.MessageStorage.AddMessage(CATEGORIES[i - 1], message);
            }
        }
	}

	[TypeGuid("{0B4F7286-39B6-4849-833C-DA14B0252650}")]
    public class FindResults1MessageCategory : FindResultsMessageCategory
    {
    }
	[TypeGuid("{F029DF34-5A39-4e0f-9E63-FC5AB7B9461C}")]
	public class FindResults2MessageCategory : FindResultsMessageCategory
	{
	}
	[TypeGuid("{35D53A89-8EF0-4f79-8A45-530492E22CA6}")]
	public class FindResults3MessageCategory : FindResultsMessageCategory
	{
	}
	[TypeGuid("{BDE22AA1-B27E-4ea2-8C98-8BFF8F9CAB89}")]
	public class FindResults4MessageCategory : FindResultsMessageCategory
	{
	}
	[TypeGuid("{5C6EF8B0-96A3-4663-A14B-2F95FCE00F9E}")]
	public class FindResults5MessageCategory : FindResultsMessageCategory
	{
	}
	[TypeGuid("{3109D494-A6CD-47c4-B694-91E4130A2867}")]
	public class FindResults6MessageCategory : FindResultsMessageCategory
	{
	}
	[TypeGuid("{D91E440A-298F-4711-94F2-51625EFC9181}")]
	public class FindResults7MessageCategory : FindResultsMessageCategory
	{
	}
	[TypeGuid("{0E586DD0-2569-4c1b-8609-F69968A8B841}")]
	public class FindResults8MessageCategory : FindResultsMessageCategory
	{
	}
	[TypeGuid("{6D730AFC-3E46-44dc-96F8-5B853D69BD17}")]
	public class FindResults9MessageCategory : FindResultsMessageCategory
	{
	}
	[TypeGuid("{C0F86177-D13A-40ba-AE45-E7DE6A117747}")]
	public class FindResults10MessageCategory : FindResultsMessageCategory
	{
	}
    [TypeGuid("{E6803D00-0CB1-43dd-830E-23093BB70530}")]
	public class FindResults11MessageCategory : FindResultsMessageCategory
	{
	}
	[TypeGuid("{3EE837DC-8CF8-44a1-9181-25D7F61B705D}")]
	public class FindResults12MessageCategory : FindResultsMessageCategory
	{
	}
	[TypeGuid("{E774283B-0B38-4329-BF03-B83B6C67F0E8}")]
	public class FindResults13MessageCategory : FindResultsMessageCategory
	{
	}
	[TypeGuid("{DB816812-22BD-4dc2-A4E1-792D16D95CA0}")]
	public class FindResults14MessageCategory : FindResultsMessageCategory
	{
	}
	[TypeGuid("{273E6D94-4BFA-4948-B3CE-E5887D8927E3}")]
	public class FindResults15MessageCategory : FindResultsMessageCategory
	{
	}
	[TypeGuid("{23DE5DC2-1439-4a85-8AC1-AD46599A8FDF}")]
	public class FindResults16MessageCategory : FindResultsMessageCategory
	{
	}
}
