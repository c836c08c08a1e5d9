using System;
using System.Collections;

namespace Eds.DeviceNet.Reader {
	/// <summary>
	/// CommentManager is a class that associates comments with MyASTs
	/// the general rule is: any comment that occurs preceding an entry (starting at column 0) 
	/// and before any empty lines is considered to comment the next entry
	/// </summary>
	public class CommentManager {
		/// <summary>
		/// the instance of this singleton class
		/// </summary>
		public static CommentManager Instance = new CommentManager();



		// no need for external construction
		private CommentManager() {
		}

		/// <summary>
		/// called everytime a new MyAST is constructed
		/// this indicates the end of recording comments of the previous MyAST 
		/// and the begin of recording any comments to the current MyAST
		/// </summary>
		/// <param name="act"></param>
		/// <returns></returns>
		public Comments SetActAST(MyAST act) {
			// Comments gathered before this node are passed to it; afterwards, comments go
			// directly to the node until the next NewLine.
			Comments send = null;
			if (collect != null) {
				send = new Comments(collect);
				collect = null;
			}

			actItem = act;
			newLines = true;
			if (bPushNext) {
				bPushNext = false;
				PushItem();
			}
			return send;
		}

		/// <summary>
		/// called at start of parsing an EDS file
		/// </summary>
		public static void Init() {
			actItem = null;
			newLines = false;
			bPushNext = false;
			items = new ArrayList();
			collect = null;
		}

		/// <summary>
		/// Associate a comment
		/// </summary>
		/// <param name="text"></param>
		/// <param name="line"></param>
		/// <param name="col"></param>
		public void AddComment(string text, int line, int col) {
			// After a new line, or before any node exists, comments are collected for the next
			// node; otherwise they belong to the current one.
			if (actItem == null || !newLines) {
				// no new line can only be a comment directly after the entry
				CollectComment(text, line, col);
			} else
				actItem.Add(text, line, col);
		}

		/// <summary>
		/// Collect comment before the entry
		/// </summary>
		/// <param name="text"></param>
		/// <param name="line"></param>
		/// <param name="col"></param>
		private static void CollectComment(string text, int line, int col) {
			if (collect == null)
				collect = new Comments();
			collect.Add(text, line, col);
		}

		/// <summary>
		/// Associate next comment with next item instead of the last item
		/// useful for associating comments with entries in a section
		/// instead of the section itself
		/// </summary>
		public void PushNextItem() {
			bPushNext = true;
		}

		/// <summary>
		/// called by EDSParse then the Entry name, this pushes the Section AST
		/// and assigns the next comment to the Entry AST
		/// </summary>
		public void PushItem() {
			// Saves the current node as the enclosing level so that later comments can go back to
			// it when PopItem runs.
			if (actItem == null)
				return;
			items.Add(actItem);
		}

		/// <summary>
		/// It is possible to call this more often than expected
		/// if Comments are before a valid entry
		/// </summary>
		public void PopItem() {
			if (items.Count == 0)
				return;
			int ln = items.Count - 1;
			MyAST item = (MyAST)items[items.Count - 1];
			// The saved node becomes current again only when it is on the same line as the current
			// node; otherwise the current node is kept.
			if (item.Line == actItem.Line)
				actItem = item;
			items.RemoveAt(ln);
			if (collect != null) {
				// Pending collected comments go to the current node, not to the next one.
				actItem.Add(collect);
				collect = null;
			}
			newLines = true;
		}

		/// <summary>
		/// Called at the start of a new line, That means
		/// no commentary directly before the entry. This could
		/// either be just after a section header or directly
		/// after an entry. Take care with the detection: within
		/// the entry KEYNAME VALUE there are newline symbols.
		/// So we deactivate the detecting after the first one.
		/// </summary>
		public void NewLine() {
			if (newLines == false)
				return;
			newLines = false;
		}

		private static MyAST actItem;
		private static Comments collect;
		private static bool newLines;
		private static bool bPushNext;

		// Items is a simple ArrayList specifying the current hierarchie
		// which means, the section containing the current entry
		// if we are within a Array, it also contains the enclosing structure
		private static ArrayList items;

	}

	public class Comments {
		/// <summary>
		/// Create empty
		/// </summary>
		public Comments() {
		}

		/// <summary>
		/// Create a copy - a new independent objct that contains the same elements
		/// as the original
		/// </summary>
		/// <param name="other"></param>
		public Comments(Comments other) {
			// Shares the array reference; because every Add creates a new array, changes to either
			// copy do not affect the other.
			data = other.data;
		}

		/// <summary>
		/// Return comment data with given index
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		public CommentData this[int i] {
			get {
				return (CommentData)data[i];
			}
		}

		/// <summary>
		/// Count
		/// </summary>
		public int Count {
			get {
				// Arrays of length 0 give 0 here as well, because the upper bound is -1.
				return data == null ? 0 : data.GetUpperBound(0) - data.GetLowerBound(0) + 1;
			}
		}

		/// <summary>
		/// Add another CommentData object to the end of the comments
		/// </summary>
		/// <param name="text"></param>
		/// <param name="line"></param>
		/// <param name="col"></param>
		public void Add(string text, int line, int col) {
			// Copies into a new array of length n + 1 each time, so adding k comments costs O(k²).
			int n = this.Count;
			CommentData[] news = new CommentData[n + 1];
			news[n] = new CommentData(text, line, col);
			while (n-- > 0)
				news[n] = data[n];
			data = news;
		}

		/// <summary>
		/// Add comments to the end of the comments
		/// </summary>
		/// <param name="other"></param>
		public void Add(Comments other) {
			Add(other, this.Count, 0, other.Count);
		}

		/// <summary>
		/// Creates a new array of length at + (to - from): the first at items are kept from this
		/// collection, followed by the range from..to of other.
		/// </summary>
		private void Add(Comments other, int at, int from, int to) {
			int n = at;
			int count = to - from;
			CommentData[] news = new CommentData[n + count];
			while (count-- > 0)
				news[n + count] = other.data[from + count];
			while (n-- > 0)
				news[n] = this.data[n];
			data = news;
		}

		/// <summary>
		/// Remove 1 comment data element from collection
		/// </summary>
		/// <param name="i"></param>
		public void RemoveAt(int i) {
			// Keeps items 0..i-1, then copies items i+1..Count-1 from itself into the new array,
			// which drops index i.
			if (i >= 0 && i < this.Count) Add(this, i, i + 1, this.Count);
		}


		/// <summary>
		/// A container for storing the text, line and column of a comment
		/// </summary>
		public class CommentData {
			public CommentData() {
			}

			public CommentData(string txt, int ln, int col) {
				text = txt;
				line = ln;
				column = col;
			}

			public string Text {
				get {
					return text;
				}
			}

			public int Line {
				get {
					return line;
				}
			}

			public int Column {
				get {
					return column;
				}
			}

			private string text;
			private int line;
			private int column;
		}

		private CommentData[] data;
	}
}
