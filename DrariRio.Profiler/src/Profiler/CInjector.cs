/*
 * Tracks one attached process id: Detach clears it only when the given id matches the stored one,
 * and DoRemoteAction returns its input string unchanged.
 */
using util;
using List = System.Collections.Generic.List<string>;

namespace DrariRio.Profiler
{
    public class CInjector
    {
        uint processId;

        public CInjector()
        {
        }

        public string Detach(uint processId)
        {
            if (this.processId == processId)
            {
                this.processId = 0;
                return "Detach success";
            }
            else
                return "Detach failed";
        }

        public string DoRemoteAction(string str)
        {
            return str;
        }
    }
}
