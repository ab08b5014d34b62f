/*
 * Registers the trace buffer viewer under its descriptive name, to be created automatically, with
 * no file support or extension inherited from the base.
 */
using DrariRio.Types;

namespace DrariRio.Viewers
{
	public class TraceBufferFactory : GenericTraceViewerFactory, ITraceViewerFactory
	{
		public override string GetMenuName()
		{
			return TraceBufferViewer.GetDescriptiveName();
		}
		public override object CreateObject(IViewerHost viewerHost,ICommander commander)
		{
			return new TraceBufferViewer(this,commander);
		}
		public override bool IsAutoCreate()
		{
			return true;
		}
	}
}
