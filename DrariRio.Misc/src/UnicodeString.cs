/*
 * Copies a managed string into unmanaged UTF-16 memory and exposes it as a char pointer for native
 * calls. Dispose frees the block, so the pointer must not be used afterwards.
 */
namespace DrariRio.Misc {
using System;
using System.Runtime.InteropServices;

// Unmanaged string: writes .NET Unicode strings to char*. 
public class UnicodeString : IDisposable {
	public IntPtr Handle;
	public unsafe char* str = (null);

	#region Constructors
	// Initialize the string:
	public unsafe UnicodeString(string s) {
		Handle = Marshal.StringToHGlobalUni(s);
		str = (char*)Handle.ToPointer();
	}
	#endregion Constructors

	#region Destructors
	// Clean up the string:
	private void FreeString() {
		Marshal.FreeHGlobal(Handle);
	}
	#endregion Destructors

	#region Operators
	/// <summary>
	/// Returns the same address as str.
	/// </summary>
	public unsafe char* op_Implicit() {
		return (char*)Handle.ToPointer();
    }
	protected virtual void Dispose(bool disposing) {
		if (disposing) {
            FreeString();
		}
    }
    public void Dispose() {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
	#endregion Operators
}

}
