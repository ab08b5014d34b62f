/*
 * Registers the call tree viewer under the menu name CallExplorer, with the .callExplorer file
 * extension, automatic creation and file support, and builds a CallTreeViewer bound to this
 * factory.
 */
using DrariRio.Types;

namespace DrariRio.Viewers
{
	public class CallTreeFactory : GenericTraceViewerFactory, ITraceViewerFactory
	{
		public override string GetFileExtension()
		{
			return ".callExplorer";
		}

		public override string GetMenuName()
		{
			return "CallExplorer";
		}

		public override object CreateObject(IViewerHost viewerHost,ICommander commander)
		{
			return new CallTreeViewer(this,commander);
		}

		public override bool IsAutoCreate()
		{
			return true;
		}

		public override bool CanFile()
		{
			return true;
		}
	}
}
