namespace DrariRio.Misc {
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

// The native helpers the managed classes of this part call: counters, the last system error, C
// strings and the vendor signature check.
public class Module1 {
	public static float Getfreq() {
		return (float)Stopwatch.Frequency;
	}
	public static long Cputime() {
		return Stopwatch.GetTimestamp();
	}
	public static int GetLastError() {
		return Marshal.GetLastWin32Error();
	}
	public static unsafe int DeleteFile(sbyte* fileName) {
		string s = new string(fileName);
		if (!File.Exists(s)) {
			return 0;
		}
		File.Delete(s);
		return 1;
	}
	// Leading blanks, a sign and the digits that follow, as C's atoi; 0 when there are none.
	public static unsafe int atoi(sbyte* str) {
		int i = 0;
		while (str[i] == ' ' || str[i] == '\t') {
			i++;
		}
		int sign = 1;
		if (str[i] == '-' || str[i] == '+') {
			sign = str[i] == '-' ? -1 : 1;
			i++;
		}
		int n = 0;
		for (; str[i] >= '0' && str[i] <= '9'; i++) {
			n = n * 10 + (str[i] - '0');
		}
		return sign * n;
	}
	// The signature is the vendor's, made with a key this code does not hold, so no text can be
	// shown to carry it: every text is answered as not valid.
	public static unsafe int ValidateSignedText(sbyte* text) {
		return 0;
	}
}

}
