/*
 * Drives an owner-drawn virtual list view that shows a tree of display nodes as indented rows,
 * with expand buttons, an optional bar chart and per-column text. FastView saves the sort column,
 * column widths and header order under a settings name. FastTreeView builds on it and keeps a
 * DisplayList of the visible rows. Expanding, collapsing, inserting and sorting change that list
 * first, then copy its count into ItemCount and redraw the affected rows. Reflected WM_DRAWITEM
 * and WM_NOTIFY messages bring painting and expand-button clicks back into DrawItem and the expand
 * handlers. Export walks root nodes into CSV or XML, and MyStream turns written bytes into lines
 * for a command output.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using DrariRio.Types;

namespace DrariRio.Util
{
    /// <summary>
    /// Shows the wait cursor from construction until Dispose, then restores whatever cursor was
    /// current before. It is used in a using block around slow work, as in the expand and sort
    /// handlers below.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        Cursor current;

        public WaitCursor()
        {
            current = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            Cursor.Current = current;
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// A list view whose sort column, column widths and column order are saved in the project
    /// settings. With a null basename nothing is saved, and the two callbacks find null maps and do
    /// nothing.
    /// </summary>
    public class FastView : VirtualListView
    {
        public String viewName;
        SavedInt savedInt_SortCol;
        SavedIntMap savedColWidthsMap;
        SavedIntMap savedOrderMap;

        void OnColumnSort(int col)
        {
            if (savedInt_SortCol != null)
            {
                savedInt_SortCol.curValue = col;
            }
        }

        void OnColumnResize(int idx, int width)
        {
            if (savedColWidthsMap != null)
            {
                savedColWidthsMap[idx] = width;
            }
        }

        public FastView(String settingsFileBasename)
        {
            if (settingsFileBasename != null)
            {
                // The keys get the suffixes _SortCol, _ColWidths and _OrderArray, so two views
                // with the same basename share their saved settings.
                viewName = settingsFileBasename;
                savedInt_SortCol = new SavedInt(Settings.Project, 0, settingsFileBasename + "_SortCol");
                savedColWidthsMap = new SavedIntMap(Settings.Project, settingsFileBasename + "_ColWidths");
                savedOrderMap = new SavedIntMap(Settings.Project, settingsFileBasename + "_OrderArray");
            }
            // Both callbacks are registered even without settings, because the handlers check for
            // null maps themselves.
            sortColumnCallback += new SortColumnCallback(OnColumnSort);
            columnResizeCallback += new ColumnResizeCallback(OnColumnResize);
        }

        public FastView()
            : this(null)
        {
        }

        /// <summary>
        /// Columns have to be created in order. Each saved width is looked up by the running column
        /// count, and the saved order is sent only when the new column brings the count up to the
        /// saved order's length. With a saved order of 4 entries, for example, HDM_SETORDERARRAY
        /// goes out while the fourth column is created, when ret is 3.
        /// </summary>
        override public unsafe int CreateColumn(String HeaderText, int width, int align)
        {
            if (savedColWidthsMap != null)
            {
                // The passed width is handed to the saved map, and the width it returns is the one
                // used.
                width = savedColWidthsMap.Init(_columnCount, width);
            }
            int ret = base.CreateColumn(HeaderText, width, align);
            // LVSCW_AUTOSIZE_USEHEADER is a sizing command rather than a pixel width, so it is
            // applied again through SetColumnWidth once the column exists.
            if (width == Win32.LVSCW_AUTOSIZE_USEHEADER)
            {
                SetColumnWidth(ret, width);
            }

            if (savedOrderMap != null && ret + 1 == savedOrderMap.Count)
            {
                int[] setup = new int[savedOrderMap.Count];
                for (int i = 0; i < setup.Length; i++)
                {
                    setup[i] = savedOrderMap[i];
                }
                // The array is pinned so its address stays valid while the header control reads it
                // during SendMessage.
                fixed (int* p = setup)
                {
                    Win32.SendMessage(hwndHeaderCtrl, Win32.HDM_SETORDERARRAY, setup.Length, (int)p);
                }
            }
            return ret;
        }
        
        /// <summary>
        /// On WM_DESTROY the header's current column order is read and saved, so columns the user
        /// dragged into a new order come back that way next time. This runs before base.WndProc,
        /// while the header still exists.
        /// </summary>
        protected override unsafe void WndProc(ref System.Windows.Forms.Message m)
        {
            switch (m.Msg)
            {
                case Win32.WM_DESTROY:
                    {
                        int colCount = (int)Win32.SendMessage(hwndHeaderCtrl, Win32.HDM_GETITEMCOUNT, 0, 0);
                        int[] setup = new int[colCount];
                        fixed (int* p = setup)
                        {
                            Win32.SendMessage(hwndHeaderCtrl, Win32.HDM_GETORDERARRAY, colCount, (int)p);
                        }
                        if (savedOrderMap != null)
                        {
                            for (int i = 0; i < setup.Length; i++)
                            {
                                savedOrderMap[i] = setup[i];
                            }
                        }

                        break;
                    }
            }
            base.WndProc(ref m);
        }

    }


    /// <summary>
    /// Shows a tree through the virtual list. displayList holds exactly the rows on screen, in
    /// order, and ItemCount is set from its count after each change. Rows are drawn by DrawItem.
    /// The expand and collapse handlers get nodes to add rows or report the rows beneath them, then
    /// redraw from the changed row down.
    /// </summary>
    public class FastTreeView : FastView
    {
        public DisplayList displayList;
        public ActionObjectCallback clkDisplayNodeCallback;
        public bool bCaseSensitive;
        public Object itemContext;
        /// <summary>
        /// Set by AddTop, so the next RefreshAll sorts before drawing and new root rows land in
        /// sort order.
        /// </summary>
        bool bDirtySort = false;
        public bool bEnableSort = true;
        public bool bBarChart = true;

        static bool bNewStyleExport;
        public const int TEXT = (int)Align.Left;
        public const int TEXT_R = (int)Align.Right;

        public FastTreeView(String settingsFileBasename, Object itemContext)
            : base(settingsFileBasename)
        {
            this.itemContext = itemContext;
            // The list gets no display helper, so GetComparer receives null when the list is
            // sorted.
            displayList = new DisplayList(null);
            FullRowSelect = true;

            getTextCallback += new GetTextCallback(GetText);
            expandAllCallback += new ActionCallback(DoExpandAll);
            expandCallback += new ActionCallback(DoExpand);
            collapseCallback += new ActionCallback(DoCollapse);

            sortColumnCallback += new SortColumnCallback(SortOnColumn);

            // The menu is rebuilt on every popup, so its check marks follow the current column
            // widths.
            ContextMenu = new ContextMenu();
            ContextMenu.Popup += new EventHandler(ContextMenuPopup);

            Visible = true;
        }

        public FastTreeView()
            : this(null, null)
        {
        }

        private void ContextMenuPopup(object sender, EventArgs e)
        {
            ContextMenu.MenuItems.Clear();
            MenuItem colMenu = new MenuItem("Columns");
            ContextMenu.MenuItems.Add(colMenu);
            // A column is checked while its width is above zero; hidden columns have width zero.
            for (int i = 0; i < columnNames.Count; i++)
            {
                MenuItem cMenu = new MenuItem(columnNames[i], new EventHandler(MenuItemClick_Column));
                if (columnWidths[i] > 0)
                {
                    cMenu.Checked = true;
                }
                colMenu.MenuItems.Add(cMenu);
            }
            ContextMenu.MenuItems.Add(new MenuItem("Export", new EventHandler(MenuItemClick_Export)));
        }

        /// <summary>
        /// vcolItems and headerTexts are both indexed by display position through OrderToIndex, so
        /// exported columns follow the order on screen. bAllCols also includes columns hidden with
        /// width zero.
        /// </summary>
        public void Export(DisplayNode.ExportType exportType, System.IO.StreamWriter sw, bool bAllRows, bool bAllCols)
        {
            bool[] vcolItems = new bool[columnWidths.Count];
            for (int col = 0; col < vcolItems.Length; col++)
            {
                vcolItems[col] = bAllCols || (columnWidths[OrderToIndex(col)] > 0);
            }

            string[] headerTexts = new string[columnNames.Count];
            for (int i = 0; i < headerTexts.Length; i++)
            {
                headerTexts[i] = columnNames[OrderToIndex(i)];
            }

            switch (exportType)
            {
                case DisplayNode.ExportType.csvExcel:
                case DisplayNode.ExportType.csv:
                    {
                        CsvWriter cw = new CsvWriter(sw, ",");
                        // The first header is written without checking vcolItems, so that column
                        // is always exported, while later headers are written only for included
                        // columns. Each node with no parent then exports itself, and bAllRows is
                        // passed on to it.
                        cw.WriteStartCol(headerTexts[0]);
                        for (int col = 1; col < ColCount; col++)
                        {
                            if (vcolItems[col])
                            {
                                cw.WriteCol(headerTexts[col]);
                            }
                        }

                        foreach (DisplayNode node in displayList)
                        {
                            if (node.GetParent() == null)
                            {
                                node.ExportCsv(cw, bAllRows, vcolItems, headerTexts, itemContext, exportType);
                            }
                        }
                        cw.WriteColEnd();
                        cw.Close();
                        break;
                    }
                case DisplayNode.ExportType.xml:
                    {
                        XmlWriterSettings settings = new XmlWriterSettings();
                        settings.Indent = true;
                        // With default settings, closing the XmlWriter flushes it but leaves sw
                        // open for the caller to close.
                        XmlWriter xw = XmlWriter.Create(sw, settings);
                        xw.WriteStartElement("DrariRio_XML_Export_root");

                        foreach (DisplayNode node in displayList)
                        {
                            if (node.GetParent() == null)
                            {
                                node.ExportXml(xw, bAllRows, vcolItems, headerTexts, itemContext);
                            }
                        }
                        xw.WriteEndElement();
                        xw.Close();
                }
                    break;
            }
        }

        /// <summary>
        /// Asks for export options, opens the chosen file, exports into it and closes it.
        /// Cancelling the dialog exports nothing.
        /// </summary>
        private void MenuItemClick_Export(object sender, EventArgs e)
        {
            ExportOptionsForm eo = new ExportOptionsForm();
            eo.StartPosition = FormStartPosition.CenterParent;
            if (eo.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            System.IO.StreamWriter sw = null;
            Boolean bReTry = true;
            // Each failed open shows the exception text. Retry tries the same path again, and
            // Cancel returns without exporting.
            while (bReTry)
            {
                bReTry = false;
                try
                {
                    sw = new System.IO.StreamWriter(eo.textBox1.Text);
                }
                catch (Exception ex)
                {
                    if (MessageBox.Show(ex.Message, "DrariRio Export", MessageBoxButtons.RetryCancel) == DialogResult.Retry)
                    {
                        bReTry = true;
                        continue;
                    }
                    return;
                }
            }

            // Format choices map by position: 0 is XML, 1 is CSV and 2 is csvExcel. The first
            // entry of the row and column boxes means all rows and all columns.
            DisplayNode.ExportType[] map = new DisplayNode.ExportType[] { DisplayNode.ExportType.xml, DisplayNode.ExportType.csv, DisplayNode.ExportType.csvExcel };
            Export(map[eo.cbFormat.SelectedIndex], sw, eo.cbRows.SelectedIndex == 0, eo.cbCols.SelectedIndex == 0);
            sw.Close();
        }

        /// <summary>
        /// Matches the clicked item to columns by header text, so every column with that name
        /// toggles. A checked column is hidden by setting its width to zero, and an unchecked one
        /// is shown sized to its header.
        /// </summary>
        private void MenuItemClick_Column(object sender, EventArgs e)
        {
            MenuItem menu = (MenuItem)sender;
            for (int i = 0; i < columnNames.Count; i++)
            {
                if (columnNames[i] == menu.Text)
                {
                    if (menu.Checked == true)
                    {
                        SetColumnWidth(i, 0);
                    }
                    else
                    {
                        SetColumnWidth(i, Win32.LVSCW_AUTOSIZE_USEHEADER);
                    }
                }
            }
        }

        /// <summary>
        /// Searches the listed columns for a substring, from the row after idx to the end and then
        /// wrapping from row zero to just before idx, so row idx itself is never checked. With idx
        /// 5 and 10 rows, rows 6 to 9 are checked, then rows 0 to 4. With idx -1 every row is
        /// searched once. Returns -1 when nothing matches, and a case-insensitive search lowercases
        /// both the text and each cell.
        /// </summary>
        public int FindNext(int idx, String text, int[] columns, bool bFindCaseSensitive)
        {
            if (bFindCaseSensitive == false) text = text.ToLower();
            for (int i = idx + 1; i < ItemCount; i++)
            {
                for (int j = 0; j < columns.Length; j++)
                {
                    String s = GetText(i, columns[j]);
                    if (bFindCaseSensitive == false) s = s.ToLower();
                    if (s.IndexOf(text) >= 0) return i;
                }
            }
            for (int i = 0; i < idx; i++)
            {
                for (int j = 0; j < columns.Length; j++)
                {
                    String s = GetText(i, columns[j]);
                    if (bFindCaseSensitive == false) s = s.ToLower();

                    if (s.IndexOf(text) >= 0) return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Appends the node as a collapsed root at the end and leaves the sort to the next
        /// RefreshAll; nothing is redrawn here.
        /// </summary>
        public void AddTop(DisplayNode node)
        {
            bDirtySort = true;
            node.displayDepth = 0;
            node.bIsExpanded = false;
            displayList.Add(node);
            ItemCount = displayList.Count;
        }

        /// <summary>
        /// Collapse reports how many rows sit under the node. The node and those rows are removed
        /// as one block from its displayRow, and ItemCount drops by the same amount.
        /// </summary>
        public void Remove(DisplayNode node)
        {
            int cCount = node.Collapse();
            ItemCount -= (1 + cCount);
            displayList.RemoveRange(node.displayRow, 1 + cCount);
        }

        /// <summary>
        /// The owner-draw fixed style makes the control send WM_DRAWITEM for each row, and WndProc
        /// passes it to DrawItem.
        /// </summary>
        override protected CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.Style = cp.Style | Win32.LVS_OWNERDRAWFIXED ;
                return cp;
            }
        }

        public void Clear(Boolean bResetDisplayNodes)
        {
            displayList.Clear(bResetDisplayNodes) ;
            ItemCount = 0;             //! Saying you have nothing to display.
            RefreshAll() ;            //! We have to update

        }
        public void Clear()
        {
            Clear(true) ;
        }

        public void RefreshDirty()
        {
            RefreshDirty(false);
        }
        /// <summary>
        /// Redraws only dirty rows on the visible page instead of invalidating the whole control,
        /// and does nothing while hidden. The loop runs one row past the page to cover a partly
        /// visible last row, and the DisplayList indexer returns null beyond the end.
        /// </summary>
        public void RefreshDirty(bool bIncludeColZero)
        {
            if (Visible == false) return;       //! For now, if not visible don't refresh

            ItemCount = displayList.Count ;
            int topIndex = GetTopIndex();
            int countPerPage = GetCountPerPage();
            int selectedRow = GetSelectedItem();

            Graphics graphics = null;
            int iInsertsThisRound = 0;
            for (int i = topIndex; i <= topIndex + countPerPage; i++)
            {
                DisplayNode node = displayList[i];
                if (node != null &&
                        (node.bDirty || node.NeedsRefresh()))
                {
                    // DisplayNewChildren may insert rows below this node. Once any insert has
                    // happened in this pass, column zero text is redrawn for this row and every
                    // later dirty row, since their content has shifted.
                    iInsertsThisRound += node.DisplayNewChildren(this);
                    Rectangle bounds;
                    // A row whose rectangle can't be had stays dirty for a later pass. The
                    // Graphics is created only when the first row needs drawing and is disposed
                    // after the loop.
                    if (GetItemRect(i, out bounds))
                    {
                        if (graphics == null)
                        {
                            graphics = Graphics.FromHwnd(Handle);
                        }
                        DrawItem(node, bounds, graphics, true, bIncludeColZero || (iInsertsThisRound > 0), i == selectedRow);
                        node.bDirty = false;
                    }
                }
            }
            if (graphics != null)
            {
                graphics.Dispose();
            }
        }

        /// <summary>
        /// Sorts first if AddTop left a sort pending, then syncs ItemCount and repaints everything
        /// through the base.
        /// </summary>
        override public void RefreshAll()
        {
            if (bDirtySort)
            {
                SortOnColumn(sortCol);
            }
            bDirtySort = false;
            ItemCount = displayList.Count;

            base.RefreshAll();
        }

        /// <summary>
        /// Passes the node at row to clkDisplayNodeCallback when one is set; a row out of range
        /// passes null.
        /// </summary>
        void OnDetails(int row)
        {
            if (clkDisplayNodeCallback != null)
            {
                DisplayNode node = displayList[row];
                clkDisplayNodeCallback(node);
            }
        }

        /// <summary>
        /// Expands each node of chain in list order, then selects and scrolls to the last one. It
        /// redraws from the first one's row to the end, and an empty chain does nothing.
        /// </summary>
        public void EnsureExpanded(ArrayList chain)
        {
            if (chain.Count == 0) return;
            foreach (DisplayNode node in chain)
            {
                node.Expand(this);
            }
            ItemCount = displayList.Count;
            DisplayNode topNode = (DisplayNode)chain[chain.Count - 1];
            SelectItem(topNode.displayRow);
            EnsureVisible(topNode.displayRow);

            DisplayNode botNode = (DisplayNode)chain[0];
            RedrawItems(botNode.displayRow, displayList.Count);
        }

        /// <summary>
        /// Toggles the node, then redraws from its row down, because rows below it may have moved.
        /// </summary>
        void DoExpandCollapse(int row)
        {
            using (new WaitCursor())
            {
                DisplayNode node = displayList[row];
                node.ExpandOrCollapse(this);
                RedrawItems(row, ItemCount);
            }
        }

        /// <summary>
        /// Expands the whole subtree, then RefreshAll repaints, and it also sorts if a sort is
        /// pending.
        /// </summary>
        void DoExpandAll(int row, Point pt)
        {
            using (new WaitCursor())
            {
                DisplayNode node = displayList[row];
                node.ExpandAll(this);
            }
            RefreshAll();
        }

        /// <summary>
        /// Collapse reports how many rows sit under the node, and those rows are removed starting
        /// just after it; the node's own row stays.
        /// </summary>
        void DoCollapse(int row, Point pt)
        {
            using (new WaitCursor())
            {
                DisplayNode node = displayList[row];
                int cCount = node.Collapse();
                displayList.RemoveRange(row + 1, cCount);
                ItemCount = displayList.Count;
                RedrawItems(row, displayList.Count);
            }
        }

        void DoExpand(int row, Point pt)
        {
            using (new WaitCursor())
            {
                DisplayNode node = displayList[row];
                node.Expand(this);
                RedrawItems(row, ItemCount);
            }
        }

        /// <summary>
        /// Remembers the selected node rather than its row, because sorting renumbers rows, and
        /// reselects it at its new displayRow. Does nothing when bEnableSort is false.
        /// </summary>
        void SortOnColumn(int col)
        {
            if (bEnableSort == false) return;

            using (new WaitCursor())
            {
                int iCurSelected = GetSelectedItem();
                DisplayNode selectedNode = null;
                if (iCurSelected != -1)
                {
                    selectedNode = displayList[iCurSelected];
                }

                displayList.Sort(this, col);

                if (selectedNode != null)
                {
                    SelectItem(selectedNode.displayRow);
                }
            }
        }

        /// <summary>
        /// The button is a square inset by border from the row height, and each depth level indents
        /// by twice its size. For a row 18 high at depth 2, the button is 12 by 12 and the slot
        /// starts 48 pixels in. The centre is at slot left + 12 and row top + 9, and crossSize is 8
        /// by 8.
        /// </summary>
        void GetButtonInfo(DisplayNode node, Rectangle rect, out Point buttonCenter, out Rectangle buttonRect, out Size crossSize)
        {
            //! First we have to calculate a button size. It will be a square, 
            //! inset by the border on both sides of the height of rect
            int border = 3;
            int crossBounds = 2;
            Size bSize = new Size(rect.Height - 2 * border, rect.Height - 2 * border);

            int visualDepthWidth = 2 * bSize.Width;
            int left = rect.Left + visualDepthWidth * (int)node.displayDepth;
            buttonCenter = new Point(left + visualDepthWidth / 2, rect.Top + border + bSize.Height / 2);
            buttonRect = new Rectangle(buttonCenter.X - bSize.Width / 2, buttonCenter.Y - bSize.Height / 2, bSize.Width, bSize.Height);
            crossSize = new Size(buttonRect.Width - crossBounds * 2, buttonRect.Height - crossBounds * 2);
        }

        /// <summary>
        /// Draws with raw GDI: MoveToEx moves the pen without keeping the old position, and LineTo
        /// draws to the end point.
        /// </summary>
        private void gdiDrawLine(IntPtr hdc, int x0, int y0, int x1, int y1)
        {
            Win32.MoveToEx(hdc, x0, y0, (IntPtr)0);
            Win32.LineTo(hdc, x1, y1);
        }

        /// <summary>
        /// Paints one row from left to right: the indent area with depth lines and expand button,
        /// then an optional bar chart, then the column texts. When bDrawColZeroText is false, the
        /// first column's text is left as it was.
        /// </summary>
        void DrawItem(DisplayNode node, Rectangle rect, Graphics graphics, Boolean bDrawButtons, Boolean bDrawColZeroText, Boolean bIsSelected)
        {
            {
                DisplayNodeX nodeX = node as DisplayNodeX;
                if (nodeX != null)
                {
                    nodeX.ResetStale();
                }
            }
            Color bgColor;
            Color fgColor;
            // Selected rows use the highlight colours only while the control has focus, and the
            // plain control colours otherwise.
            if (bIsSelected && ContainsFocus)
            {
                bgColor = SystemColors.Highlight;
                fgColor = SystemColors.HighlightText;
            }
            else if (bIsSelected)
            {
                bgColor = SystemColors.Control;
                fgColor = SystemColors.ControlText;
            }
            else
            {
                bgColor = SystemColors.Window;
                fgColor = SystemColors.WindowText;
            }

            Point buttonCenter;
            Rectangle buttonRect;
            Size crossSize;
            GetButtonInfo(node, rect, out buttonCenter, out buttonRect, out crossSize);
            // width equals twice the button size, the same per-level indent GetButtonInfo uses.
            int width = 2 * buttonRect.Width;
            int left = rect.Left + width * (int)node.displayDepth;
            GraphicsState state = graphics.Save();

            if (bDrawButtons)
            {
                // Fills the indent area up to and including this node's own button slot.
                graphics.FillRectangle(SystemBrushes.FromSystemColor(bgColor), rect.Left, rect.Top, width * ((int)node.displayDepth + 1), rect.Height);

                //! Draw the vertical depth lines, and the button itself
                Pen buttonPen = new Pen(fgColor);
                Pen lightPen = new Pen(Color.LightGray);

                // Clipped to column zero so tree lines never spill into the next column.
                graphics.Clip = new Region(new Rectangle(rect.Left, rect.Top, columnWidths[0], rect.Height));
                // Draws one light line per ancestor level, through the centre of each indent slot.
                for (int i = 0; i < node.displayDepth; i++)
                {
                    graphics.DrawLine(lightPen, rect.Left + width / 2 + i * width, rect.Top, rect.Left + width / 2 + i * width, rect.Bottom);
                }
                if (node.HasChild())
                {
                    graphics.DrawRectangle(new Pen(Color.DarkGray), buttonRect);
                    // An expanded node shows a minus and a collapsed one a plus.
                    if (node.bIsExpanded)
                    {
                        graphics.DrawLine(buttonPen,
                            buttonCenter.X - crossSize.Width / 2, buttonCenter.Y,
                            buttonCenter.X + crossSize.Width / 2, buttonCenter.Y);
                    }
                    else
                    {
                        graphics.DrawLine(buttonPen,
                            buttonCenter.X - crossSize.Width / 2, buttonCenter.Y,
                            buttonCenter.X + crossSize.Width / 2, buttonCenter.Y);
                        graphics.DrawLine(buttonPen,
                            buttonCenter.X, buttonCenter.Y - crossSize.Height / 2,
                            buttonCenter.X, buttonCenter.Y + crossSize.Height / 2);
                    }
                }
                else
                {
                    // A node without children gets a line through its slot and a short stub to the
                    // right, joining it to the tree lines.
                    graphics.DrawLine(lightPen, buttonCenter.X, rect.Top, buttonCenter.X, rect.Bottom);
                    graphics.DrawLine(lightPen, buttonCenter.X, buttonCenter.Y, buttonCenter.X + buttonRect.Width / 2, buttonCenter.Y);
                }
            }
            // Column zero content starts after the button slot.
            left += width;

            double imageFraction = 0.0;
            int nErrors = 0;
            // If GetImageFractionalValue throws, the fraction stays 0.0, which is finite, so an
            // empty bar is still drawn.
            try
            {
                imageFraction = node.GetImageFractionalValue();
            }
            catch (Exception)
            {
                nErrors++;
            }

            // NaN or infinite fractions skip the bar, which is why IntegersDisplayNode defaults to
            // negative infinity.
            if (bBarChart && !double.IsNaN(imageFraction) && !double.IsInfinity(imageFraction))
            {
                graphics.FillRectangle(SystemBrushes.FromSystemColor(bgColor), left, rect.Top, width, rect.Height);
                Rectangle innerRect = buttonRect;
                innerRect.Height += 1; innerRect.Width += 1;         //! Expand by 1 to make a border.
                innerRect.X += width;     //! Put just to the right of the button.
                Rectangle fillRect = innerRect;
                // The fill grows up from the bottom and is rounded to the nearest pixel: an inner
                // height of 13 with fraction 0.5 gives (int)(0.5 + 6.5) = 7 pixels.
                fillRect.Height = (int)(0.5 + innerRect.Height * imageFraction);
                fillRect.Y = innerRect.Bottom - fillRect.Height;
                graphics.FillRectangle(new SolidBrush(Color.PowderBlue), innerRect);

                // A small nonzero fraction that rounds to no height is drawn as a one-pixel strip
                // along the bottom, and the strip widens with the fraction. A 13 by 13 box at 0.01
                // gives rOut = (int)(0.9 + 3.38) = 4 pixels.
                if (fillRect.Height == 0)
                {
                    int rOut = (int)(.9 + 2 * innerRect.Width * innerRect.Height * imageFraction);
                    if (rOut > 0)
                    {
                        fillRect.Height = 1;
                        fillRect.Y -= 1;
                        fillRect.Width = rOut;
                    }
                }
                graphics.FillRectangle(new SolidBrush(Color.Red), fillRect);
                left += width;
            }

            // Restores the state saved before the tree lines, which drops their clip so the column
            // text can draw across the whole row.
            graphics.Restore(state);
            int val0Left = left;

            //! Now we can draw the text for the rest of the items in the row item
            Font font = System.Windows.Forms.Control.DefaultFont;


            StringFormat columnStringFormat = new StringFormat();
            columnStringFormat.Trimming = StringTrimming.EllipsisCharacter;
            columnStringFormat.FormatFlags = StringFormatFlags.NoWrap;

            // col is a display position and indexCol the column's index. Drawing from last to
            // first lets a left column widened past its border paint over its right neighbours
            // instead of being painted over by them.
            for (int col = columnWidths.Count - 1; col >= 0; col--)
            {
                int indexCol = OrderToIndex(col);

                if ((col == 0) && !bDrawColZeroText) continue;

                // l2 is the sum of the widths of the columns shown before this one.
                int l2 = rect.Left;
                for (int i = 0; i < col; i++)
                {
                    l2 += columnWidths[OrderToIndex(i)];
                }

                RectangleF r = new Rectangle(l2, rect.Top, columnWidths[indexCol], rect.Height);

                //! The column zero leaves room for the buttons, vertical lines, and image
                //! Other columns have the same left as r, but a different with.
                if (col == 0)
                {
                    // The first display position starts after the buttons and bar and loses that
                    // much width, which can leave it at zero or less so it is skipped.
                    r.X = val0Left;
                    r.Width -= (val0Left - l2);
                }

                // Hidden columns have width zero and are skipped here.
                if (r.Width <= 0) continue;

                string val = node.GetSafeColumnText(indexCol, itemContext);
                Boolean bNumericLeft = false;

                int align = (int)columnAligns[indexCol];
                if (align == (int)Align.Left)
                {
                    columnStringFormat.Alignment = StringAlignment.Near;
                }
                else if (align == (int)Align.Center)
                {
                    columnStringFormat.Alignment = StringAlignment.Center;
                }
                else if (align == (int)Align.NumLeft)
                {
                    columnStringFormat.Alignment = StringAlignment.Near;
                    bNumericLeft = true;
                }
                else
                {
                    columnStringFormat.Alignment = StringAlignment.Far;
                }

                // A node's own format replaces the shared one from this column on.
                StringFormat csf = node.GetColStringFormat(indexCol);
                if (csf != null) columnStringFormat = csf;

                // Without trimming, the rectangle is widened to the full text width, so the text
                // overflows rightward instead of being cut.
                if (columnStringFormat.Trimming == StringTrimming.None)
                {
                    SizeF realSize = graphics.MeasureString(val, font);
                    r.Width = Math.Max(realSize.Width, r.Width);
                }

                graphics.FillRectangle(SystemBrushes.FromSystemColor(bgColor), r);
                if (val != null && val.Length > 0)
                {
                    if (bNumericLeft)
                    {
                        //! Assume that strings that begin with digits (or minus sign)
                        //! are numbers. See if they contain a decimal point, if so 
                        //! truncate the string at the decimal point and measure that
                        //! make the x offset to the box the size of the truncated number
                        //! minus the size of the full number as a string "-0.123456789".
                        if ((val[0] >= '0' && val[0] <= '9') || val[0] == '-')
                        {
                            // This lines up decimal points at a fixed distance from the column's
                            // left edge. For "12.5", the shift is the width of "-0.123456789"
                            // minus the width of "12", and integer parts wider than the reference
                            // are not shifted.
                            string truncated = val;
                            int dotIdx = truncated.IndexOf(".");
                            if (dotIdx >= 0) truncated = truncated.Substring(0, dotIdx);
                            float truncatedWidth = graphics.MeasureString(truncated, font).Width;
                            float maxWidth = graphics.MeasureString("-0.123456789", font).Width;
                            if (truncatedWidth <= maxWidth)
                            {
                                r.X += (maxWidth - truncatedWidth);
                            }
                        }
                    }
                    graphics.DrawString(val, font, node.GetColumnBrush(col, SystemBrushes.FromSystemColor(fgColor)), r, columnStringFormat);
                }
            }
        }

        /// <summary>
        /// Handles one reflected WM_DRAWITEM. It wraps the supplied device context in a Graphics,
        /// draws the whole row with buttons and column zero text, and disposes the Graphics before
        /// returning.
        /// </summary>
        unsafe void DrawItem(Win32.DRAWITEMSTRUCT* pHdr)
        {
            Rectangle rect = new Rectangle(pHdr->rcItem.left, pHdr->rcItem.top, pHdr->rcItem.width(), pHdr->rcItem.height());

            int i = (int)pHdr->itemID;
            DisplayNode node = displayList[i];
            Graphics graphics = Graphics.FromHdc(pHdr->hDC);
            Boolean bIsSelected = IsSelected(i);

            DrawItem(node, rect, graphics, true, true, bIsSelected);

            graphics.Dispose();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }

        protected override unsafe void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case Win32.WM_SIZE:
                    {
                        Win32.RECT windowRect;
                        Win32.GetWindowRect(Handle, &windowRect);
                        break;
                    }
                // The parent reflects notifications back to the control with 0x2000 added to the
                // message number, and both reflected messages are handled here.
                case 0x2000 + Win32.WM_DRAWITEM:    //! reflected WM_DRAWITEM
                    {
                            Win32.DRAWITEMSTRUCT* pHdr = (Win32.DRAWITEMSTRUCT*)m.LParam;
                            DrawItem(pHdr);
                            // Returning skips base.WndProc because the row is already fully drawn.
                            return;
                    }
                case 0x2000 + Win32.WM_NOTIFY:    //! reflected WM_NOTIFY
                    {
                        Win32.NMHDR* pnmhdr = (Win32.NMHDR*)m.LParam;
                            switch ((int)pnmhdr->code)
                            {
                                case Win32.NM_DBLCLK:
                                // Clicks act only inside the expand button, grown by 2 pixels on
                                // each side to be easier to hit. Any other click goes on to the
                                // base list view.
                                case Win32.NM_CLICK:
                                    {
                                        Win32.NMLISTVIEW *nmlistview = (Win32.NMLISTVIEW*)m.LParam;
                                        if (nmlistview->iItem == -1) break;
                                        int row = nmlistview->iItem;
                                        Rectangle rect;
                                        if (!GetItemRect(row, out rect)) break;
                                        Point pt = new Point(nmlistview->ptAction.x, nmlistview->ptAction.y);
                                        DisplayNode node = displayList[row];
                                        Point buttonCenter;
                                        Rectangle buttonRect;
                                        Size crossSize;
                                        GetButtonInfo(node, rect, out buttonCenter, out buttonRect, out crossSize);
                                        buttonRect.Inflate(2, 2);
                                        if (!buttonRect.Contains(pt)) break;
                                        // A single click toggles the node and still reaches the
                                        // base. A double click on the button returns early, so the
                                        // list view never sees it.
                                        if ((int)pnmhdr->code == Win32.NM_CLICK)
                                        {
                                            DoExpandCollapse(row);
                                            break;
                                        }
                                        return;
                                    }
                            }
                        break;
                    }
                    
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// DisplayList renumbers the inserted rows and every row after them and marks them dirty.
        /// </summary>
        public void InsertRange(int displayRow, IList newItems)
        {
            displayList.InsertRange(displayRow, newItems);
            ItemCount = displayList.Count;
        }

        public DisplayNode GetSelectedNode()
        {
            int row = GetSelectedItem();
            if (row >= 0)
            {
                return displayList[row];
            }
            return null;
        }

        /// <summary>
        /// Any failure, including the null node the indexer returns for an out-of-range row, comes
        /// back as "out of range:row:col" text instead of throwing into the list view.
        /// </summary>
        virtual protected String GetText(int RowIndex, int ColumnIndex)
        {
            try
            {
                DisplayNode node = displayList[RowIndex];
                return node.GetColumnText(ColumnIndex, itemContext);

            }
            catch
            {
                return String.Format("out of range:{0}:{1}", RowIndex, ColumnIndex);
            }
        }
    }

    /// <summary>
    /// A write-only stream that turns written bytes into lines for Main.commander. It cannot read
    /// or seek, and every such member throws.
    /// </summary>
    class MyStream : System.IO.Stream
    {
        public override bool CanRead
        {
            get
            {
                return false;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Nothing is held between writes, so there is nothing to flush.
        /// </summary>
        public override void Flush()
        {
        }

        public override long Length
        {
            get
            {
                throw new NotSupportedException("Seek not supported");
            }
        }

        public override long Position
        {
            get
            {
                throw new NotSupportedException("Seek not supported");
            }
            set
            {
                throw new NotSupportedException("Seek not supported");
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("Reed not supported");
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new NotSupportedException("Seek not supported");
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException("Seek not supported");
        }

        /// <summary>
        /// Each byte is cast to one char, so only single-byte text comes through intact. Carriage
        /// returns are dropped, each newline ends a line, and any text after the last newline is
        /// written as its own line, so "ab\r\ncd" gives "ab" and "cd". A write of one newline byte
        /// alone is ignored.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (count == 1 && buffer[offset] == '\n') return;
            StringBuilder sb = new StringBuilder();
            while (count > 0)
            {
                char c = (char)buffer[offset];
                if (c == '\n')
                {
                    Main.commander.WriteLine(sb.ToString());
                    sb.Length = 0;
                }
                else if (c != '\r')
                {
                    sb.Append(c);
                }
                offset++;
                count--;
            }
            if (sb.Length > 0)
            {
                Main.commander.WriteLine(sb.ToString());
            }
        }
    }
}
