/*
 * Loads an assembly for inspection only and writes, through the commander, one line per public
 * method of every type it can read, formatted as module path, type name and method name. When some
 * types in a module fail to load, the types that did load are still listed.
 */
namespace DrariRio
{
	using System.Windows.Forms;
	using System.Reflection;

namespace Profiler {
//====================================================================

[DrariRio.Types.CommandInfo]
public class ManagedDebugInfo: System.IDisposable
{
	Types.ICommander	ic;
	/// <summary>
	/// Holds the most recently opened assembly; each OpenAssembly call replaces it.
	/// </summary>
	Assembly			assembly;
public ManagedDebugInfo(Types.ICommander ic) {
	this.ic = ic;
}

private void ReleaseMembers()
{
}
[DrariRio.Types.CommandInfo]
public void		OpenAssembly(string name)
{
	// Only the per-module loop catches exceptions, so a load failure here propagates to the
	// caller.
	assembly = System.Reflection.Assembly.ReflectionOnlyLoadFrom(name);
	System.Reflection.Module[] modules = assembly.GetModules();
	foreach (System.Reflection.Module mod in modules) {
		try {
			// Each module lists the types it holds.
			System.Type[] classes = mod.GetTypes();
			foreach (System.Type clss in classes) {
				MethodInfo[] methods = clss.GetMethods();
				foreach (MethodInfo method in methods) {
					ic.WriteLine(string.Format("{0}.{1}.{2}", mod.FullyQualifiedName, clss.Name, method.Name));
				}
			}
		}catch (System.Reflection.ReflectionTypeLoadException ee) {
			// ee.Types has a null entry for each type that failed to load, so those entries are
			// skipped.
			System.Type[] types = ee.Types;
			foreach (System.Type type in types) {
				if (type != null) {
					System.Reflection.MethodInfo[] methods = type.GetMethods();
					foreach (MethodInfo method in methods) {
						ic.WriteLine(string.Format("{0}.{1}.{2}", mod.FullyQualifiedName, type.Name, method.Name));
					}
				}
			}
		}
	}
}

#region IDisposable members

protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
{
	if (disposing) {
		ReleaseMembers();
	}
}
public void Dispose()
{
	Dispose(true);
	System.GC.SuppressFinalize(this);
}

#endregion

}//end class ManagedDebugInfo


}//end namespace Profiler
}//end namespace DrariRio
