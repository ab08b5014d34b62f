/*
 * Holds the tree nodes that a list view shows and the flat list of rows they fill. DisplayNodeXX
 * stores parent, next-sibling and first-child links, which place a node in the tree.
 * TextDisplayNode supplies column text from strings and IntegersDisplayNode from integers.
 * DisplayList keeps the visible nodes in row order and resets each node's displayRow to its index
 * on every add, insert and remove, so a row number from the view maps straight to a node. Sorting
 * rebuilds the list from its top-level nodes, and each root is then asked to lay its own rows back
 * in.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using DrariRio.Types;

namespace DrariRio.Util
{
    /// <summary>
    /// The three tree links are plain fields, so setting one leaves the other two unchanged and
    /// callers keep them consistent between nodes themselves.
    /// </summary>
    [Serializable]
    public class DisplayNodeXX : DisplayNodeX
    {
        DisplayNodeX m_parent;
        DisplayNodeX m_next;
        DisplayNodeX m_firstChild;

        override public DisplayNodeX Parent
        {
            get
            {
                return m_parent;
            }
            set
            {
                m_parent = value;
            }
        }

        override public DisplayNodeX Next
        {
            get
            {
                return m_next;
            }
            set
            {
                m_next = value;
            }
        }

        override public DisplayNodeX FirstChild
        {
            get
            {
                return m_firstChild;
            }
            set
            {
                m_firstChild = value;
            }
        }
    }

    /// <summary>
    /// Column text comes from a fixed two-entry array, and the constructor never fills
    /// stringFormats. Both formats stay null, and so default formatting applies, unless a caller
    /// sets them.
    /// </summary>
    public class TextDisplayNode : DisplayNodeXX
    {
        public String[] texts;
        public StringFormat[] stringFormats;

        public TextDisplayNode(string text0, string text1)
        {
            texts = new string[2];
            stringFormats = new StringFormat[2];
            texts[0] = text0; texts[1] = text1;
        }
        public TextDisplayNode(string text0)
            : this(text0, "")
        {
        }

        /// <summary>
        /// Write-only. It marks the node dirty only when the text really changes, so assigning the
        /// same string again causes no redraw through RefreshDirty.
        /// </summary>
        public string this[int i]
        {
            set
            {
                if (texts[i] != value)
                {
                    texts[i] = value;
                    bDirty = true;
                }
            }
        }
        override public string GetColumnText(int col, Object context)
        {
            if (col < texts.Length) return texts[col]; else return "";
        }

        override public StringFormat GetColStringFormat(int col)
        {
            if (col < stringFormats.Length) return stringFormats[col]; else return null;
        }
    }

    /// <summary>
    /// Holds width integers for one row. name is used as a format string for column zero with
    /// values[0] as its only argument, so a name of "Total {0}" with values[0] = 5 shows "Total 5".
    /// </summary>
    [Serializable]
    public class IntegersDisplayNode : DisplayNodeXX
    {
        String name;
        int width;
        public int[] values;
        /// <summary>
        /// Negative infinity means no bar, because FastTreeView's row drawing skips the bar chart
        /// for infinite or NaN fractions.
        /// </summary>
        public double imageFractionalValue = double.NegativeInfinity;

        public IntegersDisplayNode(string name, int width)
        {
            this.name = name;
            this.width = width;
            values = new int[width];
        }

        override public long GetValue(int col)
        {
            return values[col];
        }

        override public double GetImageFractionalValue()
        {
            return imageFractionalValue;
        }

        override public string GetColumnText(int col, Object context)
        {
            if (col == 0)
            {
                return string.Format(name, values[0]);
            }
            else if (col < width)
            {
                // N0 groups digits and drops decimals, so 1234567 shows as 1,234,567 in an English
                // culture.
                return values[col].ToString("N0");
            }
            else
            {
                return "";
            }
        }
    }

    /// <summary>
    /// A flat list of the rows currently shown, where every node's displayRow equals its index
    /// here. The view relies on this to go from a row number to a node and back.
    /// </summary>
    public class DisplayList
    {
        ArrayList storage = new ArrayList();
        public Object displayHelper;

        public DisplayList(Object displayHelper)
        {
            this.displayHelper = displayHelper;
        }

        public IEnumerator GetEnumerator() {
            return storage.GetEnumerator() ;
        }

        /// <summary>
        /// Only depth-zero nodes are sorted, using a comparer taken from the first of them that
        /// reads view.sortCol rather than col. With no top-level nodes the list is left as it was.
        /// </summary>
        public void Sort(FastTreeView view, int col)
        {
            ArrayList topLevelItems = new ArrayList();
            foreach (DisplayNode node in storage)
            {
                if (node.displayDepth == 0)
                {
                    topLevelItems.Add(node);
                }
            }
            if (topLevelItems.Count == 0) return;

            DisplayNode masterNode = (DisplayNode)topLevelItems[0];
            IComparer compare = masterNode.GetComparer(view.sortCol, view.bCaseSensitive, displayHelper);

            topLevelItems.Sort(compare);
            DisplayList newList = new DisplayList(displayHelper);
            // The old rows are dropped by switching this list onto the new, empty storage. Every
            // Add to newList also lands here, and after each root is added SortAndShow lets it
            // place its own rows.
            storage = newList.storage;
            foreach (DisplayNode node in topLevelItems)
            {
                newList.Add(node);
                node.SortAndShow(view);
            }
            view.ItemCount = newList.Count;
        }

        public int Count
        {
            get
            {
                return storage.Count;
            }
        }

        /// <summary>
        /// An out-of-range index returns null instead of throwing, and RefreshDirty relies on this
        /// when it reads one row past the page.
        /// </summary>
        public DisplayNode this[int index]
        {
            get
            {
                if (index >= 0 && index < storage.Count)
                {
                    return (DisplayNode)storage[index];
                }
                return null;
            }
        }


        /// <summary>
        /// Every row from index onward shifts, so each one is renumbered and marked dirty for
        /// redraw. An empty collection leaves the list untouched.
        /// </summary>
        public void InsertRange(int index, ICollection c)
        {
            if (c.Count == 0) return;
            storage.InsertRange(index, c);
            for (int i = index; i < storage.Count; i++)
            {
                DisplayNode node = (DisplayNode)storage[i];
                if (node != null)
                {
                    node.displayRow = i;
                    node.bDirty = true;
                }
            }
        }

        /// <summary>
        /// Renumbers only the rows that moved up; the removed nodes keep their old displayRow.
        /// </summary>
        public void RemoveRange(int index, int c)
        {
            storage.RemoveRange(index, c);
            for (int i = index; i < storage.Count; i++)
            {
                DisplayNode node = (DisplayNode)storage[i];
                node.displayRow = i;
            }
        }

        /// <summary>
        /// A linear scan compares by reference and removes only the first match.
        /// </summary>
        public bool Remove(DisplayNode node)
        {
            for (int i = 0; i < storage.Count; i++)
            {
                if (this[i] == node)
                {
                    RemoveRange(i, 1);
                    return true;
                }
            }
            return false;
        }

        public void Add(DisplayNode node)
        {
            // displayRow is set before the add, so it equals the new last index.
            node.displayRow = storage.Count;
            storage.Add(node);
        }

        /// <summary>
        /// When bResetDisplayNodes is true, each node's Reset runs before the list is emptied.
        /// </summary>
        public void Clear(Boolean bResetDisplayNodes)
        {
            if (bResetDisplayNodes)
            {
                for (int i = 0; i < storage.Count; i++)
                {
                    DisplayNode node = (DisplayNode)storage[i];
                    node.Reset();
                }
            }
            storage.Clear();
        }
    }

}
