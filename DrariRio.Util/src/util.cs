/*
 * Wraps the native SysListView32 control as a WinForms Control in owner-data report mode, together
 * with the Win32 constants, structs and imports it needs and one import from gcNet.dll. The list
 * view holds no item text: whenever it draws a cell it sends LVN_GETDISPINFOW, and VirtualListView
 * answers by asking getTextCallback for the string and copying it into the native buffer. Column
 * names, widths and alignments are kept in three parallel lists that CreateColumn appends to. The
 * sort column is marked by a leading "*" in its header. Header and list notifications reach
 * WndProc and are passed on as width, sort, click and key callbacks. Item counts of 1000 or more
 * are stored but only sent to the control when UndeferItemCount runs, which happens on WM_PAINT
 * and in the methods that need the real count.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Collections.Generic;

namespace DrariRio.Util
{
	/// <summary>
	/// Holds one native entry point from gcNet.dll; nothing else in this code calls it.
	/// </summary>
	public class gcNet
	{
        /// <summary>
        /// Passes a process id and an array of strings to the native export and returns its bool;
        /// with no CharSet given, the strings marshal as ANSI.
        /// </summary>
        [DllImport("gcNet.dll")]
		public static extern bool DoRemoteActions(uint processId, string[] strs);

	}

    public class Win32 // kernel32, gdi32; already exists in x86 dev studio
    {
        /// <summary>
        /// Indexes for GetWindowLong and SetWindowLong: the window style and the extended style.
        /// </summary>
        public const int GWL_STYLE = -16;
        public const int GWL_EXSTYLE = -20;

        /// <summary>
        /// Numeric keypad keys for *, + and -, matched against NMLVKEYDOWN.wVKey in WndProc to
        /// trigger the expand-all, expand and collapse callbacks.
        /// </summary>
        public const int VK_MULTIPLY = 0x6A;
        public const int VK_ADD = 0x6B;
        public const int VK_SUBTRACT = 0x6D;

        public const int WM_DESTROY = 0x0002;
        public const int WM_SIZE = 0x0005;
        public const int WM_PAINT = 0x000f;
        public const int WM_CLOSE = 0x0010;
        public const int WM_DRAWITEM = 0x002B;
        public const int WM_NOTIFY = 0x004e;
        /// <summary>
        /// Written in decimal; 277 is 0x115.
        /// </summary>
        public const int WM_VSCROLL = 277;
        public const int WM_KEYDOWN = 0x0100;
        public const int WM_KEYUP = 0x0101;
        public const int WM_CHAR = 0x0102;
        public const int WM_LBUTTONDOWN = 0x0201;
        public const int WM_LBUTTONUP = 0x0202;
        public const int WM_LBUTTONDBLCLK = 0x0203;
        public const int WM_MDIMAXIMIZE = 0x0225;
        public const int WM_MOUSEHOVER = 0x02A1;
        /// <summary>
        /// A status bar message, WM_USER (0x400) plus 10.
        /// </summary>
        public const int SB_GETRECT = 0x0400 + 10;

        /// <summary>
        /// Common-control notification codes are negative; they arrive in NMHDR.code and WndProc
        /// compares them after casting code to int.
        /// </summary>
        public const int NM_CLICK = -2;
        public const int NM_DBLCLK = -3;
        public const int NM_RCLICK = -5;
        public const int NM_RDBLCLK = -6;
        /// <summary>
        /// List view notification codes, counted down from -100; WndProc only acts on the wide
        /// GETDISPINFO form, -177.
        /// </summary>
        public const int LVN_GETDISPINFOA = 0 - 150;
        public const int LVN_GETDISPINFOW = 0 - 177;
        public const int LVN_ITEMACTIVATE = 0 - 114;
        public const int LVN_COLUMNCLICK = 0 - 108;
        public const int LVN_ITEMCHANGED = 0 - 101;
        public const int LVN_KEYDOWN = 0 - 155;

        /// <summary>
        /// Flags for LVM_GETNEXTITEM's lParam, telling which neighbouring item to look for.
        /// </summary>
        public const int LVNI_FOCUSED = 0x0001;
        public const int LVNI_SELECTED = 0x0002;

        /// <summary>
        /// List view messages are 0x1000 plus an offset; the W forms carry UTF-16 strings, which is
        /// why the LVCOLUMNW struct marshals its text as LPWStr.
        /// </summary>
        public const int LVM_SETITEMCOUNT = 0x1000 + 47;
        public const int LVM_SETITEMSTATE = 0x1000 + 43;
        public const int LVM_GETITEMSTATE = 0x1000 + 44;
        public const int LVM_INSERTCOLUMNA = 0x1000 + 27;
        public const int LVM_GETITEMRECT = 0x1000 + 14;
        public const int LVM_SETCOLUMNW = 0x1000 + 96;
        public const int LVM_INSERTCOLUMNW = 0x1000 + 97;
        public const int LVM_REDRAWITEMS = 0x1000 + 21;
        public const int LVM_ENSUREVISIBLE = 0x1000 + 19;
        public const int LVM_HITTEST = 0x1000 + 18;
        public const int LVM_GETNEXTITEM = 0x1000 + 12;
        public const int LVM_GETHEADER = 0x1000 + 31;
        public const int LVM_SETEXTENDEDLISTVIEWSTYLE = 0x1000 + 54;
        public const int LVM_GETEXTENDEDLISTVIEWSTYLE = 0x1000 + 55;
        public const int LVM_GETTOPINDEX = 0x1000 + 39;
        public const int LVM_GETCOUNTPERPAGE = 0x1000 + 40;
        public const int LVM_GETSUBITEMRECT = 0x1000 + 56;
        public const int LVM_SETITEMA = 0x1000 + 6;
        public const int LVM_SETITEMW = 0x1000 + 76;
        public const int LVM_DELETECOLUMN = 0x1000 + 28;
        public const int LVM_GETCOLUMNWIDTH = 0x1000 + 29;
        public const int LVM_SETCOLUMNWIDTH = 0x1000 + 30;

        /// <summary>
        /// Bits for LVITEMW.mask saying which fields are valid; WndProc only serves LVIF_TEXT
        /// requests.
        /// </summary>
        public const uint LVIF_TEXT = 0x00000001;
        public const uint LVIF_IMAGE = 0x00000002;
        public const uint LVIF_PARAM = 0x00000004;
        public const uint LVIF_STATE = 0x00000008;

        /// <summary>
        /// Bits for LVCOLUMNW.mask; CreateColumn sets format, width, text and subitem, and
        /// SetHeaderText sets text alone.
        /// </summary>
        public const uint LVCF_FMT = 0x0001;
        public const uint LVCF_WIDTH = 0x0002;
        public const uint LVCF_TEXT = 0x0004;
        public const uint LVCF_SUBITEM = 0x0008;
        public const uint LVCF_IMAGE = 0x0010;
        public const uint LVCF_ORDER = 0x0020;

        /// <summary>
        /// Column alignment values stored in LVCOLUMNW.fmt; CreateColumn passes its align argument
        /// straight through.
        /// </summary>
        public const int LVCFMT_LEFT = 0x0000;
        public const int LVCFMT_RIGHT = 0x0001;
        public const int LVCFMT_CENTER = 0x0002;
        public const int LVCFMT_IMAGE = 0x0800;
        public const int LVCFMT_BITMAP_ON_RIGHT = 0x1000;
        public const int LVCFMT_COL_HAS_IMAGES = 0x8000;

        public const int BARCHART = 3;
        public const int DECIMAL = 4;

        /// <summary>
        /// Special widths for LVM_SETCOLUMNWIDTH that size a column to its content, or to content
        /// and header together.
        /// </summary>
        public const int LVSCW_AUTOSIZE = (-1);
        public const int LVSCW_AUTOSIZE_USEHEADER = (-2);

        /// <summary>
        /// Item state bits used in LVITEMW.state and stateMask; SelectItem sets FOCUSED and
        /// SELECTED together.
        /// </summary>
        public const uint LVIS_FOCUSED = 0x0001;
        public const uint LVIS_SELECTED = 0x0002;
        public const uint LVIS_CUT = 0x0004;
        public const uint LVIS_DROPHILITED = 0x0008;
        public const uint LVIS_GLOW = 0x0010;
        public const uint LVIS_ACTIVATING = 0x0020;
        public const uint LVIS_OVERLAYMASK = 0x0F00;
        public const uint LVIS_STATEIMAGEMASK = 0xF000;

        /// <summary>
        /// Border styles that CreateParams picks from the BorderStyle property.
        /// </summary>
        public const int WS_BORDER = 0x00800000;
        public const int WS_EX_CLIENTEDGE = 0x00000200;

        /// <summary>
        /// Window styles for SysListView32; CreateParams always ORs in REPORT, SINGLESEL and
        /// OWNERDATA, and SHOWSELALWAYS when selection is not hidden.
        /// </summary>
        public const int LVS_ICON = 0x0000;
        public const int LVS_REPORT = 0x0001;
        public const int LVS_SMALLICON = 0x0002;
        public const int LVS_LIST = 0x0003;
        public const int LVS_TYPEMASK = 0x0003;
        public const int LVS_SINGLESEL = 0x0004;
        public const int LVS_SHOWSELALWAYS = 0x0008;
        public const int LVS_SORTASCENDING = 0x0010;
        public const int LVS_SORTDESCENDING = 0x0020;
        public const int LVS_SHAREIMAGELISTS = 0x0040;
        public const int LVS_NOLABELWRAP = 0x0080;
        public const int LVS_AUTOARRANGE = 0x0100;
        public const int LVS_EDITLABELS = 0x0200;
        public const int LVS_OWNERDRAWFIXED = 0x0400;
        public const int LVS_OWNERDATA = 0x1000;
        public const int LVS_NOSCROLL = 0x2000;
        public const int LVS_TYPESTYLEMASK = 0xfc00;
        public const int LVS_ALIGNTOP = 0x0000;
        public const int LVS_ALIGNLEFT = 0x0800;
        public const int LVS_ALIGNMASK = 0x0c00;
        public const int LVS_NOCOLUMNHEADER = 0x4000;
        public const int LVS_NOSORTHEADER = 0x8000;

        /// <summary>
        /// Extended list view styles, applied through LVM_SETEXTENDEDLISTVIEWSTYLE rather than
        /// CreateParams; UpdateExtendedStyles uses HEADERDRAGDROP and FULLROWSELECT.
        /// </summary>
        public const int LVS_EX_GRIDLINES = 0x00000001;
        public const int LVS_EX_SUBITEMIMAGES = 0x00000002;
        public const int LVS_EX_CHECKBOXES = 0x00000004;
        public const int LVS_EX_TRACKSELECT = 0x00000008;
        public const int LVS_EX_HEADERDRAGDROP = 0x00000010;
        public const int LVS_EX_FULLROWSELECT = 0x00000020; // applies to report mode only
        public const int LVS_EX_ONECLICKACTIVATE = 0x00000040;
        public const int LVS_EX_TWOCLICKACTIVATE = 0x00000080;
        public const int LVS_EX_FLATSB = 0x00000100;
        public const int LVS_EX_REGIONAL = 0x00000200;
        public const int LVS_EX_INFOTIP = 0x00000400; // listview does InfoTips for you
        public const int LVS_EX_UNDERLINEHOT = 0x00000800;
        public const int LVS_EX_UNDERLINECOLD = 0x00001000;
        public const int LVS_EX_MULTIWORKAREAS = 0x00002000;
        public const int LVS_EX_LABELTIP = 0x00004000; // listview unfolds partly hidden labels if it does not have infotip text
        public const int LVS_EX_BORDERSELECT = 0x00008000; // border selection style instead of highlight
        public const int LVS_EX_DOUBLEBUFFER = 0x00010000;
        public const int LVS_EX_HIDELABELS = 0x00020000;
        public const int LVS_EX_SINGLEROW = 0x00040000;
        public const int LVS_EX_SNAPTOGRID = 0x00080000; // Icons automatically snap to grid.
        public const int LVS_EX_SIMPLESELECT = 0x00100000; // Also changes overlay rendering to top right for icon mode.

        /// <summary>
        /// lParam flags for LVM_SETITEMCOUNT that stop the control from repainting everything and
        /// from scrolling when the count changes.
        /// </summary>
        public const int LVSICF_NOINVALIDATEALL = 0x00000001;
        public const int LVSICF_NOSCROLL = 0x00000002;

        /// <summary>
        /// Rectangle kinds placed in RECT.left before LVM_GETITEMRECT or LVM_GETSUBITEMRECT;
        /// GetItemRect and RedrawSubItem both use BOUNDS.
        /// </summary>
        public const int LVIR_BOUNDS = 0;
        public const int LVIR_ICON = 1;
        public const int LVIR_LABEL = 2;
        public const int LVIR_SELECTBOUNDS = 3;


        /// <summary>
        /// Header notification codes, counted down from -300; WndProc handles the ITEMCHANGING and
        /// ITEMCHANGED pair to follow column resizes.
        /// </summary>
        public const int HDN_FIRST = (0-300);
        public const int HDN_BEGINDRAG = (0-310);
        public const int HDN_ENDDRAG = (0-311);
        public const int HDN_ENDTRACK = (0-327);
        public const int HDN_TRACK = (0-328);
        public const int HDN_ITEMCHANGING   = (0-320);
        public const int HDN_ITEMCHANGED     = (0-321);

        /// <summary>
        /// Header control messages, sent to hwndHeaderCtrl and not to the list view itself.
        /// </summary>
        public const int HDM_FIRST = 0x1200;     // Header messages
        public const int HDM_GETITEMCOUNT = (HDM_FIRST+0);
        public const int HDM_ORDERTOINDEX = (HDM_FIRST+15);
        public const int HDM_GETORDERARRAY = (HDM_FIRST+17);
        public const int HDM_SETORDERARRAY = (HDM_FIRST+18);

        /// <summary>
        /// Bits of HDITEM.mask; WndProc only reads cxy when HDI_WIDTH is set.
        /// </summary>
        public const int HDI_WIDTH = 0x0001; // cxy is used
        public const int HDI_TEXT = 0x0002; // pszText, cchTextMax are used
        public const int HDI_FORMAT = 0x0004; // fmt is used
        public const int HDI_LPARAM = 0x0008; // lParam is used
        public const int HDI_BITMAP = 0x0010; // hbm is used (Win95 only)
        public const int HDI_IMAGE = 0x0020; // iImage index to image list is used
        public const int HDI_DI_SETITEM = 0x0040; // SendMessage(LVM_SETITEM), (internal)
        public const int HDI_ORDER = 0x0080; // iOrder is used

        /// <summary>
        /// ANSI atom table functions; the returned atom is 0 on failure, and SetLastError lets
        /// Marshal.GetLastWin32Error report why.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError=true)]
        public static extern ushort GlobalAddAtomA(
         string lpString       // atom string to add
        );

        /// <summary>
        /// Copies the atom's name into lpBuffer as ANSI bytes, at most nSize characters, and
        /// returns the length copied, or 0 on failure.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError=true)]
        public static extern uint GlobalGetAtomNameA(
         ushort nAtom,      // atom to look up
         byte[] lpBuffer, // buffer for atom string
         int nSize          // character count
        );

        [DllImport("kernel32.dll", SetLastError=true)]
        public static extern ushort GlobalDeleteAtom(
         ushort nAtom      // atom to delete
        );
        
        /// <summary>
        /// Milliseconds since system start, as a 32-bit value that wraps about every 49.7 days.
        /// </summary>
        [DllImport("Kernel32.dll")]
        public static extern uint GetTickCount();

        [DllImport("Kernel32.dll")]
        public static extern bool SetEnvironmentVariable(string lpName, string lpValue); // kernel32.dll

        /// <summary>
        /// Generic SendMessage with int wParam and lParam; the class passes struct addresses
        /// through lParam by casting a pointer to int.
        /// </summary>
        [DllImport("User32.Dll")]
        public static extern uint SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/windowing/listviews/listviewreference/listviewmessages/lvm_setitem.asp
        [DllImport("User32.Dll", EntryPoint="SendMessage")]
        public static extern int SetSelected(IntPtr hWnd, int Msg, int wParam, ref LVITEMW lvitem);

        /// <summary>
        /// SendMessage aliases with a typed by-ref struct as lParam, so the marshaler builds the
        /// native struct and its UTF-16 string for the call.
        /// </summary>
        [DllImport("User32.Dll", EntryPoint="SendMessage")]
        public static extern int InsertColumn(IntPtr hWnd, int Msg, int wParam, ref LVCOLUMNW lParam);

        /// <summary>
        /// A null pRect invalidates the whole client area; RefreshAll relies on this when the list
        /// is empty.
        /// </summary>
        [DllImport("User32.Dll")]
        public static extern unsafe int InvalidateRect(IntPtr hWnd, RECT* pRect, bool bErase);
			
        [DllImport("User32.Dll")]
        public static extern unsafe int GetWindowRect(IntPtr hWnd, RECT* pRect);
			
        [DllImport("User32.Dll")]
        public static extern unsafe int GetUpdateRect(IntPtr hWnd, RECT* pRect, int bErase);

        [DllImport("User32.Dll", EntryPoint="SendMessage")]
        public static extern int SetColumn(IntPtr hWnd, int Msg, int wParam, ref LVCOLUMNW lParam);

        /// <summary>
        /// 32-bit window long accessors, used with the GWL_ indices above.
        /// </summary>
        [DllImport("User32.Dll")]
        public static extern uint SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);

        [DllImport("User32.Dll")]
        public static extern uint GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// GDI line drawing on a device context: MoveToEx sets the current position and LineTo
        /// draws from it.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool MoveToEx(IntPtr hhc, int x, int y, IntPtr result);

        [DllImport("gdi32.dll")]
        public static extern bool LineTo(IntPtr hhc, int x, int y);
					
        /// <summary>
        /// Pack=0 keeps the platform's default packing, so every struct below follows the native
        /// Win32 layout field by field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=0)]
            public struct RECT
            {
                public int left;
                public int top;
                public int right;
                public int bottom;
					
                /// <summary>
                /// Width and height are right minus left and bottom minus top; for example left 10
                /// and right 110 give 100.
                /// </summary>
                public int width() { return (right - left); }
                public int height() { return (bottom - top); }
            }


        // from winuser.h
        [StructLayout(LayoutKind.Sequential,Pack=0)]
            public struct DRAWITEMSTRUCT 
            { 
                public uint CtlType; 
                public uint CtlID; 
                public uint itemID; 
                public uint itemAction; 
                public uint itemState; 
                public IntPtr hwndItem; 
                public IntPtr hDC; 
                public RECT rcItem; 
                public uint itemData;
            } 

        /// <summary>
        /// Column description for LVM_INSERTCOLUMNW and LVM_SETCOLUMNW; only the fields named in
        /// mask are read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential,Pack=0)]
            public struct LVCOLUMNW
            {
                public uint mask; 
                public int fmt; 
                public int cx; 
                [MarshalAs(UnmanagedType.LPWStr)]
                    public string pszText; 
                public int cchTextMax; 
                public int iSubItem; 
                public int iImage; 
                public int iOrder;
            } 

        /// <summary>
        /// Header item layout; WndProc reads it through NMHEADER.pitem and uses only mask and cxy.
        /// </summary>
        [StructLayout(LayoutKind.Sequential,Pack=0)]
            public struct HDITEM
            { 
                public uint mask; 
                public int cxy; 
                public IntPtr pszText; 
                public IntPtr hbm; 
                public int cchTextMax; 
                public int fmt; 
                public uint lParam; 
                public int iImage; 
                public int iOrder; 
                public int type;
                public IntPtr pvFilter;
            } 

        /// <summary>
        /// Payload of LVN_GETDISPINFOW: the common header followed by the item whose text the
        /// control is asking for.
        /// </summary>
        [StructLayout(LayoutKind.Sequential,Pack=0)]
            public struct LVDISPINFOW
            {
                public NMHDR    hdr;
                public LVITEMW  item;
            }

        /// <summary>
        /// Input and output of LVM_HITTEST: pt is the point to test, and iItem and iSubItem receive
        /// the hit.
        /// </summary>
        [StructLayout(LayoutKind.Sequential,Pack=0)]
            public struct LVHITTESTINFO
            {
                public POINT pt;
                public uint flags;
                public int iItem;
                public int iSubItem;
            }

        /// <summary>
        /// Item description; in GETDISPINFO, pszText points to a buffer owned by the control and
        /// cchTextMax is its size in characters, terminator included.
        /// </summary>
        [StructLayout(LayoutKind.Sequential,Pack=0)]
            public struct LVITEMW
            {
                public uint   mask;
                public int  iItem;
                public int  iSubItem;
                public uint   state;
                public uint   stateMask;
                public IntPtr pszText;
                public int  cchTextMax;
                public int  iImage;
                public IntPtr lParam;
                public int  iIndent;
            }

        /// <summary>
        /// Common first member of every notification, which is why WndProc can read code before it
        /// knows which struct it has.
        /// </summary>
        [StructLayout(LayoutKind.Sequential,Pack=0)]
            public struct NMHDR
            {
                public IntPtr hwndFrom;
                /// <summary>
                /// Pointer-sized, to match the native UINT_PTR control id.
                /// </summary>
                public UIntPtr idFrom;
                public uint code;
            }

        [StructLayout(LayoutKind.Sequential,Pack=0)]
            public struct NMHEADER
            {
              public NMHDR hdr; 
              public int iItem; 
              public int iButton; 
              public IntPtr  pitem; 
            } 

        /// <summary>
        /// Matches NMLISTVIEW up to lParam and adds iIndent and uKeyFlags.
        /// </summary>
        [StructLayout(LayoutKind.Sequential,Pack=0)]
            public struct NMITEMACTIVATE
            {
                public NMHDR hdr;
                public int iItem;
                public int iSubItem;
                public uint uNewState;
                public uint uOldState;
                public uint uChanged;
                public POINT ptAction;
                public IntPtr lParam;
                public int iIndent;
                public uint uKeyFlags;
            }
            
        /// <summary>
        /// Sent with LVN_COLUMNCLICK and LVN_ITEMCHANGED; iSubItem is the clicked column and iItem
        /// is -1 when no row applies.
        /// </summary>
        [StructLayout(LayoutKind.Sequential,Pack=0)]
            public struct NMLISTVIEW
            {
                public NMHDR    hdr;
                public int      iItem; 
                public int      iSubItem; 
                public uint     uNewState; 
                public uint     uOldState; 
                public uint     uChanged; 
                public POINT    ptAction; 
                public IntPtr   lParam; 
            }

        /// <summary>
        /// Key notification: wVKey is the virtual key code that WndProc compares with the VK_
        /// constants.
        /// </summary>
        [StructLayout(LayoutKind.Sequential,Pack=0)]
            public struct NMLVKEYDOWN 
            {
                public NMHDR hdr;
                public ushort wVKey; 
                public uint flags; 
            } 

        [StructLayout(LayoutKind.Sequential,Pack=0)]
            public struct POINT
            {
                public int x;
                public int y;
            }

        /// <summary>
        /// High-resolution timer: the elapsed seconds between two counter readings are their
        /// difference divided by the frequency.
        /// </summary>
        [DllImport("KERNEL32")]
        public static extern bool QueryPerformanceCounter(out long lpCount);

        [DllImport("KERNEL32")]
        public static extern bool QueryPerformanceFrequency (out long lpFreq) ;

        /// <summary>
        /// Bound to the wide entry point, so the message name is passed as UTF-16.
        /// </summary>
        [DllImport("User32.Dll", CharSet=CharSet.Unicode, EntryPoint="RegisterWindowMessageW")]
        public static extern int RegisterWindowMessage([MarshalAs(UnmanagedType.LPWStr)] string s);
        
    }


	/// <summary>
	/// Report-mode list view whose rows live outside the control: it knows only the item count and
	/// fetches each cell's text on demand, so very large lists cost no per-row memory in the
	/// control.
	/// </summary>
	public class VirtualListView : System.Windows.Forms.Control
	{
        /// <summary>
        /// Hooks set by the owner; each one is null-checked before use, except getTextCallback,
        /// whose absence GetText turns into a placeholder string.
        /// </summary>
        public GetTextCallback getTextCallback;
        public SortColumnCallback sortColumnCallback;
        public ColumnResizeCallback columnResizeCallback;
        public ColumnReorderCallback columnReorderCallback;
        public ActionCallback   clkCallback;
        public ActionCallback   rclkCallback;
        public ActionCallback   dblclkCallback;
        public ActionCallback   expandAllCallback;
        public ActionCallback   expandCallback;
        public ActionCallback   collapseCallback;
        /// <summary>
        /// Column whose header carries the "*" mark; DeleteAllColumns resets it to 0 and each
        /// column click moves it.
        /// </summary>
        public int sortCol = 0;
        /// <summary>
        /// Handle of the list view's header child, read once in OnHandleCreated and used by
        /// OrderToIndex.
        /// </summary>
        protected IntPtr hwndHeaderCtrl;
        /// <summary>
        /// Header names stored without the "*" mark, indexed by column, so the mark can be added
        /// and removed; widths and aligns follow the same index.
        /// </summary>
        public StringCollection columnNames = new StringCollection();
        public List<int> columnWidths = new List<int>();
        public ArrayList columnAligns = new ArrayList();
        public int hitRow = 0;

        // debug
        private static bool trace = false, doNothing = false;
        /// <summary>
        /// State for the debug switches in WndProc: the last message traced, and the range of
        /// messages doNothing drops.
        /// </summary>
        private static int lastMsg = 0;
        /// <summary>
        /// The test in WndProc is Msg &gt; minSkip and Msg &lt;= maxSkip, so with these bounds only
        /// WM_MOUSEHOVER (0x2A1) falls in the range.
        /// </summary>
        private static int minSkip = (Win32.WM_MOUSEHOVER-1), maxSkip = (Win32.WM_MOUSEHOVER);

        /// <summary>
        /// UserPaint is off so the native list view draws itself and WinForms does not paint over
        /// it.
        /// </summary>
        public VirtualListView() : base()
		{
			SetStyle(ControlStyles.UserPaint, false);
		}

        /// <summary>
        /// Turns the WinForms window into a SysListView32 whose rows are supplied by the owner;
        /// UpdateStyles re-reads these values after HideSelection or BorderStyle change.
        /// </summary>
        protected override System.Windows.Forms.CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ClassName = "SysListView32";
                // OWNERDATA is what makes the control ask for text through LVN_GETDISPINFOW
                // instead of storing items.
                cp.Style |= Win32.LVS_OWNERDATA | Win32.LVS_SINGLESEL | Win32.LVS_REPORT;
                if (!this._hideSelection) 
                    cp.Style |= Win32.LVS_SHOWSELALWAYS;
                if (_borderStyle == BorderStyle.Fixed3D)
                    cp.ExStyle |= Win32.WS_EX_CLIENTEDGE;
                else if (_borderStyle == BorderStyle.FixedSingle)
                    cp.Style |= Win32.WS_BORDER;
                return cp;
            }
        }


        /// <summary>
        /// Set when an item count of 1000 or more is stored but not yet sent to the control.
        /// </summary>
        private bool m_bDefer_SETITEMCOUNT;

        /// <summary>
        /// Sends the whole extended style set at once: wParam 0 is a mask that covers every
        /// extended style, so any style not listed here is cleared. Does nothing before the handle
        /// exists; OnHandleCreated calls it again, so FullRowSelect set earlier still takes effect.
        /// </summary>
        protected void UpdateExtendedStyles()
        {
            if (IsHandleCreated)
            {
                int extendedStyles = Win32.LVS_EX_HEADERDRAGDROP;

                if (_fullRowSelect)
                    extendedStyles |= Win32.LVS_EX_FULLROWSELECT;

                Win32.SendMessage(Handle, Win32.LVM_SETEXTENDEDLISTVIEWSTYLE, 0, extendedStyles);

                Invalidate();
            }
        }

		/// <summary>
		/// Extended styles can only be set on a live window, so they are applied here, and the
		/// header handle is cached for OrderToIndex.
		/// </summary>
		protected override void OnHandleCreated(EventArgs ea)
		{
			base.OnHandleCreated(ea);
            UpdateExtendedStyles();
            hwndHeaderCtrl = (IntPtr)Win32.SendMessage(Handle, Win32.LVM_GETHEADER, 0, 0);
        }

        /// <summary>
        /// Maps a display position to a column index through the header, which matters once
        /// HEADERDRAGDROP lets the user reorder columns.
        /// </summary>
        protected int OrderToIndex(int iOrder)
        {
            return (int)Win32.SendMessage(hwndHeaderCtrl, Win32.HDM_ORDERTOINDEX, iOrder, 0);
        }

		/// <summary>
		/// Sends the stored item count if it was deferred and clears the flag; callers invoke it
		/// before any message whose answer depends on the row count.
		/// </summary>
		private void UndeferItemCount()
		{
			if (this.m_bDefer_SETITEMCOUNT)
			{
				Win32.SendMessage(this.Handle,Win32.LVM_SETITEMCOUNT,this.m_itemCount,Win32.LVSICF_NOINVALIDATEALL|Win32.LVSICF_NOSCROLL);
				this.m_bDefer_SETITEMCOUNT=false;
			}
		}

        /// <summary>
        /// Number of columns created; it also serves as the next column's index and subitem number.
        /// </summary>
        public int _columnCount;

        public int ColCount { get { return(_columnCount); } }

        private int m_itemCount=0;

        /// <summary>
        /// Sets the count and sends it at once, even when it is 1000 or more; reads the same value
        /// as ItemCount.
        /// </summary>
        public int ItemCountNow
		{
			set
			{
                ItemCount = value;
                UndeferItemCount();
			}
			get
			{
				return this.ItemCount;
			}
        }

        /// <summary>
        /// Setting the current value does nothing. Below 1000 the count goes to the control at
        /// once; at 1000 or more only the field changes and the flag is set, so 5000 reaches the
        /// control on the next WM_PAINT or other UndeferItemCount call.
        /// </summary>
        public int ItemCount
        {
            set
            {
                if (this.m_itemCount!=value)
                {
                    this.m_itemCount=value;

                    if (this.m_itemCount<1000)
                    {
                        Win32.SendMessage(this.Handle, Win32.LVM_SETITEMCOUNT,value,Win32.LVSICF_NOINVALIDATEALL|Win32.LVSICF_NOSCROLL);
                        return;
                    }
                    // The field already holds the new count, so a later UndeferItemCount sends
                    // whatever value is latest.
                    this.m_bDefer_SETITEMCOUNT=true;
                }
            }
            get { return this.m_itemCount; }
        }

		/// <summary>
		/// The count is flushed first so that a row beyond the old count can be scrolled to.
		/// </summary>
		public void EnsureVisible(int idx)
		{
            UndeferItemCount();
            Win32.SendMessage(Handle, Win32.LVM_ENSUREVISIBLE, idx, 0);
        }

		/// <summary>
		/// Redraws rows first to last inclusive, which makes the control ask again for their text.
		/// </summary>
		public void RedrawItems(int first, int last)
		{
            UndeferItemCount();
            Win32.SendMessage(Handle, Win32.LVM_REDRAWITEMS, first, last);
        }

        /// <summary>
        /// Repaints one cell only; the RECT comes back from the control in client coordinates and
        /// is invalidated without erasing.
        /// </summary>
        public unsafe void RedrawSubItem(int iItem, int iSubItem)
        {
            Win32.RECT rc = new Win32.RECT();

            // For LVM_GETSUBITEMRECT the input RECT carries the subitem number in top and the
            // rectangle kind in left.
            rc.top = iSubItem;
            rc.left = Win32.LVIR_BOUNDS;
            // The RECT's address travels in the int lParam, and the control overwrites it with the
            // cell bounds.
            Win32.SendMessage(Handle, Win32.LVM_GETSUBITEMRECT, iItem, (int)(&rc));
            Win32.InvalidateRect(Handle, &rc, false);
        }

        /// <summary>
        /// Index of the first visible row, read directly from the control; the item count is not
        /// flushed first.
        /// </summary>
        public int GetTopIndex()
        {
            return ((int)Win32.SendMessage(Handle, Win32.LVM_GETTOPINDEX, 0, 0));
        }

        public int GetCountPerPage()
        {
            return ((int)Win32.SendMessage(Handle, Win32.LVM_GETCOUNTPERPAGE, 0, 0));
        }

		/// <summary>
		/// Starting from -1 (~0) makes LVM_GETNEXTITEM search from the first row; it returns -1
		/// when nothing is selected.
		/// </summary>
		public int GetSelectedItem()
		{
            UndeferItemCount();
            return (int)Win32.SendMessage (Handle, Win32.LVM_GETNEXTITEM, ~0, Win32.LVNI_SELECTED);
        }

        /// <summary>
        /// Cursor shared by GetFirstSelectedItem and GetNextSelectedItem, so the two must be called
        /// in that order.
        /// </summary>
        private int iLastItem;

		/// <summary>
		/// Starts a walk over the selected rows and remembers where it is; returns -1 when none are
		/// selected.
		/// </summary>
		public int GetFirstSelectedItem()
		{
            UndeferItemCount();
            iLastItem = (int)Win32.SendMessage(Handle, Win32.LVM_GETNEXTITEM, ~0, Win32.LVNI_SELECTED);
			return iLastItem;
        }

		/// <summary>
		/// Continues from the last row found, so each call returns the next selected row after it,
		/// or -1 at the end; the control's SINGLESEL style allows at most one.
		/// </summary>
		public int GetNextSelectedItem()
		{
            iLastItem = (int)Win32.SendMessage(Handle, Win32.LVM_GETNEXTITEM, iLastItem, Win32.LVNI_SELECTED);
			return iLastItem;
        }

        /// <summary>
        /// Returns false when the control reports failure, for example for a row outside the count;
        /// the rectangle is built from the RECT in either case.
        /// </summary>
        public unsafe bool GetItemRect(int i, out Rectangle rectangle)
        {
            UndeferItemCount();
            Win32.RECT rect = new Win32.RECT();

            // On input, left selects the kind of rectangle: LVIR_BOUNDS, the whole row.
            rect.left = Win32.LVIR_BOUNDS;
            uint fExists =Win32.SendMessage(Handle, Win32.LVM_GETITEMRECT,i,(int)(&rect));

            // Converts the native edge coordinates into a Rectangle of left, top, width and
            // height.
            rectangle = new Rectangle(rect.left, rect.top, rect.width(), rect.height());
            return (fExists != 0);	// fExists is BOOL
        }

        /// <summary>
        /// Selects and focuses one row, then scrolls it into view; the flush comes first so the row
        /// can exist in the control.
        /// </summary>
        public unsafe void SelectItem(int row)
        {
            UndeferItemCount();
            Win32.LVITEMW lvitem;

            lvitem = new Win32.LVITEMW();
            lvitem.iItem = row;
            lvitem.state = Win32.LVIS_FOCUSED | Win32.LVIS_SELECTED;
            lvitem.stateMask = Win32.LVIS_FOCUSED | Win32.LVIS_SELECTED;
            lvitem.mask = Win32.LVIF_STATE;
            // stateMask limits the change to the focus and selection bits, leaving other state
            // bits as they are.
            Win32.SendMessage(Handle, Win32.LVM_SETITEMSTATE, row, (int)(&lvitem));

            // make sure its visible
            Win32.SendMessage(Handle, Win32.LVM_ENSUREVISIBLE, row, 0);
        }

        /// <summary>
        /// Appends a column at the end and returns its index. Its index, subitem and insertion
        /// position all equal _columnCount, so columns must be created in order, and the three
        /// lists grow together with the control.
        /// </summary>
        public virtual int CreateColumn(string HeaderText, int width, int align)
        {
            Win32.LVCOLUMNW lvcol;

            lvcol = new Win32.LVCOLUMNW();
            lvcol.mask = Win32.LVCF_FMT | Win32.LVCF_WIDTH | Win32.LVCF_TEXT | Win32.LVCF_SUBITEM;
            lvcol.iSubItem = _columnCount;
            lvcol.fmt = align;
            lvcol.cx = width;

            // A new column that is the sort column shows the mark at once, for example "*Name" for
            // column 0 while sortCol is 0, while columnNames keeps "Name".
            if (lvcol.iSubItem == sortCol)
                lvcol.pszText = "*" + HeaderText;
            else
                lvcol.pszText = HeaderText;

	        int idx = Win32.InsertColumn (Handle, Win32.LVM_INSERTCOLUMNW, _columnCount, ref lvcol);

            // need to keep track of entered column names, widths, align
            columnNames.Add(HeaderText);
            columnWidths.Add(width);
            columnAligns.Add(align);

            // Post-increment: the first call returns 0 and leaves _columnCount at 1.
            return (_columnCount++);
        }

        /// <summary>
        /// Replaces only the header caption; the stored name in columnNames is left alone, which is
        /// how the "*" mark can come and go.
        /// </summary>
        public void SetHeaderText(int col, string text)
        {
            Win32.LVCOLUMNW lvcol;

            lvcol = new Win32.LVCOLUMNW();
            lvcol.mask = Win32.LVCF_TEXT;
            lvcol.pszText = text;
            Win32.SetColumn(Handle, Win32.LVM_SETCOLUMNW, col, ref lvcol);
        }

        /// <summary>
        /// Deletes from the last column to the first, so each index stays valid while the others
        /// go, then clears the parallel lists and moves the sort mark back to column 0.
        /// </summary>
        public void DeleteAllColumns()
        {
            while (this._columnCount > 0)
            {
                _columnCount--;
                Win32.SendMessage(Handle, Win32.LVM_DELETECOLUMN, _columnCount, 0);
            }
            columnNames.Clear();
            columnWidths.Clear();
            columnAligns.Clear();
            sortCol = 0;
        }

        /// <summary>
        /// Width in pixels as the control currently has it, which can differ from columnWidths
        /// until a header notification updates that list.
        /// </summary>
        public int GetColumnWidth(int col)
        {
            return (int)Win32.SendMessage(Handle, Win32.LVM_GETCOLUMNWIDTH, col, 0);
        }

        /// <summary>
        /// The control answers 1 on success, so any other reply gives false.
        /// </summary>
        public bool SetColumnWidth(int col, int width)
        {
            return (Win32.SendMessage(Handle, Win32.LVM_SETCOLUMNWIDTH, col, width) == 1);
        }


        /// <summary>
        /// Handles header and list notifications before the base control sees them. Cases that
        /// return skip base.WndProc; cases that break let the base handle the message too.
        /// </summary>
        protected unsafe override void WndProc(ref System.Windows.Forms.Message m)
		{
            // debug
            if (trace) 
            {
                // Writes the message number in hex only when it differs from the previous one, so
                // runs of the same message print once.
                if (lastMsg!=m.Msg) System.Diagnostics.Trace.WriteLine(string.Format("0x{0:x}", m.Msg));
                lastMsg=m.Msg;
            }

            // debug - performance - to see if repairing col widths is missing paintings, a lot
            if (doNothing && m.Msg>minSkip && m.Msg <= maxSkip)
                return;

            switch (m.Msg)
            {
            // Flushing here means the count is right before the control paints, which is what
            // finally applies a deferred count.
            case Win32.WM_PAINT:
                UndeferItemCount();
                break;
            // Returning before base.WndProc means the control never sees hover messages.
            case Win32.WM_MOUSEHOVER:
                return; // don't do this
            // Plain WM_NOTIFY reaches the list view from its own header child, so only header
            // codes are handled here.
            case Win32.WM_NOTIFY:
			{
				Win32.NMHDR * pnmh = (Win32.NMHDR *)m.LParam;
				switch ((int)pnmh->code)
				{
                    // Keeps columnWidths in step while a column is dragged; iItem is the column
                    // index and is used as a list index.
                    case Win32.HDN_ITEMCHANGING:
                    {
                        Win32.NMHEADER * nmhead = (Win32.NMHEADER *)m.LParam;
                        Win32.HDITEM * hitm = (Win32.HDITEM *)(nmhead->pitem);

                        // The change may not include the width, so cxy is read only when HDI_WIDTH
                        // is set in the mask.
                        if ((hitm->mask & Win32.HDI_WIDTH) != 0)
                            columnWidths[nmhead->iItem] = hitm->cxy;
                        break;
                    }
                    // Reports the final width once the change is done, again only when the width
                    // is part of it.
                    case Win32.HDN_ITEMCHANGED:
                    {
                        Win32.NMHEADER * nmhead = (Win32.NMHEADER *)m.LParam;
                        Win32.HDITEM * hitm = (Win32.HDITEM *)(nmhead->pitem);

                        if ((hitm->mask & Win32.HDI_WIDTH) != 0 && columnResizeCallback != null)
                            columnResizeCallback(nmhead->iItem, hitm->cxy);
                        break;
                    }
				}
                break;
    		}
            // WinForms reflects a child's WM_NOTIFY back to the child as 0x2000 plus the message,
            // so the list view's own notifications arrive here.
            case 0x2000 + Win32.WM_NOTIFY: // notifications reflected back from the parent
			{
				Win32.NMHDR * pnmh = (Win32.NMHDR *)m.LParam;
				switch ((int)pnmh->code)
				{
					// Copies the requested cell text into the control's buffer; every request,
					// whether or not it asks for text, returns without calling base.
					case Win32.LVN_GETDISPINFOW:
					{
                        Win32.LVDISPINFOW lvdispinfo;
						bool bUpdate=false;

                        lvdispinfo = (Win32.LVDISPINFOW)System.Runtime.InteropServices.Marshal.PtrToStructure(m.LParam, typeof(Win32.LVDISPINFOW));

                        if ((lvdispinfo.item.mask&Win32.LVIF_TEXT)!=0)
                        {
                            // get the pointer to a string that will replace LV_ITEM.pszText
							string text=GetText(lvdispinfo.item.iItem, lvdispinfo.item.iSubItem, lvdispinfo.item.cchTextMax-1);
							if (text==null)
								text="";

							// Room for the text plus a terminator, cut to the buffer size; for
							// "abcdef" and cchTextMax 4, size is 4 and the buffer receives "abc"
							// and a null.
							int size=text.Length+1;

							if (size>lvdispinfo.item.cchTextMax) // don't overrun
								size=lvdispinfo.item.cchTextMax;

							char[] s = new char[size];

							// Copies size minus one characters, then ends with a terminator, so
							// the buffer always holds a terminated string.
							text.CopyTo(0,s,0,size-1);
                            s[size - 1]='\0';
                            System.Runtime.InteropServices.Marshal.Copy(s, 0, lvdispinfo.item.pszText, size);
                        }

                        if (bUpdate)
                            System.Runtime.InteropServices.Marshal.StructureToPtr(lvdispinfo, m.LParam, false);  // has the potential to cause problems

                        // The notification is consumed here and not passed on to the base control.
                        m.Result=System.IntPtr.Zero;
						return;
					}

					// Changes of item state are consumed here and never reach the base control.
					case Win32.LVN_ITEMCHANGED:
					{
                        Win32.NMLISTVIEW info = (Win32.NMLISTVIEW)System.Runtime.InteropServices.Marshal.PtrToStructure(m.LParam, typeof(Win32.NMLISTVIEW));
                        m.Result = System.IntPtr.Zero;
                        return;
					}

                	// Moves the sort mark: the old column gets its plain name back and the clicked
                	// one gets "*". For example, with sortCol 0 and a click on column 2, header 0
                	// shows "Name" and header 2 shows "*Size".
                	case Win32.LVN_COLUMNCLICK:
					{
                        Win32.NMLISTVIEW lvInfo;

                        lvInfo = (Win32.NMLISTVIEW)System.Runtime.InteropServices.Marshal.PtrToStructure(m.LParam, typeof(Win32.NMLISTVIEW));
                        // Guards the restore for the case where the old sortCol is not among the
                        // stored names, such as after DeleteAllColumns.
                        if (sortCol < columnNames.Count)
                            SetHeaderText(sortCol, columnNames[sortCol]);
                        sortCol = lvInfo.iSubItem;
                        if (sortColumnCallback != null)
                        {
                            sortColumnCallback ( lvInfo.iSubItem );
                            // New sort order may change first visible item.
                            // Repaint the entire window for good measure.
                            this.RefreshAll();
                        }
                        // Runs whether or not a sort callback exists, so the mark follows every
                        // click.
                        SetHeaderText(sortCol, "*" + columnNames[sortCol]);
                        return;
                    }

                    // Each key-down notification returns before base.WndProc; only the keypad *, +
                    // and - keys call a callback, each with the selected row and a zero point.
                    case Win32.LVN_KEYDOWN:
                        Win32.NMLVKEYDOWN keydown;

                        keydown = (Win32.NMLVKEYDOWN)System.Runtime.InteropServices.Marshal.PtrToStructure(m.LParam, typeof(Win32.NMLVKEYDOWN));

                        switch (keydown.wVKey)
                        {
                            case Win32.VK_MULTIPLY:
                                // A nonzero result tells the control the key was handled.
                                m.Result = (IntPtr)1;
                                if (expandAllCallback != null)
                                    expandAllCallback(GetSelectedItem(), new Point(0, 0));
                                return;
                            case Win32.VK_ADD:
                                m.Result = (IntPtr)1;
                                if (expandCallback != null)
                                    expandCallback(GetSelectedItem(), new Point(0, 0));
                                return;
                            case Win32.VK_SUBTRACT:
                                m.Result = (IntPtr)1;
                                if (collapseCallback != null)
                                    collapseCallback(GetSelectedItem(), new Point(0, 0));
                                return;
                        }
                        return;

                        // Right clicks fall through to break, so the base control still receives
                        // them.
                        case Win32.NM_RCLICK:
                            break;
                        // The struct is read straight from the notification pointer; iItem is -1
                        // when the click hit no row, and then no callback runs.
                        case Win32.NM_CLICK:
                            if (clkCallback != null)
                            {
                                Win32.NMLISTVIEW * pNMI;

                                pNMI = (Win32.NMLISTVIEW *)(m.LParam);
                                if (pNMI->iItem != -1)
                                    clkCallback(pNMI->iItem, new Point(pNMI->ptAction.x, pNMI->ptAction.y));
                            }
                            return;
                        // Same as a single click, but for double clicks, using dblclkCallback.
                        case Win32.NM_DBLCLK:
                            if (dblclkCallback != null)
                            {
                                Win32.NMLISTVIEW * pNMI;

                                pNMI = (Win32.NMLISTVIEW *)(m.LParam);
                                if (pNMI->iItem != -1)
                                    dblclkCallback(pNMI->iItem, new Point(pNMI->ptAction.x, pNMI->ptAction.y));
                            }
                            return;
				}
                break;
    		}
			}
			// Reached by every message no case returned from, including WM_PAINT after its flush.
			base.WndProc(ref m);
		}

        /// <summary>
        /// LVM_GETITEMSTATE returns the item's state bits limited to the mask in lParam;
        /// LVNI_SELECTED has the same value as LVIS_SELECTED, so the result is that bit or 0.
        /// </summary>
        public bool IsSelected(int row)
        {
            return Win32.SendMessage(Handle, Win32.LVM_GETITEMSTATE, row, Win32.LVNI_SELECTED) == Win32.LVIS_SELECTED;
        }

        public void RefreshRow(int iRow)
        {
            // does Refresh Repaint? yes
            // Why: Repaint doesn't know how to regenerate
            // the nothing selected to nothing selected border of item
            // color rectangle display around a previously selected item

            UndeferItemCount();
            Win32.SendMessage(Handle, Win32.LVM_REDRAWITEMS, iRow, iRow); // repaint range? yes, note InvalidateRect is significantly more expensive
        }

        /// <summary>
        /// Redraws every row from 0 to ItemCount - 1, and with no rows invalidates and erases the
        /// whole window instead.
        /// </summary>
        public virtual unsafe void RefreshAll()
        {
            UndeferItemCount();
            if (ItemCount > 0)
                Win32.SendMessage(Handle, Win32.LVM_REDRAWITEMS, 0, ItemCount - 1); // repaint all visible rows
            else
                Win32.InvalidateRect(Handle, null, true);
        }

        /// <summary>
        /// Backing fields for FullRowSelect and HideSelection; writing them directly skips the
        /// style update.
        /// </summary>
        public bool _fullRowSelect;
        public bool _hideSelection;
        /// <summary>
        /// Changing the border re-reads CreateParams, which switches between the client-edge
        /// extended style and the plain border style.
        /// </summary>
        [DefaultValue(BorderStyle.Fixed3D)]
        [Category("Appearance")]        public BorderStyle BorderStyle
        {
            get { return _borderStyle; }
            set
            {
                if (this._borderStyle != value)
                {
                    _borderStyle = value;
                    base.UpdateStyles();
                }
            }
        }
        public System.Windows.Forms.BorderStyle _borderStyle = System.Windows.Forms.BorderStyle.Fixed3D;


        /// <summary>
        /// Changing it re-reads CreateParams, which adds or drops SHOWSELALWAYS.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(false)]
        public bool HideSelection {
            get { return _hideSelection; }
            set {
                if (_hideSelection != value) {
                    _hideSelection = value;
                    UpdateStyles();
                }
            }
        }

        /// <summary>
        /// Changing it resends the extended styles, or waits for the handle if there is none yet.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(false)]
        public bool FullRowSelect {
            get {
                return _fullRowSelect;
            }
            set {
                if (_fullRowSelect != value) {
                    _fullRowSelect = value;
                    UpdateExtendedStyles();
                }
            }
        }
		/// <summary>
		/// Text for one cell: the callback's string when one is set, otherwise a placeholder naming
		/// the row and column. A callback that throws is never allowed out of the notification
		/// handler.
		/// </summary>
		protected virtual string GetText (int RowIndex, int ColumnIndex, int MaxLength)
		{
            try
            {
                if (getTextCallback != null)
                    return getTextCallback(RowIndex, ColumnIndex);
                else
                    return (string.Format("No GetText callback: Row:{0} Col:{1}", RowIndex, ColumnIndex));
            }
            catch (Exception e)
            {
                // The exception's text, with row and column, becomes the cell's text, and WndProc
                // cuts it to the buffer size.
                return (string.Format("{0}: Row:{1} Col:{2}", e, RowIndex, ColumnIndex));
            }
        }
    }
}
