/*
 * Times a scope. The CPU_time field starts counting when the object is built, and Dispose prints
 * the elapsed seconds through the supplied consumer when bShow is set.
 */
namespace DrariRio.Misc {
using System;
using System.Runtime.InteropServices;

public class CElapsedTime : IDisposable {
	// Elapsed time. Contructor will set the start time, and t will show the elapsed time
	// in the destructor.
	private readonly CPU_time cpuTime = new CPU_time();
	private bool bShow;
    private DrariRio.Types.StringConsumer pWriteOut;

	private void WriteLine(string str) {
		// Nothing is written when no consumer was supplied.
		if (pWriteOut != null) {
			pWriteOut(str);
			pWriteOut("\r\n");
		}
	}

    public CElapsedTime([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bShow, 
    DrariRio.Types.StringConsumer pWriteOut) {
        this.bShow = bShow;
        this.pWriteOut = pWriteOut;
    }
    private void ShowElapsedTime() {
        if (bShow) {
            float t = cpuTime.elapsedTime();
            // Six decimals: 1.5 seconds prints "1.500000 sec" followed by CRLF.
            WriteLine(t.ToString("F6") + " sec");
        }
    }
	protected virtual void Dispose(bool disposing) {
		if (disposing) {
            ShowElapsedTime();
		}
    }
    public void Dispose() {
        this.Dispose(true);
        GC.SuppressFinalize(this);
	}
}

}
