/*
 * Reads floating-license settings from name=value lines in a text block, configures the shared
 * CFloatLicense and checks it out; EndFloatingLicense checks it back in. Strings passed to Module1
 * are marshalled to ANSI memory, each freed in a finally block.
 */
namespace DrariRio.Misc {
using System;
using System.Runtime.InteropServices;

public class UserLicense {
	/// <summary>
	/// Created by the first BeginFloatingLicense call and reused by later calls.
	/// </summary>
	public static CFloatLicense floatLicense = null;
	/// <summary>
	/// Returns the text after the first occurrence of name, up to the next CR or LF. For example,
	/// "A=1\r\nB=2" with "B=" gives "2". Returns an empty string when name is absent.
	/// </summary>
	public static string FindNameValue(string s, string name)
	 {
		  string ret = null;
		  char [] chars = null;

	  int posName = s.IndexOf(name);

	  if (posName == -1)
		return "";

	  ret = s.Substring(posName + name.Length);

	  chars = new char[2];
	  chars[0] = '\r';
	  chars[1] = '\n';

	  int posReturn = ret.IndexOfAny(chars);

	  if (posReturn >= 0)
		ret = ret.Substring(0, posReturn);

	  return ret;
	 }
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool BeginFloatingLicense(string str) {
        int heartbeatTime; 
        string heartbeat;
        bool processIsUser;
        string processIsUserText, concurrentUsers;
        string licenseFolder = null;

        // If this is a floating license, get the directory, number of users and timeout.
        licenseFolder = FindNameValue(str, "NetworkLicenseFolder=");
        concurrentUsers = FindNameValue(str, "ConcurrentUsers=");
        processIsUserText = FindNameValue(str, "ProcessIsUser=");

        // See if the ProcessIsUser is true.
        processIsUser = false;
        // Case-sensitive substring test, so "TRUE" or "xTRUEx" counts but "true" does not.
        if (processIsUserText.Contains("TRUE")) { 
            processIsUser = true;
        }

        // get the heartbeat time.
        heartbeatTime = 60000;
        // Heartbeat is given in seconds and stored in milliseconds for the timer period; without
        // it the default is 60000 ms.
        heartbeat = FindNameValue(str, "Heartbeat=");
        if (heartbeat.Length > 0) {
            AsciiString heartbeatString = new AsciiString(heartbeat);
            try {
                heartbeatTime = Module1.atoi(heartbeatString.op_Implicit()) * 1000;
            } finally {
                heartbeatString.Dispose();
            }
        }

        if (floatLicense == null) {
            floatLicense = new CFloatLicense();
        }

        {
            AsciiString usersString = new AsciiString(concurrentUsers);
            try {
                floatLicense.Init(Module1.atoi(usersString.op_Implicit()), processIsUser ? 1 : 0, licenseFolder, (uint)heartbeatTime);
            } finally {
                usersString.Dispose();
            }
        }
        {
            bool result;
            // The caller gets the result of CheckOutX. Init always runs first, even when the
            // license object is reused.
            result = floatLicense.CheckOutX();
            return result;
        }
    }
    public static void EndFloatingLicense() {
        if (floatLicense != null) {
            floatLicense.CheckIn();
        }
    }
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool ValidateSignedText(string text) {
        bool result;
        AsciiString s = new AsciiString(text);
        try {
            // Only a return value of exactly 1 counts as valid.
            if (Module1.ValidateSignedText(s.op_Implicit()) == 1) {
                result = true;
            } else {
                result = false;
            }
        } finally {
            s.Dispose();
        }
        return result;
    }
    public static string BuildDateText() {
        string s = null;
        s = "Oct 28 2008";
        return s;
    }
}

}
