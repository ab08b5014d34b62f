/*
 * Supplies defaults for viewer factories: no object, no file support, no singleton or automatic
 * creation and no extension, with the menu description falling back to the menu name.
 */
using DrariRio.Types;

namespace DrariRio.Viewers
{
	public abstract class GenericTraceViewerFactory
	{
		public abstract string GetMenuName();

		public virtual string GetMenuDescription()
		{
			return GetMenuName();
		}

		public virtual object CreateObject(IViewerHost host,ICommander commander)
		{
			return null;
		}

		public virtual bool CanFile()
		{
			return false;
		}

		public virtual bool IsSingleton()
		{
			return false;
		}

		public virtual bool IsAutoCreate()
		{
			return false;
		}

		public virtual string GetFileExtension()
		{
			return null;
		}
	}
}
