/*
 * Holds floating-license state and releases it. CheckIn clears the got-license flag and deletes
 * the file named by m_fileName. StartTimer runs Heartbeat on a thread-pool timer, and Dispose
 * calls CheckIn.
 */
namespace DrariRio.Misc {
using System;
using System.Runtime.InteropServices;
using System.Threading;

public partial class CFloatLicense : IDisposable {
	public int m_cMaxConcurrentUsers;
	public int m_bGotLicense;
	public int m_bProcessIsUser;
	public uint m_heartbeatTime;
	public string m_licensePath;
	public string m_userName;
	public string m_machineName;
	public string m_fileName;
	public uint m_processId;
	public System.Threading.Timer m_timer;
	public CFloatLicense() {
	}
	private void Release() {
		CheckIn();
    }
    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool CheckIn() {
        bool result;
        // Only the first CheckIn after a checkout deletes the file; later calls return true
        // without touching it.
        if (m_bGotLicense != 0) {
            m_bGotLicense = 0;
            AsciiString fileName = new AsciiString(m_fileName);
            try {
                Module1.DeleteFile(fileName.op_Implicit());
            } finally {
                fileName.Dispose();
            }
        }
        result = true;
        return result;
	}
	public void OnTimeTick(Object stateInfo) {
		Heartbeat();
	}
    public void StartTimer() {
		int t = (int)m_heartbeatTime;
		// A zero heartbeat becomes -1 (Timeout.Infinite), so the timer fires once immediately and
		// never repeats.
		if (t == 0) {
			t =  -1;
		}

		if (m_timer == null) {System.Threading.TimerCallback s = new System.Threading.TimerCallback(OnTimeTick);
            m_timer = new Timer(s, null, 0, t);
        } else {
            m_timer.Change(0, t);
        }
	}
	protected virtual void Dispose(bool disposing) {
		if (disposing) {
            Release();
		}
    }
    public void Dispose() {
        this.Dispose(true);
        GC.SuppressFinalize(this);
	}
}

}
