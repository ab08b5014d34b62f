/*
 * Keeps a set of trace viewers fed from one shared buffer range, passing each readable block of
 * trace events through the UpdateBegin, UpdateDo, UpdateEnd sequence.
 */
using System.Collections;

using DrariRio.Util;
using DrariRio.Types;



namespace DrariRio
{
public class ViewerList
{

	private IFastBufferRange	pFastBufferRange;

	private ArrayList		list = new ArrayList();

	public ViewerList(IFastBufferRange pFastBufferRange)
	{
		this.pFastBufferRange = pFastBufferRange;
	}

	public unsafe void	AddViewer(ITraceViewer viewer)
	{
		// A new viewer is filled with the current contents before it joins the list; if the range
		// cannot be opened, it is added without that fill.
		if ( pFastBufferRange.ReadRangeBegin( true ) )
		{
			using ( new WaitCursor() )
			{
				viewer.UpdateBegin();
				CTraceEvent	*begin, end;
				while ( pFastBufferRange.ReadRange( &begin, &end ) )
				{
					viewer.UpdateDo( begin, end );
				}
				viewer.UpdateEnd();

				pFastBufferRange.ReadRangeEnd();
			}
		}

		list.Add( viewer );
	}

	public void	RemoveViewer(ITraceViewer viewer)
	{
		list.Remove(viewer);
	}

	public void	ClearViewers()
	{
		list.Clear();
	}

	public unsafe void	Refresh()
	{
		if ( pFastBufferRange == null ) return;

		bool	lock_result = pFastBufferRange.ReadRangeBegin( false );
		
		foreach ( ITraceViewer viewer in list )
		{
			viewer.UpdateBegin();
		}

		// Viewers still get UpdateBegin and UpdateEnd when ReadRangeBegin fails; only the event
		// blocks are skipped.
		if ( lock_result )
		{
			CTraceEvent	*begin, end;
			while ( pFastBufferRange.ReadRange( &begin, &end ) )
			{
				foreach ( ITraceViewer viewer in list )
				{
					viewer.UpdateDo( begin, end );
				}
			}
		}

		foreach ( ITraceViewer viewer in list )
		{
			viewer.UpdateEnd();
		}

		pFastBufferRange.ReadRangeEnd();
	}



} // class ViewerList

} // namespace DrariRio
