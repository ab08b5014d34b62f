/*
 * Delegate types for callbacks that report a row hit with its point, column resize, column
 * reorder, column sort, and text lookup for one cell.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DrariRio.Util
{
	public delegate void ActionCallback(int hitRow, Point hitPt);
	public delegate void ActionObjectCallback(object o);
	
	public delegate void ColumnResizeCallback(int idx, int width);
	public delegate void ColumnReorderCallback();
	public delegate void SortColumnCallback(int ColumnIndex);

	public delegate string GetTextCallback(int RowIndex, int ColumnIndex);
}
