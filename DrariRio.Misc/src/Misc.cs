namespace DrariRio.Misc {
using System;
using System.Runtime.InteropServices;

public class Misc {
	[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static bool wildcmp(string wild, string s) {
        return wildcmp(wild, s, true);
    }

    // Wildcard compare with cases. This is recursive.
	[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	public static bool wildcmp(string wild, string s, [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bCaseSensitive) {
		bool ret = false;
		
		// A lone * matches anything, including null; a null s only matches an empty pattern.
		if (wild == "*") return true;
		if (s == null && wild == "") return true;

		// If wild string does not have the '*', just scan the string.
		int w = wild.IndexOf('*');
		if (w == -1) {
            int i;
            // Lengths are equal?
			if (wild.Length != s.Length) return false;
			
			// identical strings?
			if (wild == s) return true;

			if (bCaseSensitive) {
				for (i = 0; i < wild.Length; i++) {
					if (wild[i] != s[i] && wild[i] != '?') return false;
				}
			} else {
			   for (i = 0; i < wild.Length; i++) {
				if (Char.ToLower(wild[i]) != Char.ToLower(s[i]) && wild[i] != '?') return false;
			   }
			}
			return true;
		}
		
		// Rejects inputs too short to hold the text before *.
		if (s.Length < w) {
			return false;
		}

		// Splits at the first *: the prefix matches the start of s and the rest matches a tail of
		// s after the prefix, the * taking what lies between. Example: "a*bc" against "axxbc" tests
		// "a" against "a", then "bc" against "xxbc", "xbc" and "bc"; the rest of the pattern may
		// contain further * and recurses.
		if (wildcmp(wild.Substring(0, w), s.Substring(0, w), bCaseSensitive))
		{
			string rest = wild.Substring(w + 1);
			for (int k = w; k <= s.Length && !ret; k++)
				ret = wildcmp(rest, s.Substring(k), bCaseSensitive);
		}

		return ret;
	}

    // Wildcard compare without cases.
	[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	public static bool wildicmp(string wild, string s) {
		return wildcmp(wild, s, false);
	}
    // Return string enclosed in ".
    public static string Quote(string s) {
		return "\"" + s + "\"";
    }
}

}
