namespace DrariRio.Misc {
using System;
using System.IO;

// A floating licence: every user holding one keeps a file in the shared licence folder, touched
// by the heartbeat. Files not touched for two heartbeats are of users gone and are not counted.
public partial class CFloatLicense {
	public void Init(int maxUsers, int processIsUser, string folder, uint heartbeatTime) {
		m_cMaxConcurrentUsers = maxUsers;
		m_bProcessIsUser = processIsUser;
		m_licensePath = folder;
		m_heartbeatTime = heartbeatTime;
		m_userName = Environment.UserName;
		m_machineName = Environment.MachineName;
		m_processId = (uint)System.Diagnostics.Process.GetCurrentProcess().Id;
	}
	// Takes a licence when fewer than the allowed users hold one; a user already holding one
	// (the same file) gets it again.
	public bool CheckOutX() {
		if (m_bGotLicense != 0) {
			return true;
		}
		string name = m_userName + "_" + m_machineName;
		if (m_bProcessIsUser != 0) {
			name += "_" + m_processId;
		}
		m_fileName = Path.Combine(m_licensePath, name + ".user");
		if (!File.Exists(m_fileName) && CountUsers() >= m_cMaxConcurrentUsers) {
			return false;
		}
		File.WriteAllText(m_fileName, name);
		m_bGotLicense = 1;
		StartTimer();
		return true;
	}
	private int CountUsers() {
		int count = 0;
		if (!Directory.Exists(m_licensePath)) {
			return 0;
		}
		foreach (string file in Directory.GetFiles(m_licensePath, "*.user")) {
			if (m_heartbeatTime == 0 || (DateTime.Now - File.GetLastWriteTime(file)).TotalMilliseconds < 2.0 * m_heartbeatTime) {
				count++;
			}
		}
		return count;
	}
	public void Heartbeat() {
		if (m_bGotLicense != 0 && File.Exists(m_fileName)) {
			File.SetLastWriteTime(m_fileName, DateTime.Now);
		}
	}
}

}
