/*
 * Shows the shared fast trace buffer as a virtual list whose cells come from GetText. GetText
 * reads the event at the row index plus the number of expired events and formats one of eleven
 * columns. The host drives refreshes through UpdateEnd, which resizes the list to the active
 * count. Search scans the sort column forward from the selection.
 */
using System;
using DrariRio.Types;
using DrariRio.Util;
using System.Windows.Forms;

namespace DrariRio.Viewers
{
	[ CommandInfo("Viewer.FastBuffer") ]
	public class TraceBufferViewer : Form, ITraceViewer
	{
		ITraceViewerFactory factory;
		IFastBuffer fastBuffer;
		IDebugInfo debugInfo;
		IViewerHost viewerHost;
		ICommander commander;
		VirtualListView	view;

		/// <summary>
		/// These are the counts read at the last refresh. lastExpiredCount turns a row into a
		/// buffer sequence number: with 500 expired events, row 0 reads event 500.
		/// </summary>
		uint lastTotalCount;
		uint lastExpiredCount;

		public static string GetDescriptiveName()
		{
			return "TraceBuffer";
		}

		/// <summary>
		/// Both command registrations are removed on every call, but the host is told only when
		/// disposing is true.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			commander.RemoveCommandObject(this);
			commander.RemoveCommandObject(myToolStrip);
			if(disposing)
				viewerHost.OnObjectDying(this);
			base.Dispose(disposing);
		}

		/// <summary>
		/// Event types from HeapCreate through GenericFree count as carrying no usable time, so the
		/// three time columns show empty text for them.
		/// </summary>
		bool ValidTimeField(uint traceEventType)
		{
			return ! (traceEventType>=TraceEvent.HeapCreate && traceEventType<=TraceEvent.GenericFree);
		}

		/// <summary>
		/// Column indexes follow the order of the CreateColumn calls in the constructor, so a new
		/// column needs both a CreateColumn call and a case here.
		/// </summary>
		public unsafe string GetText(int RowIndex, int ColumnIndex)
		{
			if(ColumnIndex==0)
				return (RowIndex+lastExpiredCount).ToString();
			CTraceEvent pTraceEvent;
			if(!fastBuffer.ReadAt((uint)RowIndex+lastExpiredCount,&pTraceEvent))
				return "pTraceEvent == null";

			switch(ColumnIndex)
			{
			case 1:
				if(!ValidTimeField(pTraceEvent.type))
					return "";
				return viewerHost.GetTimeStr((ulong)pTraceEvent.time64-fastBuffer.GetStartTime(),debugInfo.GetClkFreq());
			case 2: // DeltaTime
			{
				if(!ValidTimeField(pTraceEvent.type))
					return "";
				// The delta is taken against the previous row's event; on row 0, or when that read
				// fails, it stays 0.
				long deltaTime=0L;
				CTraceEvent prevEvent;
				if(RowIndex>0)
				{
					if(fastBuffer.ReadAt((uint)RowIndex-1+lastExpiredCount,&prevEvent))
						deltaTime=pTraceEvent.time64-prevEvent.time64;
				}
				return viewerHost.GetTimeStr((ulong)deltaTime,debugInfo.GetClkFreq());
			}
			case 3:
				return TraceEvent.GetEventName(&pTraceEvent);
			case 4:
				return pTraceEvent.cBlockXtra.ToString();
			case 5:
				return pTraceEvent.runId.ToString();
			case 6:
				if(!ValidTimeField(pTraceEvent.type))
					return "";
				return pTraceEvent.time64.ToString();
			case 7:
			{
				return String.Format("{0:X8}  {1:X8}  {2:X8}  {3:X8}",pTraceEvent.rawData(0),pTraceEvent.rawData(1),pTraceEvent.rawData(2),pTraceEvent.rawData(3));
			}
			case 8:
			{
				// How data_0 is resolved depends on the type. It is a function name for call and
				// domain or assembly events, with different flags. Generic loads use its upper 16
				// bits as an id, so 0x00050000 gives 5. Class events give a class name, and
				// anything else is shown as hex.
				if(pTraceEvent.type==(uint)TraceEventType.FunctionEnter
					|| pTraceEvent.type==(uint)TraceEventType.FunctionEnter2
					|| pTraceEvent.type==(uint)TraceEventType.FunctionEnter3
					|| pTraceEvent.type==(uint)TraceEventType.FunctionEnter4
					|| pTraceEvent.type==(uint)TraceEventType.FunctionLeave
					|| pTraceEvent.type==(uint)TraceEventType.FunctionLeave2
					|| pTraceEvent.type==(uint)TraceEventType.ExtraFunction
					|| pTraceEvent.type==(uint)TraceEventType.ExtraFunction2
					|| pTraceEvent.type==(uint)TraceEventType.WithTick
					)
					return debugInfo.GetFunctionName(pTraceEvent.data_0,true);
				else if(pTraceEvent.type==(uint)TraceEventType.AppDomainCreate
					|| pTraceEvent.type==(uint)TraceEventType.AppDomainShutdown
					|| pTraceEvent.type==(uint)TraceEventType.AssemblyLoad
					)
					return debugInfo.GetFunctionName(pTraceEvent.data_0,false);
				else if(pTraceEvent.type==(uint) TraceEventType.GenericMethodLoad)
					return debugInfo.GetGenericName("GenericMethodId",pTraceEvent.data_0>>16);
				else if(pTraceEvent.type==(uint) TraceEventType.GenericTypeLoad)
					return debugInfo.GetGenericName("GenericClassId",pTraceEvent.data_0>>16);
				else if(pTraceEvent.type==(uint)TraceEventType.ClassLoad
					|| pTraceEvent.type==(uint)TraceEventType.ClassUnload
					)
					return debugInfo.GetClassInfo(pTraceEvent.data_0).name;
				return pTraceEvent.data_0.ToString("x");
			}
			case 9:
			{
				// Only ObjectAllocated events treat data_1 as a class id.
				string eventName=TraceEvent.GetEventName(&pTraceEvent);
				if(eventName=="ObjectAllocated")
					return debugInfo.GetClassInfo(pTraceEvent.data_1).name;
				return pTraceEvent.data_1.ToString("x");
			}
			case 10:
				return pTraceEvent.data_2.ToString("x");
			}
			return "";
		}


		/// <summary>
		/// Host, buffer and debug info are copied once from Main here, so this viewer does not see
		/// later changes to those statics.
		/// </summary>
		public TraceBufferViewer(ITraceViewerFactory factory, ICommander commander)
		{
			this.commander=commander;
			this.factory=factory;
			viewerHost=Main.viewerHost;
			fastBuffer=Main.fastBuffer;
			debugInfo=Main.debugInfo;
			Text=GetDescriptiveName();
			view = new FastView("TraceBufferViewer");
			view.Parent = this;
			view.Dock=DockStyle.Fill;
			view.CreateColumn("Seq",75,0);
			view.CreateColumn("ElaspedTime",75,0);
			view.CreateColumn("DeltaTime",75,0);
			view.CreateColumn("Type",50,0);
			view.CreateColumn("cBlockXtra",50,0);
			view.CreateColumn("RunId",50,0);
			view.CreateColumn("Time",100,0);
			view.CreateColumn("DWords",100,0);
			view.CreateColumn("Data_0",50,0);
			view.CreateColumn("Data_1",50,0);
			view.CreateColumn("Data_2",50,0);
			view.FullRowSelect=true;
			view.getTextCallback += new GetTextCallback(GetText);
			view.Visible=true;
			// Toolbar_Init must run after commander is assigned because it registers the toolbar
			// with it; the toolbar already exists from its field initializer.
			Toolbar_Init();
			commander.AddCommandObject(this);
		}

		public MyToolStrip	myToolStrip=new MyToolStrip("Viewer.CallTree.ToolStrip");
		public void Toolbar_Init()
		{
			commander.AddCommandObject(myToolStrip);
			Controls.Add(myToolStrip);
			myToolStrip.AddTextBox("Viewer.FastBuffer.Search ","Search the FastBuffer");
		}

		/////////////////////////////////////////////////////////////////////////////////
		// ITraceViewer interface

		void ITraceViewer.Clear()
		{
		}

		string ITraceViewer.SearchTooltip()
		{
			// The sort column is also the search column, shown 1-based.
			int sortCol=view.sortCol;
			return "Search trace buffer column "+(1+sortCol).ToString();
		}

		[CommandInfo]
		bool Search(string text)
		{
			int col=view.sortCol;
			BusyDialog	bd=new BusyDialog("Searching trace buffer column "+(1+col).ToString());
			// Empty lists and column 0 are not searched and return false. Otherwise the method
			// returns true whether or not a match was found.
			if(view.ItemCount==0 || col<=0)
				return false;
			int selItem=view.GetSelectedItem();
			if(selItem<0)
				selItem=0;
			for(int i=0; i<view.ItemCount; i++)
			{
				// The scan starts just after the selection and wraps: with 10 rows and row 8
				// selected, i=0 checks row 9 and i=1 checks row 0, so the selected row is checked
				// last.
				int n=1+i+selItem;
				if(n>=view.ItemCount)
					n-=view.ItemCount;
				if(bd.IsUpdateTime())
				{
					string updateText;
					updateText=String.Format("Lines searched: {0}",i.ToString("N0"));
					bd.Update(updateText);
				}
				if(bd.IsCancelled() || GetText(n,col).IndexOf(text)>=0)
				{
					view.EnsureVisible(n);
					view.SelectItem(n);
					break;
				}
			}
			bd.Close();
			return true;
		}
			
		void ITraceViewer.Search(string text)
		{
		}

		void ITraceViewer.UpdateBegin()
		{
		}
		unsafe	void	ITraceViewer.UpdateDo(CTraceEvent* pFirst,CTraceEvent* pLast)
		{
		}
		/// <summary>
		/// When the active count changes, the list is resized and scrolled to the last row. When
		/// only the total count has moved, the rows from the top index down are redrawn.
		/// </summary>
		void	ITraceViewer.UpdateEnd()
		{
			int newCount=(int)fastBuffer.GetActiveCount();
			if(view.ItemCount!=newCount)
			{
				view.ItemCount=newCount;
				view.EnsureVisible(newCount-1);
				lastExpiredCount=fastBuffer.GetExpiredCount();
			}
			else if(lastTotalCount!=fastBuffer.GetTotalCount())
			{
				view.EnsureVisible(newCount-1);
				view.RedrawItems(view.GetTopIndex(),newCount-1);
				lastTotalCount=fastBuffer.GetTotalCount();
				// Both branches refresh the expired count, so row offsets in GetText follow the
				// buffer.
				lastExpiredCount=fastBuffer.GetExpiredCount();
			}
		}

		/// <summary>
		/// The viewer never saves or opens itself, so SaveSelf and OpenSelf do nothing.
		/// </summary>
		bool	ITraceViewer.CanFileSelf()
		{
			return false;
		}
		void	ITraceViewer.SaveSelf(string filename)
		{
		}
		void	ITraceViewer.OpenSelf(string filename)
		{
		}


		ITraceViewerFactory		ITraceViewer.GetFactory()
		{
			return factory;
		}

	}
}
