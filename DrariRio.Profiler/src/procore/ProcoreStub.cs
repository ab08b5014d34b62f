/*
 * An empty public class in the procore namespace with no members.
 */
using util;
using DrariRio.Types;

namespace procore
{
    public class ProcoreStub
    {
    }
}
