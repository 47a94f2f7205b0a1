/*
 * Serves a table view from cells built ahead of time and held in memory. UIKit asks for section
 * counts, row counts, heights, cells and header and footer titles, and the answers are read by
 * index from Sections and SectionNames. Callers fill those lists before the table loads its data.
 */
using System.Collections.Generic;
using MonoTouch.Foundation;
using MonoTouch.UIKit;
using System;

namespace MonoTouch.Design {
	public class DesignTableViewSource : UITableViewSource {
		// One entry per section, containing the list of cells
		public List<List<UITableViewCell>> Sections { get; set; }
		
		// One entry per section, specifying the (Title, Footer) for each section
		public List<Tuple<string, string>> SectionNames { get; private set; }
		
		// Custom row heights, or default zero, for each cell
		public Dictionary<UITableViewCell, float> CustomRowHeight { get; private set; }
		
		public DesignTableViewSource ()
		{
			SectionNames = new List<Tuple<string, string>> ();
			Sections = new List<List<UITableViewCell>> ();
			CustomRowHeight = new Dictionary<UITableViewCell, float> ();
		}

		public override int RowsInSection (UITableView tableview, int section)
		{
			return Sections [section].Count;
		}
		
		public override float GetHeightForRow (UITableView tableView, NSIndexPath indexPath)
		{
			var cell = Sections [indexPath.Section][indexPath.Row];
			// Heights are looked up by cell instance. A cell with no entry falls back to its own
			// frame height.
			float h;
			if (!CustomRowHeight.TryGetValue (cell, out h))
				return cell.Frame.Height;
			return h;
		}

		public override UITableViewCell GetCell (UITableView tableView, NSIndexPath indexPath)
		{
			return Sections[indexPath.Section][indexPath.Row];
		}

		/// <summary>
		/// The section count comes from SectionNames, not Sections, so Sections needs at least as
		/// many entries or RowsInSection and GetCell index out of range.
		/// </summary>
		public override int NumberOfSections (UITableView tableView)
		{
			return SectionNames.Count;
		}

		public override string TitleForHeader (UITableView tableView, int section)
		{
			return SectionNames[section].Item1;
		}

		public override string TitleForFooter (UITableView tableView, int section)
		{
			return SectionNames[section].Item2;
		}
	}
}
