/*
 * Plain data holders for linking Excel ranges. CrossfireLinkSourceInfo keeps one workbook's
 * header, worksheet names, ranges grouped by sheet name and password. CrossfireLinkTreeItem is a
 * recursive node with a kind, display text and child list. LinkItemInfo pairs a tree item with a
 * document container identity and rejects null for either.
 */
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Crossfire.Managers.DataProviders;
using System;
using System.Collections.Generic;

namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking
{
	public class LinkItemInfo
	{
		public CrossfireLinkTreeItem CrossfireLinkTreeItem { get; }

		public ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity Id { get; }

		public LinkItemInfo(CrossfireLinkTreeItem crossfireLinkTreeItem, ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity id)
		{
			CrossfireLinkTreeItem = crossfireLinkTreeItem ?? throw new ArgumentNullException(nameof(crossfireLinkTreeItem));
			Id = id ?? throw new ArgumentNullException(nameof(id));
		}
	}

	public class CrossfireLinkSourceInfo
	{
		public LibraryObjectHeader MyHeader;
		public List<string> MyWorkSheets;
		public Dictionary<string, List<LinkManagementProvider.ExcelRangeInfo>> MyRangeInfos = 
			new Dictionary<string, List<LinkManagementProvider.ExcelRangeInfo>>();
		public string MyPassword = string.Empty;
	}

	public class CrossfireLinkTreeItem
	{
		public enum NodeType
		{
			Root,
			Parent,
			Range,
			None
		}

		public string DisplayName;

		/// <summary>
		/// Items start as None until the tree builder assigns Root, Parent or Range.
		/// </summary>
		public NodeType MyType = NodeType.None;

		public LinkManagementProvider.ExcelRangeInfo MyRangeInfo;

		public LibraryObjectHeader MyHeader;

		public string MyPassword = string.Empty;

		/// <summary>
		/// Initialised empty so builders can add children without a null check.
		/// </summary>
		public List<CrossfireLinkTreeItem> MyChildren = 
			new List<CrossfireLinkTreeItem>();
	}
}
