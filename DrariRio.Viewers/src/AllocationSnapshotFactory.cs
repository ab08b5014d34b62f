/*
 * Registers the allocation snapshot viewer: its menu name comes from AllocationSnapshot, its files
 * use the .snapShot extension, it is created automatically, and it is built through the explicit
 * ITraceViewerFactory.CreateObject.
 */
using DrariRio.Types;

namespace DrariRio.Viewers
{
	public class AllocationSnapshotFactory : GenericTraceViewerFactory, ITraceViewerFactory
	{
		public override string GetMenuName()
		{
			return AllocationSnapshot.GetDescriptiveName();
		}

		public override string GetFileExtension()
		{
			return ".snapShot";
		}

		public override bool CanFile()
		{
			return true;
		}

		public override bool IsAutoCreate()
		{
			return true;
		}

		/// <summary>
		/// Only calls made through the interface reach this method; a call through a
		/// GenericTraceViewerFactory reference gets the base method, which returns null.
		/// </summary>
		object ITraceViewerFactory.CreateObject(IViewerHost viewerHost, ICommander commander)
		{
			return new AllocationSnapshot(this,commander);
		}
	}

}
