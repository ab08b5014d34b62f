/*
 * Copies a managed string into unmanaged ANSI memory so native calls can take it as an sbyte
 * pointer. Callers wrap each instance in try/finally so that Dispose frees the block after the
 * native call.
 */
namespace DrariRio.Misc {
using System;
using System.Runtime.InteropServices;

public class AsciiString : IDisposable {
    public IntPtr Handle;
	public unsafe sbyte* str = (null);
	#region Constructors
	// Initialize an AsciiString.
	public unsafe AsciiString(string s) {
		Handle = Marshal.StringToHGlobalAnsi(s);
		str = (sbyte*)Handle.ToPointer();
	}
	#endregion Constructors
	#region Destructors
	private void FreeString() {
		Marshal.FreeHGlobal(Handle);
	}
	#endregion Destructors
	#region Operators
	/// <summary>
	/// Returns the same address as str.
	/// </summary>
	public unsafe sbyte* op_Implicit() {
		return (sbyte*)Handle.ToPointer();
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
