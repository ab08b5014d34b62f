/*
 * Supplies the tree model behind a FastTreeView and the helpers around it. Each DisplayNode
 * records its depth, expanded state and row in the view. Expanding a node lists its children,
 * sorts them with a comparer picked from the first child and inserts them below the node's row.
 * Collapsing counts the rows that have to be removed. DisplayNodeX keeps children as a singly
 * linked list reached through overridable FirstChild, Next and Parent properties, which
 * DisplayNodeXEnumerator walks. Export walks the same tree depth first, writing one XML element or
 * one indented CSV line per node.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Soap;
using Microsoft.Win32;
using System.Xml;

namespace DrariRio.Util
{
	/// <summary>
	/// Toolbar button that keeps the command text it stands for next to its tooltip.
	/// </summary>
	public class CommanderToolBarButton : ToolBarButton
		{
			public CommanderToolBarButton(string name, string toolTipText, string commandText)
				:base(name)
			{
				this.ToolTipText = toolTipText;
				this.commandText = commandText;
			}
			
			public string commandText;
		}

	public class RegisterDLL
		{
			static bool initialized = false;
			
			[DllImport("manProf.dll")] private static extern int
				DllRegisterServer();

			static RegisterDLL()
				{
				}

			/// <summary>
			/// Runs the native registration once per process. After one call returns zero, later
			/// calls return true without calling native code again. Any nonzero result throws, so a
			/// returning call always yields true.
			/// </summary>
			public static bool Register()
				{
					if (!initialized)
						{
							Win32.SetEnvironmentVariable("NoDrariRioPipeServer", "");	// register, doesn't wait for external process
							// Zero is the success code, and the environment variable set just
							// before exists only for the length of this call.
							int h = DllRegisterServer();
							Win32.SetEnvironmentVariable("NoDrariRioPipeServer", null);	// unset
							if (h == 0)
								initialized = true;
							else
								throw new Exception("Couldn't register gcNET.dll");
						}
					return initialized;
				}
		}


	public class Misc
	{
			[DllImport("gcNET.dll", CharSet=CharSet.Unicode)]
			public static extern bool UserEscapeKeyX();
			
		/// <summary>
		/// Shows the full exception text, stack trace included, in a modal box that has only an OK
		/// button.
		/// </summary>
		public static void ExceptionAction(Exception e)
			{
				MessageBox.Show(e.ToString(), "DrariRio.net", MessageBoxButtons.OK);
			}
		
		/// <summary>
		/// Trims the text, then parses it as hexadecimal after a 0x or 0X prefix and as decimal
		/// otherwise, so " 0x1F " gives 31 and "42" gives 42. Malformed or out-of-range text makes
		/// Convert throw.
		/// </summary>
		public static uint ToUInt32(string s)
			{
				s = s.Trim();
				if (s.Length >= 2 && s[0] == '0' && (s[1] == 'x' || s[1] == 'X'))
					return Convert.ToUInt32(s.Remove(0, 2), 16);
				return Convert.ToUInt32(s, 10);
			}
		
		/// <summary>
		/// Keeps the text after the last dot, so "System.Collections.ArrayList" becomes "ArrayList"
		/// and a name without dots comes back whole.
		/// </summary>
		public static string TrimTypeName(string fullName)
			{
				string[] nameParts = fullName.Split(new Char[] {'.'});
				if (nameParts.Length > 0)
					return nameParts[nameParts.Length - 1];
				return fullName;
			}
	}
	
	/// <summary>
	/// Writes a tree as delimited text, one node per line, indented two spaces per nesting level.
	/// Each WriteStartCol must be paired with a WriteColEnd, nested the same way the tree is.
	/// </summary>
	public class			CsvWriter
	{
		public		CsvWriter(StreamWriter sw, string delimiter)
			{
				this.delimiter = delimiter;
				this.sw = sw;
			}
		
		/// <summary>
		/// If the previous node's line is still open it is ended first, which is how a child lands
		/// on the line after its parent. Level then grows, so the node's children indent further.
		/// </summary>
		public void WriteStartCol(string s)
			{
				if (col > 0)
					sw.WriteLine();
				col = 1;
				sw.Write(new string(' ', 2*level));
				sw.Write(s);
				level++;
			}
		
		public void WriteCol(string s)
			{
				// The delimiter goes before each further column, so the first column never gets a
				// leading one.
				sw.Write(delimiter);
				sw.Write(s);
				col++;
			}
		
		/// <summary>
		/// Trace for a parent with one child: the parent's start sets col 1 and level 1. The
		/// child's start ends the parent's line and sets level 2. The child's end ends its own line
		/// and sets col 0, so the parent's end only drops level to 0 and writes no empty line.
		/// </summary>
		public void WriteColEnd()
			{
				level--;
				if (col > 0)
				{
					col = 0;
					sw.WriteLine();
				}
			}
		
		public void Close()
			{
			}
		
		/// <summary>
		/// level is the current indent depth, and col is the number of columns on the open line,
		/// with zero meaning no line is open.
		/// </summary>
		int level = 0;
		int col = 0;
		string delimiter;
		StreamWriter sw;
	}

		/// <summary>
		/// Base for every row in the tree view: rendering, sorting and export all go through the
		/// per-column virtual methods, and the public fields record where the node sits in the
		/// view.
		/// </summary>
		[Serializable]
	public abstract class DisplayNode : IEnumerable
		{
			public bool bIsExpanded = false;
			public bool bDirty = false;
			/// <summary>
			/// Set to one more than the parent's depth whenever children are displayed, and used by
			/// GetIndent.
			/// </summary>
			public uint displayDepth = 0;
			/// <summary>
			/// A value of -1 means the node has no row; export without bAllRows, Collapse, SetDirty
			/// and EnsureDisplayed all test for it.
			/// </summary>
			public int displayRow = -1;
		
			////////////////////////////////////////////////////////////
			// Containment, virtual methods
			////////////////////////////////////////////////////////////

			public virtual bool NeedsRefresh()
				{
					return false;
				}
			
			/// <summary>
			/// Spaces and commas become underscores and % becomes "percent", then XmlConvert
			/// escapes whatever is still not allowed in a name, so "Total %" becomes
			/// "Total_percent".
			/// </summary>
			private static string xmlSafe(string s)
				{
					s = s.Replace(' ', '_');
					s = s.Replace(',', '_');
					s = s.Replace("%", "percent");
					s = XmlConvert.EncodeLocalName(s);
					return s;
				}
		
			/// <summary>
			/// Column 0 always names the element whatever bCols[0] holds. Each ticked column from
			/// index 1 on becomes an attribute named from colNames, and the children nest inside.
			/// Without bAllRows, a node that has no row is skipped together with its whole subtree.
			/// </summary>
			public virtual void		ExportXml
				(XmlWriter xml, bool bAllRows, bool[] bCols, 
				string[] colNames, object context)
				{
					if (bAllRows || displayRow >= 0)
					{
						xml.WriteStartElement(xmlSafe(GetSafeColumnText(0, context)));
						for (int i=1; i<bCols.Length; i++)
							if (bCols[i])
								xml.WriteAttributeString(
									xmlSafe(colNames[i]),
									GetSafeColumnText(i, context));
						foreach (DisplayNode child in this)
							child.ExportXml(xml, bAllRows, bCols, colNames, context);
						xml.WriteEndElement();
					}
				}
		
			public enum ExportType {csvExcel, csv, xml}
			
			/// <summary>
			/// Same walk as ExportXml, but through a CsvWriter, so children come out as indented
			/// lines after their parent.
			/// </summary>
			public virtual void		ExportCsv
				(CsvWriter csv, bool bAllRows, bool[] bCols, 
				string[] colNames, object context, ExportType exportType)
				{
					if (bAllRows || displayRow >= 0)
					{
						csv.WriteStartCol(GetCsvColumnText(0, context, exportType));
						for (int i=1; i<bCols.Length; i++)
							if (bCols[i])
								csv.WriteCol(GetCsvColumnText(i, context, exportType));
						foreach (DisplayNode child in this)
							child.ExportCsv(csv, bAllRows, bCols, colNames, context, exportType);
						csv.WriteColEnd();
					}
				}
		
			public virtual System.Drawing.StringFormat GetColStringFormat(int col)
				{
					return null;
				}
	
			/// <summary>
			/// Default text is the numeric value when the column has one, and empty otherwise.
			/// </summary>
			public virtual string GetColumnText(int col, object context)
				{
					if (HasValue(col))
						return GetValue(col).ToString();
					return "";
				}

			public virtual System.Drawing.Brush GetColumnBrush
				(int col, System.Drawing.Brush defaultBrush)
				{
					return defaultBrush;
				}

			/// <summary>
			/// Never throws and never returns null: null becomes an empty string and an exception
			/// becomes a message string, so one node cannot stop an export.
			/// </summary>
			public virtual string GetSafeColumnText(int col, object context)
				{
					try
					{
						return GetColumnText(col, context) ?? "";
					}
					catch (Exception e)
					{
						return string.Format("GetSafeColumnText {0}", e.Message);
					}
				}

			/// <summary>
			/// Plain csv quotes the text where needed, while the Excel form removes every comma
			/// instead.
			/// </summary>
			public virtual string GetCsvColumnText(int col, object context, ExportType exportType)
				{
					if (exportType == ExportType.csv)
						return csvQuote(GetSafeColumnText(col, context));
					return csvExcel(GetSafeColumnText(col, context));
				}

			static string csvExcel(string s)
				{
					return s.Replace(",", "");
				}

			/// <summary>
			/// Text with no quote or comma is left as it is; otherwise each quote is doubled and
			/// the whole is wrapped in quotes, so a"b becomes "a""b".
			/// </summary>
			static string csvQuote(string s)
				{
					if (s.IndexOf('"') == -1 && s.IndexOf(',') == -1)
						return s;
					string s2 = s.Replace("\"", "\"\"");
					return string.Format("\"{0}\"", s2);
				}

			public virtual void ShowDetails(FastTreeView view)
				{
				}

			/// <summary>
			/// Numeric columns sort by GetValue and others by GetColumnText. DisplayChildren asks
			/// only the first child, so that child's choice applies to every sibling.
			/// </summary>
			public virtual System.Collections.IComparer GetComparer(
				int col, bool bCaseSensitive, object context)
				{
					if (HasValue(col))
						return new DisplayNodeValueComparer(col, bCaseSensitive);
					return new DisplayNodeTextComparer(col, bCaseSensitive, context);
				}
		
			/// <summary>
			/// A subclass that returns true here also needs GetValue, which then drives both the
			/// shown text and the sort.
			/// </summary>
			public virtual bool HasValue(int col)
				{
					return false;
				}
			public virtual long GetValue(int col)
				{
					return 0;
				}
			public virtual double GetImageFractionalValue()
				{
					return double.NegativeInfinity;
				}

			/// <summary>
			/// Returns the view state to that of a node that was never shown, and leaves the
			/// children untouched.
			/// </summary>
			public void			Reset()
				{
					bDirty = false;
					bIsExpanded = false;
					displayDepth = 0;
					this.displayRow = -1;
				}

			////////////////////////////////////////////////////////////
			// Containment, virtual methods
			////////////////////////////////////////////////////////////

			public virtual IEnumerator GetEnumerator()
				{
					return new DisplayNodeXEnumerator(null);
				}
			public virtual bool HasChild()
				{
					IEnumerator enumer = GetEnumerator();
					return enumer != null && enumer.MoveNext();
				}
			
			////////////////////////////////////////////////////////////
			// Non virtual methods
			////////////////////////////////////////////////////////////

			public virtual void InitLate()
				{
	            	// Subclasses initalize here.
	            	// Subclasses can't touch displayDepth here.
	            	// They do their stuff during InitLazy walk.
				}

			/// <summary>
			/// Does nothing if the node is already expanded. InitLate runs before the flag is set
			/// and before the children are inserted, so a subclass can build its children there.
			/// </summary>
			public void Expand(FastTreeView view)
				{
					if (!bIsExpanded)
					{
						InitLate();
	
						bIsExpanded = true;
						DisplayChildren(view);
					}
				}
			
			public int ChildCount()
				{
					int n = 0;
					foreach (object o in this)
						n += 1;
					return n;
				}
			
			/// <summary>
			/// Depths are given to every child before the empty check. The list is then sorted by
			/// the view's sort column and case setting when sorting is on, and inserted right after
			/// this node's row. bIsExpanded is neither checked nor changed here.
			/// </summary>
			public void DisplayChildren(FastTreeView view)
				{
					System.Collections.ArrayList arr = new System.Collections.ArrayList();
					foreach (object o in this)
					{
						DisplayNode child = (DisplayNode) o;
						arr.Add(child);
						child.displayDepth = 1 + displayDepth;
					}
	
					if (arr.Count == 0)
						return;
	
					DisplayNode firstChild = (DisplayNode) arr[0];
					if (view.bEnableSort)
						arr.Sort(firstChild.GetComparer(view.sortCol, view.bCaseSensitive, view.itemContext));
					view.InsertRange(displayRow + 1, arr);
				}
			
			/// <summary>
			/// Only an expanded node does anything. Children whose displayRow is still -1 get a
			/// depth, are marked dirty and are inserted after this node's row. Returns how many
			/// rows were added, or zero when collapsed.
			/// </summary>
			public int DisplayNewChildren(FastTreeView fastTreeView)
				{
					if (bIsExpanded)
					{
						System.Collections.ArrayList arr = new ArrayList();
						foreach (DisplayNode child in this)
							if (child.displayRow == -1)
							{
								child.displayDepth = 1 + displayDepth;
								child.bDirty = true;
								arr.Add(child);
							}
						if (arr.Count > 0)
							fastTreeView.InsertRange(displayRow + 1, arr);
						return arr.Count;
					}
					return 0;
				}

			/// <summary>
			/// Re-inserts the children of each expanded node depth first, so a changed sort setting
			/// reaches every visible level.
			/// </summary>
			public void SortAndShow(FastTreeView view)
				{
					if (bIsExpanded)
					{
						DisplayChildren(view);
						foreach (DisplayNode child in this)
							child.SortAndShow(view);
					}
				}
		
			/// <summary>
			/// The rows removed start just below this node and are exactly the number Collapse
			/// counted; ItemCount shrinks by the same number to stay in step with displayList.
			/// </summary>
			public void ExpandOrCollapse(FastTreeView view)
				{
					if (!bIsExpanded)
						Expand(view);
					else
					{
						int nRowsToCollapse = Collapse();
						view.ItemCount -= nRowsToCollapse;
						view.displayList.RemoveRange(displayRow + 1, nRowsToCollapse);
					}
				}
			
			/// <summary>
			/// Expands this node if needed, then recurses into every child, so the whole subtree
			/// ends up expanded.
			/// </summary>
			public void ExpandAll(FastTreeView view)
				{
					if (!bIsExpanded)
						ExpandOrCollapse(view);
					foreach (DisplayNode node in this)
						node.ExpandAll(view);
				}

			/// <summary>
			/// Only a node that has a row is listed, and only on its first dirtying, so no node is
			/// listed twice until bDirty is cleared.
			/// </summary>
			public void SetDirty(System.Collections.ArrayList dirtyList)
				{
					if (displayRow != -1 && !bDirty)
					{
						bDirty = true;
						dirtyList.Add(this);
					}
				}

			public void SetDirty()
				{
					bDirty = true;
				}


			/// <summary>
			/// For a node with no row, the ancestors are handled first from the root down, and each
			/// one is then expanded so that the row below it appears.
			/// </summary>
			public void EnsureDisplayed(FastTreeView view)
				{
					if (displayRow == -1)
					{
						DisplayNode parent = GetParent();
						if (parent != null)
						{
							parent.EnsureDisplayed(view);
							// All back pointers aren't strong!
							parent.Expand(view);
						}
					}
				}
			
			/// <summary>
			/// Returns the number of rows held by visible descendants and marks them as having no
			/// row. Example: with two children where the first is expanded with three shown
			/// children, the count is (1 + 3) + 1 = 5.
			/// </summary>
			public virtual int Collapse()
				{
					int n = 0;

					if (bIsExpanded)
					{
						bIsExpanded = false;
						foreach (DisplayNode child in this)
						{
							if (child.bIsExpanded)
							{
								n += 1 + child.Collapse();
								child.bIsExpanded = false;
							}
							else
							 	if (child.displayRow != -1)
								n += 1;
							child.displayRow = -1;
						}
					}
					return n;
				}

			public virtual DisplayNode GetParent()
				{
					return null;
				}
			public virtual DisplayNode GetRoot()
				{
					DisplayNode root = this;
					while (root.GetParent() != null)
						root = root.GetParent();
					return root;
				}
			public virtual DisplayNode GetChild()
				{
					return null;
				}
			
			/// <summary>
			/// Three spaces per depth, then a marker: three spaces for a leaf, "-- " for an
			/// expanded node and "+ " for a collapsed one. An expanded node at depth 2 yields six
			/// spaces followed by "-- ".
			/// </summary>
			public virtual string GetIndent()
				{
					string s = new string(' ', 3*(int)displayDepth);
					if (!HasChild())
						s = s + "   ";
					else if (bIsExpanded)
						s = s + "-- ";
					else
						s = s + "+ ";
					return s;
				}
		}

	/// <summary>
	/// Leaf node with up to two fixed text columns; any other column returns null, which
	/// GetSafeColumnText turns into empty text.
	/// </summary>
	public class TextNode : DisplayNode
		{
			public TextNode(string text)
				{
					text1 = text;
				}
			public TextNode(string text1, string text2)
				{
					this.text1 = text1;
					this.text2 = text2;
				}

			public override string GetColumnText(int col, object context)
				{
					switch (col)
					{
						case 0:		return text1;
						case 1:		return text2;
					}
					return null;
				}
			
			public override IEnumerator GetEnumerator()
				{
					return new DisplayNodeXEnumerator(null);
				}
			
			public string text1;
			public string text2;
		}

		/// <summary>
		/// Children form a singly linked list: FirstChild points to the first child, each child's
		/// Next to its sibling, and Parent back up. The base properties store nothing, since reads
		/// give null and writes are discarded, so a subclass must override them for any links to
		/// exist.
		/// </summary>
		[Serializable]
	public abstract class DisplayNodeX: DisplayNode
		{
			/// <summary>
			/// Prepends in constant time, so children added this way enumerate newest first.
			/// </summary>
			public virtual void AddChild(DisplayNodeX node)
				{
					node.Parent = this;
					node.Next = this.FirstChild;
					this.FirstChild = node;
					bDirty = true;
				}

			/// <summary>
			/// Appends by walking to the last sibling, so the cost grows with the number of
			/// children already present.
			/// </summary>
			public virtual void AddLastChild(DisplayNodeX newChild)
				{
					newChild.Parent = this;
					DisplayNodeX c = FirstChild;
					if (c == null)
						FirstChild = newChild;
					else
					{
						while (c.Next != null)
							c = c.Next;
						c.Next = newChild;
					}
					bDirty = true;
				}

			/// <summary>
			/// Unlinks the target from the sibling chain. A target that is not a child leaves the
			/// chain unchanged, but this node is still marked dirty.
			/// </summary>
			public virtual void RemoveChild(DisplayNodeX target)
				{
					if (this.FirstChild == target)
						this.FirstChild = target.Next;
					else
					{
						for (DisplayNodeX node = this.FirstChild; node != null; node = node.Next)
						{
							if (node.Next == target)
							{
								node.Next = target.Next;
								break;
							}
						}
					}
					bDirty = true;
				}

			public override IEnumerator GetEnumerator()
				{
					return new DisplayNodeXEnumerator(FirstChild);
				}
			
			/// <summary>
			/// Counts ancestors through Parent, so a root is at depth 0.
			/// </summary>
			public virtual int GetDepth()
				{
					int depth=0;
					for (DisplayNodeX parent = Parent; parent != null; parent = parent.Parent)
						depth++;
					return depth;
				}

			public virtual DisplayNodeX Parent
				{
					get
					{
						return null;
					}
					set
					{}
				}
			public virtual DisplayNodeX Next
				{
					get
					{
						return null;
					}
					set
					{}
				}
			public virtual DisplayNodeX FirstChild
				{
					get
					{
						return null;
					}
					set
					{}
				}

			////////////////////////////////////////////////////////////
			// Non virtual methods
			////////////////////////////////////////////////////////////

			public override DisplayNode GetParent()
				{
					return Parent;
				}

			public override bool HasChild()
				{
					return FirstChild != null;
				}

			/// <summary>
			/// Marks this node and its ancestors stale and dirty, stopping at the first ancestor
			/// that is already stale, so every ancestor of a stale node is stale too.
			/// </summary>
			public void SetStale()
				{
					if (!bStale)
					{
						bStale = true;
						bDirty = true;
						if (Parent != null)
							Parent.SetStale();
					}
				}

			/// <summary>
			/// Clears staleness downward, descending only into stale children. Because the
			/// ancestors of a stale node are stale, a call on the root reaches all of them.
			/// </summary>
			public virtual void ResetStale()
				{
					if (bStale)
					{
						foreach (DisplayNodeX childNode in this)
							childNode.ResetStale();
						bStale = false;
					}
				}

			public bool bStale;
		}

	/// <summary>
	/// Walks the sibling chain from a given first node; a null current means the walk has not
	/// started, so the first MoveNext yields the first node.
	/// </summary>
	public class DisplayNodeXEnumerator: IEnumerator
		{
			public DisplayNodeXEnumerator(DisplayNodeX _first)
				{
					this.first = _first;
					current = null;
				}

			bool IEnumerator.MoveNext()
				{
					if (current == null)
						current = first;
					else
						current = current.Next;
					return current != null;
				}

			void IEnumerator.Reset()
				{
					current = null;
				}

			/// <summary>
			/// Reading Current before MoveNext, or after MoveNext returned false, throws.
			/// </summary>
			object IEnumerator.Current 
				{
					get 
					{
						if (current == null)
							throw new InvalidOperationException("IEnumerator has no Current");
						return current;
					}
				}

			DisplayNodeX current;
			DisplayNodeX first;
		}

	/// <summary>
	/// Orders nodes by the text of one column, ignoring case unless bCaseSensitive is set.
	/// </summary>
	class DisplayNodeTextComparer: IComparer
	{
		int col;
		bool bCaseSensitive;
		object context;

		public DisplayNodeTextComparer(int col, bool bCaseSensitive, object context)
		{
			this.col = col;
			this.bCaseSensitive = bCaseSensitive;
			this.context = context;
		}

		int IComparer.Compare(object x, object y)
			{
				DisplayNode node1 = (DisplayNode) x;
				DisplayNode node2 = (DisplayNode) y;
				return string.Compare(node1.GetColumnText(col, context), node2.GetColumnText(col, context), !bCaseSensitive);
			}
	}
	
	/// <summary>
	/// Orders nodes by GetValue of one column, with the sign flipped so that larger values come
	/// first.
	/// </summary>
	class DisplayNodeValueComparer: IComparer
	{
		int col;
		bool bCaseSensitive;

		public DisplayNodeValueComparer(int col, bool bCaseSensitive)
		{
			this.col = col;
			this.bCaseSensitive = bCaseSensitive;
		}

		int IComparer.Compare(object x, object y)
			{
				DisplayNode node1 = (DisplayNode) x;
				DisplayNode node2 = (DisplayNode) y;
				long u = node1.GetValue(col);
				long v = node2.GetValue(col);
				return -((IComparable) u).CompareTo(v);
			}
	}
}
