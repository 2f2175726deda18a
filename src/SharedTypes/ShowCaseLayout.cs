/*
 * Stores the showcase tabs, their order and page links as lists in MongoDB, and produces text
 * reports from them. ToString lists every entry, and Track compares this layout against another by
 * index and reports what differs. CopyTo builds a fresh layout whose lists are new copies, so
 * editing the copy leaves this instance's lists untouched.
 */
using System.Collections.Generic;
using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
	public class ShowCaseLayout : ITrackable
	{
		/// <summary>
		/// These constants serve as the BSON element names of the properties below.
		/// </summary>
		[BsonIgnore]
		public const string SHOWCASE_TABS = "showcaseTabs";
		[BsonIgnore]
		public const string SHOWCASE_ORDER = "showcaseOrder";
		[BsonIgnore]
		public const string PAGE_COUNT_LINK = "pageCountLink";
		[BsonIgnore]
		public const string REVISION = "revision";
		
		uint m_showCaseLayoutId;
		List<string> m_showcaseTabs;
		List<int> m_showcaseOrder;
		List<int> m_pageCountLink;
		int m_revision;

		/// <summary>
		/// Lists start empty rather than null, so ToString and Track work on a new layout.
		/// </summary>
		public ShowCaseLayout()
		{
			m_showcaseTabs = new List<string>();
			m_showcaseOrder = new List<int>();
			m_pageCountLink = new List<int>();
			m_revision = 0;
		}

		[Member(0)]
		[BsonId]
		public uint showCaseLayoutId 
		{
			get {return m_showCaseLayoutId;} 
			set {m_showCaseLayoutId = value;}
		}

		[Member(1)]
		[BsonElement(SHOWCASE_TABS)]
		public List<string> showcaseTabs 
		{
			get {return m_showcaseTabs;}
			set {m_showcaseTabs = value; }
		}
		
		[Member(2)]
		[BsonElement(SHOWCASE_ORDER)]
		public List<int> showcaseOrder 
		{
			get {return m_showcaseOrder;}
			set {m_showcaseOrder = value; }
		}

		[Member(3)]
		[BsonElement(PAGE_COUNT_LINK)]
		public List<int> pageCountLink
		{
			get { return m_pageCountLink; }
			set { m_pageCountLink = value; }
		}

		[Member(4)]
		[BsonElement(REVISION)]
		public int revision
		{
			get { return m_revision; }
			set { m_revision = value; }
		}

		/// <summary>
		/// Prints a header per list, then one formatted line per item.
		/// </summary>
		public override string ToString ()
		{
			string result = string.Empty;
			result += "ShowcaseTabs" + "\n";
			result += ListToString(showcaseTabs, "tab: {0}\n");
			result += "ShowcaseOrder" + "\n";
			result += ListToString(showcaseOrder, "order: {0}\n");
			result += "PageCountLink" + "\n";
			result += ListToString(pageCountLink, "link to page : {0}\n");
			return result;
		}

		/// <summary>
		/// Throws InvalidCastException if changedObj is not a ShowCaseLayout; only the three lists
		/// are compared, and the revision is not.
		/// </summary>
		public string Track (object changedObj)
		{
			ShowCaseLayout changedLayout = (ShowCaseLayout)changedObj;
			string result = string.Empty;			
			result += TrackLists(showcaseTabs, changedLayout.showcaseTabs, "changed: {0}\n", "removed: {0}\n", "added: {0}\n");

			result += TrackLists (showcaseOrder, changedLayout.showcaseOrder, "changed: {0}\n", "removed: {0}\n", "added: {0}\n");
			result += TrackLists (pageCountLink, changedLayout.pageCountLink, "changed: {0}\n", "removed: {0}\n", "added: {0}\n");
			

			return result;
		}

		/// <summary>
		/// List copy constructors give the copy its own lists, but they hold the same elements.
		/// </summary>
		public void CopyTo (ref ShowCaseLayout toLayout)
		{
			ShowCaseLayout copyLayout = new ShowCaseLayout();
			copyLayout.showcaseOrder = new List<int>(showcaseOrder);
			copyLayout.showcaseTabs = new List<string>(showcaseTabs);
			copyLayout.pageCountLink = new List<int>(pageCountLink);
			toLayout = copyLayout;
		}

		/// <summary>
		/// Compares the two lists index by index; a change reports the new value. If the original
		/// is longer, its extra items are reported as removed, and otherwise the changed list's
		/// extra items are reported as added. For example, [3,5,7] against [3,6] gives "changed: 6"
		/// and then "removed: 7".
		/// </summary>
		string TrackLists <T> (List<T> originalList, List<T> changedList, string changedFormat, string removedFormat, string newFormat)
			where T : IComparable
		{
			string result = string.Empty;                
			if (originalList.Count > changedList.Count) 
			{
				for (int i = 0; i < originalList.Count; i++)
				{
					if (i < changedList.Count)
					{
						T changedTab = originalList[i];
					if (changedTab.CompareTo(changedList[i]) != 0)	
					{
						result += string.Format(changedFormat, changedList[i]);
					}
					}
					else
					{
						result += string.Format(removedFormat, originalList[i]);						
					}
				}
			}
			else
			{
				// Equal lengths also land here, so only changes are reported.
				for (int i = 0; i < changedList.Count; i++)
				{
					if (i < originalList.Count)
					{
						if (originalList[i].CompareTo(changedList[i]) != 0)	
						{
							result += string.Format(changedFormat, changedList[i]);
						}
					}
					else
					{
							result += string.Format(newFormat, changedList[i]);
					}
					
				}
			}
			return result;
		}

		/// <summary>
		/// Builds the text by applying the format to each item in list order.
		/// </summary>
		string ListToString <T> (List<T> list, string format)
		{
			string result = string.Empty;
			foreach (T item in list) 
			{
				result += string.Format (format, item);					
			}
			return result;
		}
	}
}
