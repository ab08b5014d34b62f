/*
 * Turns a stream of profiler trace events into an interactive call tree with summary views, inside
 * a Windows Forms window. ITraceViewer.UpdateDo walks the raw CTraceEvent records between two
 * pointers and dispatches each one by type. Call, JIT, exception and managed-allocation events go
 * through CallNode_App and CallNode_Thread into a tree of CallNode_Func nodes. Native heap events
 * go to the MyHeaps checkpoints kept on a stack. Counters flow upward: a node marks its parent
 * stale so ResetStale can rebuild descendant totals, and each function node linked to a
 * SummarizeCalls_Function pushes its changes through module and top summaries. SetContext is the
 * one entry point for changing the displayed root, and SaveSelf/OpenSelf write and read the same
 * mixed binary layout in a fixed order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DrariRio.Types;
using DrariRio.Util;

namespace DrariRio.Viewers
{
	/// <summary>
	/// The constructor registers this instance with the commander through AddCommandObject, and
	/// OnClosed removes it again; the attribute supplies the command name.
	/// </summary>
	[CommandInfo("Viewer.CallTree")]
	public class CallTreeViewer : Form, ITraceViewer
  {
    /// <summary>
    /// Holds per-node allocation counters: managed reference objects, boxed values and their bytes,
    /// plus native blocks allocated, freed and reported leaked. Instances are created lazily by the
    /// call nodes and summaries that own them.
    /// </summary>
    [Serializable]
    public class AllocCount
    {
      public uint refObj;
      public uint boxVal;
      public uint bytes;

      public uint nativeBlocksAlloc;
      public uint nativeBlocksFree;
      public uint nativeBlocksLeak;

      /// <summary>
      /// Writes the six counters as uint32 values in declaration order, 24 bytes per instance;
      /// FastDeserialize must read them back in exactly this order.
      /// </summary>
      public void FastSerialize(BinaryWriter writer)
      {
        writer.Write(refObj);
        writer.Write(boxVal);
        writer.Write(bytes);

        writer.Write(nativeBlocksAlloc);
        writer.Write(nativeBlocksFree);
        writer.Write(nativeBlocksLeak);
      }

      /// <summary>
      /// Mirrors FastSerialize field by field, so a change to either method's order has to be made
      /// in both.
      /// </summary>
      public void FastDeserialize(BinaryReader reader, int version)
      {
        refObj = reader.ReadUInt32();
        boxVal = reader.ReadUInt32();
        bytes  = reader.ReadUInt32();

        nativeBlocksAlloc = reader.ReadUInt32();
        nativeBlocksFree = reader.ReadUInt32();
        nativeBlocksLeak = reader.ReadUInt32();
      }

      /// <summary>
      /// In the default unchecked context the uint sum wraps around instead of throwing when the
      /// two counts together exceed uint.MaxValue.
      /// </summary>
      public uint ManagedBlocks { get { return refObj + boxVal; } }

      public void OnNativeAlloc()   { nativeBlocksAlloc++; }
      public void OnNativeFree()    { nativeBlocksFree++; }
      public void OnNativeLeak()    { nativeBlocksLeak++; }
      /// <summary>
      /// Undoes one OnNativeLeak. Allocation.NativeLeakReset only calls down to here when that
      /// allocation was marked Leaked, so the leak count is decremented once for each earlier
      /// increment.
      /// </summary>
      public void NativeLeakReset() { nativeBlocksLeak--; }

      /// <summary>
      /// Value types reach the managed heap only when boxed, so a value-type allocation is counted
      /// as a box. Example: a 12-byte reference-type allocation leaves refObj at 1 and bytes at 12,
      /// with boxVal unchanged.
      /// </summary>
      public void OnManagedAlloc(uint cBytes, bool bIsBox)
      {
        bytes += cBytes; 
        if(bIsBox) { boxVal++; } else { refObj++; }
      }

      /// <summary>
      /// Takes the size and the value-type flag from the class description, so the same class
      /// always lands in the same counter.
      /// </summary>
      public void OnManagedAlloc(ClassInfo classInfo)
      {
        OnManagedAlloc(classInfo.size, classInfo.bValueType);
      }

      public void Clear()
      {
        refObj = boxVal = bytes = 0;
        nativeBlocksAlloc = nativeBlocksFree = nativeBlocksLeak = 0;
      }

      /// <summary>
      /// Merges only the three managed counters into this instance and leaves the native block
      /// counts as they are. It returns this so that calls can be chained.
      /// </summary>
      public AllocCount Add(AllocCount ac0)
      {
        this.refObj += ac0.refObj;
        this.boxVal += ac0.boxVal;
        this.bytes += ac0.bytes;
        return this;
      }

      /// <summary>
      /// Builds a new instance and leaves both operands unchanged. SummarizeCallsBase.Summarize
      /// uses `+=`, which therefore replaces its allocCount reference with a fresh object each
      /// time.
      /// </summary>
      public static AllocCount operator+(AllocCount ac0, AllocCount ac1)
      { 
        AllocCount result = new AllocCount();
        result.refObj = ac0.refObj + ac1.refObj;
        result.boxVal = ac0.boxVal + ac1.boxVal;
        result.bytes = ac0.bytes + ac1.bytes;

        result.nativeBlocksAlloc = ac0.nativeBlocksAlloc + ac1.nativeBlocksAlloc;
        result.nativeBlocksFree = ac0.nativeBlocksFree + ac1.nativeBlocksFree;
        result.nativeBlocksLeak = ac0.nativeBlocksLeak + ac1.nativeBlocksLeak;
        return result;
      }

      /// <summary>
      /// Subtracts field by field on uints. If ac1 holds the larger value, the result wraps in the
      /// default unchecked context: 3 − 5 gives 4294967294.
      /// </summary>
      public static AllocCount operator-(AllocCount ac0, AllocCount ac1)
      {
        AllocCount result = new AllocCount();
        result.refObj = ac0.refObj - ac1.refObj;
        result.boxVal = ac0.boxVal - ac1.boxVal;
        result.bytes  = ac0.bytes  - ac1.bytes;

        result.nativeBlocksAlloc = ac0.nativeBlocksAlloc - ac1.nativeBlocksAlloc;
        result.nativeBlocksFree  = ac0.nativeBlocksFree  - ac1.nativeBlocksFree;
        result.nativeBlocksLeak  = ac0.nativeBlocksLeak  - ac1.nativeBlocksLeak;
        return result;
      }
    }

    /// <summary>
    /// A resizable uint array that starts with no storage. Count is 0 until the first Grow call.
    /// </summary>
    class UIntArray
    {
      private UInt32[] array;

      public UIntArray()
      {
      }

      /// <summary>
      /// Changes the length by delta and copies the surviving prefix. Example: at length 3, Grow(2)
      /// gives length 5 with the three old values first, while Grow(−1) keeps the first two. A
      /// negative total length makes the array allocation throw.
      /// </summary>
      public void Grow(int delta)
      {
        if(array == null)
          array = new uint[delta];
        else
        {
          uint[] newArray = new uint[delta + array.Length];
          if(delta> 0) 
          {
            for(int i = 0;i< array.Length;++i)
              newArray[i] = array[i];
          }
          else
          {
            for(int i = 0; i < newArray.Length; ++i)
              newArray[i] = array[i];
          }
          array = newArray;
        }
      }

      public int Count
      {
        get {  return array == null ? 0 : array.Length; }
      }

      public uint this[int idx]
      {
        get { return array[idx]; }
        set { array[idx] = value; }
      }

      /// <summary>
      /// Pre-increments the last element and returns the new value. It throws when the array is
      /// null or empty.
      /// </summary>
      public uint incTail()
      {
        return ++array[array.Length - 1];
      }
    }


    /// <summary>
    /// When set, UpdateDo writes the name of every event it handles to Trace.
    /// </summary>
    bool bTrace = false;
    /// <summary>
    /// OpenSelf sets this flag before loading a file. While it is set, UpdateDo and UpdateEnd
    /// return at once, so live events are not mixed into data loaded from disk.
    /// </summary>
    bool bOffline = false;

    /// <summary>
    /// Incremented by UpdateDo for function enter and leave events.
    /// </summary>
    uint cMatch = 0;
    /// <summary>
    /// Counts every event record UpdateDo has stepped over, in all batches.
    /// </summary>
    uint cTotal = 0;

    uint cAllocated = 0;

    /// <summary>
    /// Measures JIT compilation time for one thread. A non-zero lastStartTime means a compilation
    /// is in progress. Calls made during a compilation are cut out of its time by pushing
    /// lastStartTime forward. The CallNode_Thread that owns this object subtracts timeTotal from
    /// every event timestamp, so compile time is not charged to the functions being profiled.
    /// </summary>
    [Serializable]
    public class JitMetric : DisplayNodeX
    {
      public uint lastFunctionId = 0;
      public long lastStartTime = 0;
      public long lastCallTime;
      public int callDepth = 0;

      public long timeTotal = 0;
      public uint count = 0;
      public uint error = 0;

      bool IsCompiling() { return lastStartTime != 0; }

      /// <summary>
      /// Only counts nesting while compiling. The time is taken at the outermost entry, depth 0 to
      /// 1, so OnFunctionExit can measure the whole excursion.
      /// </summary>
      public unsafe void OnFunctionEnter(CTraceEvent* p)
      {
        if(IsCompiling())
        {
          if(callDepth == 0)
            this.lastCallTime = p->time64;
          ++callDepth;
        }
      }

      /// <summary>
      /// When the outermost call made during compilation returns, its duration is added to
      /// lastStartTime. Example: compile starts at 100, a call runs from 130 to 150, so
      /// lastStartTime becomes 120. Finishing at 200 then gives 80, which equals 30 ticks before
      /// the call plus 50 after it.
      /// </summary>
      public unsafe void OnFunctionExit(CTraceEvent* p)
      {
        if(IsCompiling())
        {
          --callDepth;
          if(callDepth == 0)
            this.lastStartTime += p->time64 - this.lastCallTime;
        }
      }

      /// <summary>
      /// A start that arrives while another compilation is still open is counted in error, and the
      /// state of the first compilation is kept.
      /// </summary>
      public unsafe void OnJITCompilationStarted(CTraceEvent* p)
      {
        if(!IsCompiling())
        {
          lastFunctionId = p->functionId;
          lastStartTime = p->time64;
          callDepth = 0;
        }
        else ++error;
      }

      /// <summary>
      /// Every finish increments count. On an id mismatch the method returns 0 and leaves
      /// lastStartTime untouched, so the compilation still counts as open. On a match it returns
      /// the elapsed compile time and adds it to timeTotal.
      /// </summary>
      public unsafe long OnJITCompilationFinished(CTraceEvent *p)
      {
        ++count;
        if(p->functionId != lastFunctionId)
        {
          ++error;
          return 0;
        }
        long time = p->time64 - lastStartTime;
        lastStartTime = 0;      // flag that we are done compiling
        this.timeTotal += time;
        return time;
      }
    }
    
    /// <summary>
    /// Creates a new native-memory checkpoint whose id is the number of checkpoints that existed
    /// before it, so the first one is 0. Pushing it makes it the Peek target for every later heap
    /// allocation, while frees still search older checkpoints too.
    /// </summary>
    [CommandInfo]
    void InsertCheckpoint()
    {
      MyHeaps checkPoint = new MyHeaps(checkpoints.Count);
      checkpoints.Push(checkPoint);
      nativeHeapView.AddTop(checkPoint);
    }

    /// <summary>
    /// Native heap bookkeeping for one checkpoint. heapTable maps heap handles to HeapCounter
    /// children, and each HeapCounter maps block addresses to Allocation rows. Columns 1–6 show
    /// current, allocated and freed block and byte counts. cLeaks stays at −1, shown blank, until a
    /// leak scan starts.
    /// </summary>
    [Serializable]
    private class MyHeaps : DisplayNodeXX
    {
      /// <summary>
      /// One tracked native block. allocationCallContext is not serialized, so after loading a file
      /// column 7 can only show a generic method name or nothing. OptionalField lets streams
      /// written without stackTrace still deserialize.
      /// </summary>
      [Serializable]
      internal class Allocation : DisplayNode
      {
        private LeakState leakState = LeakState.Unknown;
        public bool bExpired = false;
        public bool bVerify = false;

        [NonSerialized]
        public CallNodeBase allocationCallContext = null;
        [OptionalField(VersionAdded = 2)]
        public StackTrace stackTrace = null;
        public uint address;
        public uint size;
        public uint sequence;
        public ushort methodId;
        static uint cAllocation = 0;

        /// <summary>
        /// Column 0 is the address as eight hex digits. Size-like columns are blank for zero-size
        /// blocks. Column 7 prefers the generic method id over the call context name. Column 11
        /// shows the stack trace id padded to six digits, or blank when there is none. Any other
        /// column falls through to the base class.
        /// </summary>
        public override string GetColumnText(int col, object context)
        {
          switch(col)
          {
            case 0: return "0x" + address.ToString("X8");

            case 2: case 4: case 6:
              if(size == 0)
                return "";
              break;
            
            case 7:
              if(methodId > 0)
              {
                IDebugInfo di = ((CallTreeViewer) context).debugInfo;
                return di.GetGenericName("GenericMethodId", methodId);
              }
              if(allocationCallContext == null) return "";

              return allocationCallContext.GetColumnText(0, context);
              
            case 8: return bExpired ? "Expired" : "Active";

            case 10:
              switch(leakState)
              {
                case LeakState.Unknown:     return "-";           // don't care
                case LeakState.NoLeak:      return "no";
                case LeakState.Leaked:      return "Leaked!";
                default:                    return "?";
              }

            case 11:
              long id = GetValue(col);
              return id == 0 ? "" : id.ToString("d6");
          }
          return base.GetColumnText(col, context);
        }

        /// <summary>
        /// Columns 9–11 do not depend on state; column 10 exposes the LeakState byte, so sorting
        /// orders Unknown &lt; NoLeak &lt; Leaked. A freed (expired) block reports in the Alloc
        /// columns 3/4 and the Free columns 5/6. A live block reports in the Current columns 1/2
        /// and the Alloc columns 3/4.
        /// </summary>
        public override long GetValue(int col)
        {
          switch(col)
          {
            case 9: return sequence;
            case 10: return (byte) leakState;
            case 11: return stackTrace == null ? 0 : stackTrace.seqId;
          }

          if(bExpired)
          {
            switch(col)
            {
              case 3: return 1;
              case 4: return size;
              case 5: return 1;
              case 6: return size;
            }
          }
          else
          {
            switch(col)
            {
              case 1: return 1;
              case 2: return size;
              case 3: return 1;
              case 4: return size;
            }
          }
          return 0;
        }

        /// <summary>
        /// Columns 0, 7 and 8 are text (address, allocating function, status), so only the other
        /// columns are treated as numeric.
        /// </summary>
        public override bool HasValue(int col)
        {
          switch(col)
          {
            case 0: case 7: case 8: return false;
          }

          return true;
        }

        public Allocation(uint address, uint size, 
          CallNodeBase allocationCallContext, StackTrace stackTrace, uint sequence, ushort methodId)
        { 
          this.address = address; 
          this.size = size; 
          this.allocationCallContext = allocationCallContext;
          this.stackTrace = stackTrace;
          this.sequence = sequence;
          this.methodId = methodId;
        }

        /// <summary>
        /// Credits the allocating call node and marks its parent stale, so the next ResetStale pass
        /// folds the new block into every ancestor's descendant totals.
        /// </summary>
        public void OnNativeAlloc()
        {
          if(allocationCallContext != null)
          {
            allocationCallContext.OnNativeAlloc();
            allocationCallContext.SetStaleAndDirty();
          }
        }
        /// <summary>
        /// Marks the block expired for the Status column, then credits the free to the call node
        /// and to the stack trace. The freed byte count is the block's last recorded size.
        /// </summary>
        public void OnNativeFree()
        {
          bExpired = true;
          SetDirty();
          if(allocationCallContext != null)
          {
            allocationCallContext.OnNativeFree();
            allocationCallContext.SetStaleAndDirty();
          }

          if(stackTrace != null)
          {
            stackTrace.cFree++;
            stackTrace.cFreeBytes += this.size;
            stackTrace.SetDirty();
          }
        }

        /// <summary>
        /// Counts a leak only on the transition into Leaked, so a block reported twice in the same
        /// scan is added to the call node and stack trace counters once.
        /// </summary>
        public void OnNativeLeak()
        {
          if(leakState != LeakState.Leaked)
          {
            leakState = LeakState.Leaked;
            SetDirty();
            if(allocationCallContext != null) allocationCallContext.OnNativeLeak();
            if(stackTrace != null) stackTrace.LeakSet();
          }
        }

        /// <summary>
        /// Runs at the start of each leak scan. A Leaked block first takes back its earlier
        /// contribution from the call node and stack trace, then every state becomes NoLeak.
        /// Unknown becomes NoLeak without touching any counters.
        /// </summary>
        public void NativeLeakReset()
        {
          if(leakState == LeakState.Leaked)
          {
            if(allocationCallContext != null) allocationCallContext.NativeLeakReset();
            if(stackTrace != null) stackTrace.LeakReset();
          }

          if(leakState != LeakState.NoLeak)
          {
            leakState = LeakState.NoLeak;
            SetDirty();
          }
        }

        /// <summary>
        /// The byte values drive sorting through GetValue column 10. Any value other than the first
        /// three shows as "?" in the Leaks column.
        /// </summary>
        private enum LeakState : byte
        {
          Unknown = 0,
          NoLeak = 1,
          Leaked = 2,
          CannotCalculate = 3,
        };
      };

      /// <summary>
      /// Counters for one heap handle within one checkpoint, with its blocks keyed by address.
      /// Display children are the values of that table. Freed blocks that have already been
      /// displayed are kept in the table under key 0.
      /// </summary>
      [Serializable]
      private class HeapCounter : DisplayNodeXX
      {
        public uint hHeap;
        public long blockAlloc = 0;
        public long blockFree = 0;
        public long byteAlloc = 0;
        public long byteFree = 0;

        /// <summary>
        /// Counts frees of non-zero addresses that this heap's table does not hold.
        /// </summary>
        public long untrackedFree = 0;
        public long sequence = 0;

        private IntegerHashtable allocations = new IntegerHashtable();
        private bool bExpired = false;
        /// <summary>
        /// Stays at −1, shown blank, until OnHeapLeaksBegin sets it to 0 for a scan.
        /// </summary>
        private int cLeaks = -1;

        public HeapCounter(uint hHeap) { this.hHeap = hHeap; }

        public override bool HasChild()
        {
          return allocations.Count != 0;
        }

        public override System.Collections.IEnumerator GetEnumerator()
        {
          return new IntegerHashtableValueEnumerator(allocations);
        }

        /// <summary>
        /// Clears the block and byte totals and drops all tracked blocks. untrackedFree, sequence
        /// and the leak count keep their values.
        /// </summary>
        public void ResetCounts()
        {
          this.blockAlloc = this.blockFree = this.byteAlloc = this.byteFree = 0;
          this.allocations = new IntegerHashtable();
        }

        /// <summary>
        /// The heap's blocks stay listed; only the Status column changes to Expired.
        /// </summary>
        public void OnHeapDestroy()
        {
          bExpired = true;
          SetDirty();
        }

        /// <summary>
        /// Clears every block's verify flag. OnVerify sets the flag for each block the target
        /// reports, and OnVerifyEnd traces each block left unflagged.
        /// </summary>
        public void OnVerifyBegin()
        {
          foreach(IntegerHashtable.Pair pair in allocations)
          {
            Allocation allocation = (Allocation) pair.obj;
            allocation.bVerify = false;
          }
        }

        public void OnVerifyEnd()
        {
          foreach(IntegerHashtable.Pair pair in allocations)
          {
            Allocation allocation = (Allocation) pair.obj;
            if(!allocation.bVerify)
              Trace.WriteLine(String.Format("Allocation 0x{0} did not verify",
                allocation.address.ToString("x")));
          }
        }

        /// <summary>
        /// Marks a known block as verified. It returns false whether or not the block was found, so
        /// the flag is its only effect.
        /// </summary>
        public bool OnVerify(uint pMem, uint c)
        {
          Allocation allocation = (Allocation) allocations[pMem];
          if(allocation != null)
          {
            allocation.bVerify = true;
            return false;
          }
          else return false;
        }

        /// <summary>
        /// If the address is already tracked, the existing row is updated in place and false is
        /// returned. In that case no totals or call-node counters rise, so the caller does not
        /// count the block twice. Only a new address creates a row, credits the call node and adds
        /// to blockAlloc and byteAlloc.
        /// </summary>
        public bool OnHeapAlloc(uint pMem, uint c, CallNodeBase allocationCallContext, StackTrace stackTrace, uint sequence, ushort methodId)
        {
          object o;
          bool bNew = true;
          if(allocations.TryGetValue(pMem, out o))
          {
            Allocation allocation = o as Allocation;
            Debug.Assert(allocation != null);
            allocation.size = c;
            allocation.allocationCallContext = allocationCallContext;
            allocation.stackTrace = stackTrace;
            allocation.sequence = sequence;
            allocation.methodId = methodId;
            allocation.SetDirty();
            bNew = false;
          }
          else
          {
            Allocation newAllocation = 
              new Allocation(pMem, c, allocationCallContext, stackTrace, sequence, methodId);

            allocations[pMem] = newAllocation;
            newAllocation.OnNativeAlloc();
            this.byteAlloc += newAllocation.size;
            this.blockAlloc++;
          }
          this.sequence = sequence;
          this.SetDirty();
          return bNew;
        }

        // size is the amount freed (0 if unknown)
        // returns false if the block is not tracked

        public bool OnHeapFree(uint pMem, out uint size)
        {
          // A zero address is never looked up and does not count as untracked. A freed block whose
          // row has been displayed (displayRow ≥ 0) is added back under key 0, so it stays visible
          // as Expired. A block that was never displayed simply drops out.
          Allocation allocation = pMem == 0 ? null : allocations.RemoveR(pMem) as Allocation;

          if(allocation != null)
          {
            allocation.OnNativeFree();
            if(allocation.displayRow >= 0)
              allocations.Add(0, allocation);

            this.byteFree += allocation.size;
            this.blockFree++;
            SetDirty();
            size = allocation.size;
            return true;
          }
          else
          {
            size = 0;

            if(pMem != 0)
              untrackedFree ++;

            return false;
          }
        }

        /// <summary>
        /// The size difference is computed as a signed int. Example: resizing from 100 to 60 bytes
        /// gives −40 and lowers byteAlloc by 40, while the block count stays the same. An untracked
        /// address returns 0.
        /// </summary>
        public int OnHeapResizeBlock(uint pMem, uint newSize)
        {
          Allocation allocation = allocations[pMem] as Allocation;
          if(allocation != null)
          {
            int delta = (int) newSize - (int) allocation.size;
            allocation.size = newSize;
            allocation.SetDirty();
            byteAlloc += delta;
            SetDirty();
            return delta;
          }
          return 0;
        }

        /// <summary>
        /// Starts a scan by zeroing the leak count and resetting the leak state of every block in
        /// the table, including freed blocks kept under key 0.
        /// </summary>
        public void OnHeapLeaksBegin()
        {
          cLeaks = 0;
          foreach(IntegerHashtable.Pair pair in allocations)
          {
            Allocation allocation = pair.obj as Allocation;
            allocation.NativeLeakReset();
          }
          SetDirty();
        }

        /// <summary>
        /// Returns false for an address this heap does not track, so MyHeaps and UpdateDo can move
        /// on to older checkpoints.
        /// </summary>
        public bool OnHeapLeak(uint address)
        {
          Allocation allocation = allocations[address] as Allocation;
          if(allocation == null)
            return false;
          cLeaks++;
          allocation.OnNativeLeak();
          return true;
        }

        public override string GetColumnText(int col, object context)
        {
          // A handle below 256 is shown as a generic class name from the debug info. Any other
          // handle is shown as "Heap:0x" followed by eight hex digits.
          bool bIsClassId = this.hHeap < 256;

          switch(col)
          {
            case 0:
              if(bIsClassId)
              {
                IDebugInfo di= ((CallTreeViewer) context).debugInfo;
                return di.GetGenericName("GenericClassId", this.hHeap);
              }
              return String.Format("Heap:0x{0}", hHeap.ToString("X8"));
            case 2:
            case 4:
            case 6:
              if(byteAlloc == 0) return "";
              break;
            case 7:
              return "";
            case 8:
              return this.bExpired ? "Expired" : "";
            case 9:
              return "";

            case 10: return cLeaks == -1 ? "" : cLeaks.ToString();
          }

          return base.GetColumnText(col, context);
        }

        /// <summary>
        /// Current values are allocated minus freed. Example: 10 blocks allocated with 4 freed
        /// shows 6 in column 1.
        /// </summary>
        public override long GetValue(int col)
        {
          switch(col)
          {
            case 1: return this.blockAlloc - this.blockFree;
            case 2: return this.byteAlloc  - this.byteFree;
            case 3: return this.blockAlloc;
            case 4: return this.byteAlloc;
            case 5: return this.blockFree;
            case 6: return this.byteFree;

            case 9: return this.sequence;
          }

          return 0;
        }

        public override bool HasValue(int col)
        {
          return col > 0;
        }
      };

      /// <summary>
      /// Set from the checkpoint count when the checkpoint is inserted and shown as "Checkpoint n"
      /// in column 0.
      /// </summary>
      private int id = -1;

      private long blockAlloc = 0;
      private long blockFree = 0;
      private long byteAlloc = 0;
      private long byteFree = 0;
      private int cLeaks = -1;
      private uint sequence = 0;

      /// <summary>
      /// Caches the last HeapCounter created, so runs of events on the same heap skip the table
      /// lookup.
      /// </summary>
      private HeapCounter activeHeap = null;
      private IntegerHashtable heapTable;


      public MyHeaps(int id)
      { 
        this.id = id; 
        heapTable = new IntegerHashtable();
      }

      /// <summary>
      /// Drops every heap and its display children. cLeaks and sequence keep their values.
      /// </summary>
      public void ResetCounts()
      {
        this.blockAlloc = this.blockFree = this.byteAlloc = this.byteFree = 0;
        heapTable = new IntegerHashtable();
        this.FirstChild = null;
      }

      /// <summary>
      /// Uses the cached counter when the handle matches, otherwise looks the handle up. The cache
      /// is updated only when a counter is created; a table hit does not move it. With bCreate
      /// false, an unknown handle returns null.
      /// </summary>
      private HeapCounter GetHeapCounter(uint hHeap, bool bCreate)
      {
        HeapCounter heapCounter = activeHeap;
        if(heapCounter == null || activeHeap.hHeap != hHeap)
        {
          heapCounter = heapTable[hHeap] as HeapCounter;
          if(heapCounter == null)
          {
            if(bCreate)
            {
              heapCounter = new HeapCounter(hHeap);
              heapTable[hHeap] = heapCounter;
              AddChild(heapCounter);
              activeHeap = heapCounter;
            }
          }
        }
        return heapCounter;
      }

      public void OnHeapDestroy(uint hHeap)
      {
        HeapCounter hc = GetHeapCounter(hHeap, false);
        if(hc != null) hc.OnHeapDestroy();
      }

      /// <summary>
      /// Only in-place reallocations, where the old and new addresses are equal, change anything:
      /// the signed size delta is added to the byte totals. A block that moves to a new address is
      /// not tracked here. The heap counter is created if it is missing.
      /// </summary>
      public void OnHeapReAlloc(uint hHeap, uint pOldMem, uint pNewMem, uint c)
      {
        if(pOldMem == pNewMem)
        {
          this.byteAlloc += GetHeapCounter(hHeap, true).OnHeapResizeBlock(pNewMem, c);
          SetDirty();
        }
      }

      public void OnVerifyBegin(uint hHeap)
      {
        HeapCounter hc = GetHeapCounter(hHeap, false);
        if(hc != null) hc.OnVerifyBegin();
      }

      /// <summary>
      /// Returns false when the heap is unknown here. HeapCounter.OnVerify also returns false, so
      /// the result is false in every shown case.
      /// </summary>
      public bool OnVerify(uint hHeap, uint pMem, uint c)
      {
        HeapCounter hc = GetHeapCounter(hHeap, false);
        return hc != null && hc.OnVerify(pMem, c);
      }

      public void OnVerifyEnd(uint hHeap)
      {
        HeapCounter hc = GetHeapCounter(hHeap, false);
        if(hc != null) hc.OnVerifyEnd();
      }

      /// <summary>
      /// data_0 holds the heap handle, data_1 the block address and data_2 the size. For
      /// GenericAlloc, the upper 16 bits of data_0 carry a method id and the lower 16 the heap or
      /// class id; e.g. 0x00050012 splits into method 5 and id 0x12. sequence is post-incremented,
      /// so each alloc event in this checkpoint gets the next number from 0 upward.
      /// </summary>
      public unsafe void OnHeapAlloc(CTraceEvent* p, CallNodeBase callContext, StackTrace stackTrace)
      {
        uint hHeap = (*p).data_0;
        ushort methodId = 0;

        bool bIsLight = (*p).type == TraceEvent.GenericAlloc;
        if(bIsLight)
        {
          methodId = (ushort) (hHeap >> 16);
          hHeap &= (uint) 65535;
        }

        HeapCounter heapCounter = GetHeapCounter(hHeap, true);

        // Checkpoint totals rise only when the heap counter reports a new block, which keeps
        // repeated reports of the same address from being counted twice.
        if(heapCounter.OnHeapAlloc((*p).data_1, (*p).data_2, callContext, stackTrace, sequence++, methodId))
        {
          this.blockAlloc++;
          this.byteAlloc += (*p).data_2;
          SetDirty();
        }
      }

      /// <summary>
      /// Masks GenericFree handles the same way OnHeapAlloc masks GenericAlloc handles, so both
      /// find the same heap key. Returning false lets UpdateDo try the next older checkpoint.
      /// </summary>
      public unsafe bool OnHeapFree(CTraceEvent* p)
      {
        uint size;

        uint hHeap = (*p).data_0;

        if((*p).type == TraceEvent.GenericFree)
          hHeap &= (uint) 65535;

        HeapCounter heapCounter = GetHeapCounter(hHeap, false);
        if(heapCounter == null) return false;
        if(heapCounter.OnHeapFree((*p).data_1, out size))
        {
          this.blockFree++;
          this.byteFree += size;
          SetDirty();
          return true;
        }
        return false;
      }

      /// <summary>
      /// A handle of 0 only resets this checkpoint's leak total. Any other handle resets that
      /// heap's counts and block states, if the heap exists in this checkpoint.
      /// </summary>
      public void OnHeapLeaksBegin(uint hHeap)
      {
        if(hHeap == 0)
        {
          cLeaks = 0;
          SetDirty();
          return;
        }

        HeapCounter heapCounter = GetHeapCounter(hHeap, false);

        if(heapCounter != null) heapCounter.OnHeapLeaksBegin();
      }

      /// <summary>
      /// The checkpoint's leak count rises only when the heap actually holds the block. A false
      /// return lets UpdateDo ask older checkpoints.
      /// </summary>
      public bool OnHeapLeak(uint hHeap, uint address)
      {
        HeapCounter heapCounter = GetHeapCounter(hHeap, false);
        if(heapCounter == null) return false;
        if(heapCounter.OnHeapLeak(address))
        {
          cLeaks ++;
          return true;
        }
        return false;
      }

      public override string GetColumnText(int col, Object context)
      {
        switch(col)
        {
          case 0:
            return "Checkpoint " + id.ToString();

          // The six count columns are formatted with thousands separators here, rather than
          // through the base class.
          case 1: case 2: case 3: case 4: case 5: case 6:
            return GetValue(col).ToString("N0");

          case 7: case 8: case 9: return "";

          case 10: return cLeaks == -1 ? "" : cLeaks.ToString();
        }
        return base.GetColumnText(col, context);
      }

      public override long GetValue(int col)
      {
        switch(col)
        {
          case 1: return this.blockAlloc - this.blockFree;
          case 2: return this.byteAlloc - this.byteFree;
          case 3: return this.blockAlloc;
          case 4: return this.byteAlloc;
          case 5: return this.blockFree;
          case 6: return this.byteFree;

          case 9: return sequence;
        }

        return 0;
      }

      public override bool HasValue(int col)
      {
        return col > 0;
      }
    };


    /// <summary>
    /// Aggregated statistics for one distinct native call stack. seqId is its creation order
    /// starting at 1 and is shown padded to six digits. Return addresses are kept raw and resolved
    /// to names only when RetNames is first read.
    /// </summary>
    [Serializable]
    public class StackTrace : DisplayNodeX
    {
      string _name;
      public uint cAlloc = 0;
      public uint cFree = 0;

      public uint cLeaks = 0;

      public uint seqId = 0;

      internal UInt32[] _retAddresses;
      String[] _retNames;

      public uint cAllocBytes = 0;
      public uint cFreeBytes = 0;

      public StackTrace(UInt32[] retAddresses, uint seqId)
      {
        this.seqId = seqId;
        this._retAddresses = retAddresses;
      }

      /// <summary>
      /// Resolves names on the first access and caches them in _retNames. Zero addresses become
      /// empty strings. Every other entry becomes "symbol, 0xADDR", a format that
      /// ContextMenu_StackFunctionNamesView relies on when it splits on ", " and takes the last
      /// part.
      /// </summary>
      public String[] RetNames
      {
        get
        {
          if(_retNames == null)
          {
            _retNames = new String[_retAddresses.Length];
            for(int i = 0; i < _retAddresses.Length; ++i)
            {
              if(_retAddresses[i] == 0) { _retNames[i] = "";}
              else
              {
                string funcName = Main.commander.Exec("DbgSym.GetSymbolFromAddr",_retAddresses[i]) as string;
                string addressText = string.Format("0x{0}",_retAddresses[i].ToString("X"));
                _retNames[i] = string.Format("{0}, {1}",funcName,addressText);
              }
            }
          }
          return _retNames;
        }
      }

      /// <summary>
      /// Paired with LeakReset and driven only by Allocation leak-state changes, so cLeaks tracks
      /// how many of this stack's blocks are marked leaked.
      /// </summary>
      public void LeakSet()
      {
        cLeaks++;
        SetDirty();
      }

      public void LeakReset()
      {
        cLeaks--;
        SetDirty();
      }

      public override string GetColumnText(int col, object context)
      {
        switch(col)
        {
          case 0:
            return seqId.ToString("d6");
        }
        return base.GetColumnText(col, context);
      }

      /// <summary>
      /// Current values subtract in uint before widening to long. Column 7 reports the leak count.
      /// </summary>
      public override long GetValue(int col)
      {
        switch(col)
        {
          case 1: return cAlloc - cFree;
          case 2: return cAllocBytes - cFreeBytes;
          case 3: return cAlloc;
          case 4: return cAllocBytes;
          case 5: return cFree;
          case 6: return cFreeBytes;
          case 7: return cLeaks;
        }
        return 0;
      }

      public override bool HasValue(int col)
      {
        return col > 0;
      }
    }

    /// <summary>
    /// Keys a stack by the uint sum of its return addresses, which wraps on overflow. Stacks with
    /// equal sums probe upward. Example: [0x10,0x20] takes key 0x30, then [0x20,0x10] sees a
    /// different sequence there and takes 0x31. Entries are removed only all at once by Clear, so
    /// the probe chains stay intact.
    /// </summary>
    public StackTrace AddStackTrace(uint[] retList, uint cBytes)
    {
      uint key = 0;
      for(uint i = 0; i < retList.Length; ++i)
      {
        key += retList[i];
      }

      StackTrace stackTrace;
      // Stacks whose addresses add up to the same sum go on to the next free key.
      while(stackTraceTable.TryGetValue(key, out stackTrace) && !System.Linq.Enumerable.SequenceEqual(stackTrace._retAddresses, retList))
        key++;
      // When TryGetValue misses, it sets stackTrace to null, which is what selects the creation
      // branch here. The new seqId is the table size plus one.
      if(stackTrace == null)
      {
        stackTrace = new StackTrace(retList, (uint) (1 + stackTraceTable.Count));
        stackTraceTable[key] = stackTrace;
        nativeStackTraceView.AddTop(stackTrace);
      }

      // Each call counts one allocation of cBytes against the stack, whether it is new or already
      // known.
      stackTrace.cAlloc++;
      stackTrace.cAllocBytes += cBytes;
      stackTrace.SetDirty();

      return stackTrace;
    }

    /// <summary>
    /// Used as the form's title.
    /// </summary>
    public static string GetDescriptiveName()
    {
      return "CallExplorer";
    }

    /// <summary>
    /// Converts profiler ticks to display text using the clock frequency from the current debug
    /// info.
    /// </summary>
    private string Ticks2TimeStr(long ticks)
    {
      return viewerHost.GetTimeStr((ulong) ticks, debugInfo.GetClkFreq());
    }

    /// <summary>
    /// Selecting an entry makes its node the context. SetContext sets contextNode before it refills
    /// this combo box, so the SelectedIndexChanged event raised by that refill returns early at the
    /// `node == contextNode` check instead of recursing.
    /// </summary>
    protected void contextComboBoxSelectedIndexChanged(object sender, EventArgs e)
    {
      ComboBox cb = sender as ComboBox;
      treeView.Focus();
      StringObject so = cb.SelectedItem as StringObject;
      SetContext(so.o as CallNodeBase);
    }


    /// <summary>
    /// Managed-object counts per type, kept relative to the previous checkpoint. Each type's
    /// counter lives in either the reference-type or the boxed-value table. A new checkpoint starts
    /// its counters from the previous checkpoint's totals, so its columns show only what happened
    /// since then.
    /// </summary>
    public class Checkpoint : DisplayNode
    {
      public class TypeCounts : DisplayNode
      {
        private TypeCounts prev = null;
        public uint net = 0;
        public uint gross = 0;
        public uint classId = 0;
        public uint appId = 0;
        public uint cNoCallContext = 0;
        public ClassInfo classInfo;
        public TypeTable typeTable;

        private Hashtable callContextTable = new Hashtable();

        /// <summary>
        /// Starts from prev's totals. GetValue subtracts prev again, so a counter on a new
        /// checkpoint begins at zero in every column.
        /// </summary>
        public TypeCounts(TypeCounts prev, ClassInfo info,
          uint _appId, uint _classId, TypeTable _typeTable)
        {
          this.prev = prev;
          if(prev != null)
          {
            net = prev.net;
            gross = prev.gross;
          }

          this.classInfo = info;
          this.appId = _appId;
          this.classId = _classId;
          this.typeTable = _typeTable;
        }

        /// <summary>
        /// Both operands are uints, so the subtraction wraps if net exceeds gross before the result
        /// is widened to long.
        /// </summary>
        public long collected() { return this.gross - this.net; }

        /// <summary>
        /// Shifts the column by one, so columns 1, 2 and 3 are gross, collected and net since the
        /// previous checkpoint. Example: prev gross 10 and this gross 25 shows 15.
        /// </summary>
        public override long GetValue(int col)
        {
          switch(col - 1)
          {
            case 0: return this.gross- (prev == null ? 0 : prev.gross);
            case 1: return this.collected()- (prev == null ? 0 : prev.collected());
            case 2: return this.net - (prev == null ? 0 : prev.net);

          }
          return 0;
        }

        public override bool HasValue(int col)
        {
          switch(col)
          {
            case 1: case 2: case 3:
              return true;
          }

          return false;
        }

        public override String GetColumnText(int col, object context)
        {
          switch(col)
          {
            case 0: return classInfo.name;
            case 5: return classInfo.superName;
          }

          return HasValue(col) ? GetValue(col).ToString("N0") : "";
        }

        /// <summary>
        /// Each allocation raises gross and net. A functionId of 0 is counted as having no call
        /// context. Any other id gets a CallContext whose count starts at 1 on first sight and
        /// rises on each repeat.
        /// </summary>
        public void OnAllocContext(UInt32 functionId, ArrayList dirtyList)
        {
          ++this.gross;
          ++this.net;

          if(functionId == 0)
            ++cNoCallContext;
          else
          {
            if(callContextTable.ContainsKey(functionId))
            {
              CallContext callContext = (CallContext) callContextTable[functionId];
              ++callContext.count;
            }
            else
              callContextTable[functionId] = new CallContext(appId, functionId);
          }

          SetDirty(dirtyList);
          this.typeTable.OnAlloc(classInfo.size, dirtyList);
        }

        class CallContext : DisplayNode
        {
          public uint appId;
          public uint functionId;
          public uint count;

          public CallContext(uint _appId, uint _functionId)
          {
            this.count = 1;
            this.appId = _appId; this.functionId = _functionId;
          }

          public override String GetColumnText(int col, object context)
          {
            if(col == 0)
            {
              IDebugInfo di = ((CallTreeViewer) context).debugInfo;
              return di.GetFunctionName(functionId, true);
            }
            return GetValue(col).ToString("N0");
          }

          public override long GetValue(int col)
          {
            switch(col)
            {
              case 1: return this.count;
            }
            return 0;
          }

          public override bool HasValue(int col)
          {
            switch(col)
            {
              case 1: return true;
            }
            return false;
          }
        };

        /// <summary>
        /// Lists the per-function allocation counts of this type in the given view.
        /// </summary>
        public override void ShowDetails(FastTreeView view)
        {
          foreach(DisplayNode dn in this.callContextTable.Values)
          {
            view.displayList.Add(dn);
          }
          view.RefreshAll();
        }
      };
      //--------------------------------------------------------------------

      public class TypeTable : DisplayNode
      {
        public Hashtable storage = new Hashtable();
        public uint gross = 0;
        public uint net = 0;

        private TypeTable prev;
        private String description;

        public TypeTable(TypeTable prev, String description)
        {
          this.description = description;
          this.prev = prev;
          if(prev != null)
          {
            this.net = prev.net;
            this.gross = prev.gross;
          }
        }

        /// <summary>
        /// Counts objects only; the size argument is not added to any total.
        /// </summary>
        public void OnAlloc(uint size, ArrayList dirtyList)
        {
          ++net;
          ++gross;
          this.SetDirty(dirtyList);
        }

        /// <summary>
        /// Casting both values to int makes the difference signed, so more net than gross shows as
        /// negative rather than wrapping.
        /// </summary>
        public int collected() { return (int) this.gross - (int) this.net; }

        /// <summary>
        /// Uses the same column shift as TypeCounts, plus column 4 for the number of types. Any
        /// other column throws; GetColumnText asks HasValue first, so it only requests columns 1–4.
        /// </summary>
        public override long GetValue(int col)
        {
          switch(col - 1)
          {
            case 0: return this.gross- (prev == null ? 0 : prev.gross);
            case 1: return this.collected()- (prev == null ? 0 : prev.collected());
            case 2: return this.net - (prev == null ? 0 : prev.net);
            case 3: return storage.Count;
          }
          throw new Exception("No column value");
        }

        public override bool HasValue(int col)
        {
          switch(col)
          {
            case 1: case 2: case 3:
            case 4:
              return true;
          }

          return false;
        }

        public override System.Collections.IEnumerator GetEnumerator()
        {
          return storage.Values.GetEnumerator();
        }

        public override bool HasChild() { return storage.Count > 0; }

        public override String GetColumnText(int col, object context)
        {
          if(col == 0) return description;
          return HasValue(col) ? GetValue(col).ToString("N0") : "";
        }

        /// <summary>
        /// The getter returns null for an unknown class id, because a Hashtable miss yields null
        /// and casting null succeeds.
        /// </summary>
        public TypeCounts this[uint index]
        {
          set { storage[index] = value; }
          get { return (TypeCounts) storage[index]; }
        }
      }
      //--------------------------------------------------------------

      private TypeCounts curTypeCounts = null;
      /// <summary>
      /// Caches the class id of curTypeCounts, so runs of allocations of the same class skip the
      /// table lookups.
      /// </summary>
      private UInt32 curClassId = 0;

      private Checkpoint prev = null;

      private IFastBuffer fastBuffer;

      private TypeTable[] typeTables = new TypeTable[2];
      TypeTable referenceTypes = null;
      TypeTable valueTypes = null;

      public uint id = 0;
      public uint cGarbageCycles = 0;
      public uint cStackError = 0;
      public uint cExceptionUnwindEnter = 0;
      public uint cExceptionUnwindLeave = 0;

      /// <summary>
      /// Each table is chained to the matching table of the previous checkpoint, so the type totals
      /// carry over from one checkpoint to the next.
      /// </summary>
      public Checkpoint(Checkpoint prev, uint id, IFastBuffer fastBuffer)
      {
        this.prev = prev;
        this.id = id;
        this.fastBuffer = fastBuffer;
        this.typeTables[0] = referenceTypes = new TypeTable(prev == null ? null : prev.typeTables[0], "Reference types");
        this.typeTables[1] = valueTypes = new TypeTable(prev == null ? null : prev.typeTables[1], "Boxed value types");
      }

      /// <summary>
      /// Looks in the reference-type table first, then the value-type table, and returns null when
      /// neither has the class.
      /// </summary>
      TypeCounts GetTypeCounts(UInt32 classId)
      {
        object typeCounts = referenceTypes[classId];
        if(typeCounts == null)
          typeCounts = valueTypes[classId];
        return typeCounts as TypeCounts;
      }

      /// <summary>
      /// Returns early when the class is already current, so bResetNet matters only for a class
      /// seen here for the first time. A new counter goes into the table that matches
      /// ClassInfo.bValueType. With bResetNet, net starts at 0 instead of the inherited value,
      /// because OnObjectAlive rebuilds net from survivor reports.
      /// </summary>
      public void SetCurTypeCounts(UInt32 classId, bool bResetNet)
      {
        // On the first call, a class id of 0 matches the initial curClassId and leaves
        // curTypeCounts null.
        if(classId == this.curClassId) return;

        this.curTypeCounts = GetTypeCounts(classId);
        if(curTypeCounts == null)
        {
          ClassInfo classInfo = Main.debugInfo.GetClassInfo(classId);

          if(classInfo.bValueType)
          {
            this.curTypeCounts = new TypeCounts(prev == null ? null : prev.GetTypeCounts(classId), 
              classInfo, 0, classId, this.valueTypes);
            this.valueTypes[classId] = this.curTypeCounts;
          }
          else
          {
            this.curTypeCounts = new TypeCounts(prev == null ? null : prev.GetTypeCounts(classId), 
              classInfo, 0, classId, this.referenceTypes);
            this.referenceTypes[classId] = this.curTypeCounts;
          }

          if(bResetNet) this.curTypeCounts.net =0;
        }
        this.curClassId = classId;
      }

      public override System.Collections.IEnumerator GetEnumerator()
      {
        // enumerate over the type counters
        return this.typeTables.GetEnumerator();
      }

      public void OnObjectAllocated(UInt32 classId, UInt32 functionId, ArrayList dirtyList)
      {
        this.SetCurTypeCounts(classId, false);
        this.curTypeCounts.OnAllocContext(functionId, dirtyList);
        SetDirty(dirtyList);
      }

      /// <summary>
      /// Counts one object reported alive after a collection. The expected order is
      /// OnBeginGarbageCollection, then one OnObjectAlive per survivor, then
      /// OnEndGarbageCollection.
      /// </summary>
      public void OnObjectAlive(UInt32 classId)
      {
        this.SetCurTypeCounts(classId, true);
        this.curTypeCounts.net++;
        SetDirty();
      }

      /// <summary>
      /// Zeroes net on both tables and on every type counter in them, so the alive reports that
      /// follow count survivors from zero.
      /// </summary>
      public void OnBeginGarbageCollection()
      {
        Debug.WriteLine("BeginGarbageCollection");
        this.referenceTypes.net = 0;
        this.valueTypes.net = 0;

        foreach(Checkpoint.TypeCounts table in this.referenceTypes)
        {
          table.net = 0;
        }

        foreach(Checkpoint.TypeCounts table in this.valueTypes)
        {
          table.net = 0;
        }
      }

      /// <summary>
      /// Enumerating this yields the two type tables. Each table's net, zeroed at the start of
      /// collection, is rebuilt as the sum of its types' survivor counts.
      /// </summary>
      public void OnEndGarbageCollection()
      {
        Debug.WriteLine("EndGarbageCollection");
        ++cGarbageCycles;

        this.SetDirty();
        foreach(Checkpoint.TypeTable typeTable in this)
        {
          foreach(Checkpoint.TypeCounts typeCounts in typeTable)
          {
            typeCounts.SetDirty();
            typeTable.net += typeCounts.net;
          }
          typeTable.SetDirty();
        }
      }

      public override string GetColumnText(int col, object context)
      {
        if(col == 0)
          return String.Format("Object summary:{0}, garbage cycles:{1}", this.id + 1, this.cGarbageCycles);
        return HasValue(col) ? GetValue(col).ToString("N0") : "";
      }

      /// <summary>
      /// Sums the two tables. HasValue asks only the value-type table because both tables expose
      /// the same columns.
      /// </summary>
      public override long GetValue(int col)
      {
        return this.valueTypes.GetValue(col) + this.referenceTypes.GetValue(col);
      }

      public override bool HasValue(int col)
      {
        return this.valueTypes.HasValue(col);
      }
    };

    /// <summary>
    /// Heap allocations always go to the checkpoint on top (Peek). Enumerating a Stack&lt;T&gt;
    /// runs from the most recently pushed checkpoint to the oldest, which is the order UpdateDo
    /// uses to search for frees and leaks.
    /// </summary>
    private Stack<MyHeaps> checkpoints = new Stack<MyHeaps>();
    /// <summary>
    /// Keyed by the sum of return addresses with upward probing, as described at AddStackTrace.
    /// </summary>
    private Dictionary<uint, StackTrace> stackTraceTable = new Dictionary<uint, StackTrace>();

    public MyToolStrip myToolStrip = new MyToolStrip("CallExplorer.ToolStrip");

    /// <summary>
    /// Takes the shared services from Main, then builds the layout: a filled tree panel topped by a
    /// context combo box, and a left summary panel with Functions, Managed Heap and Native Memory
    /// tabs. The order of CreateColumn calls fixes each view's column indices, and those indices
    /// must match the GetValue and GetColumnText switch cases of the nodes shown in that view.
    /// </summary>
    public CallTreeViewer(ITraceViewerFactory factory, ICommander commander)
    {     
      this.commander = commander;
      this.viewerHost = Main.viewerHost;
      this.fastBuffer = Main.fastBuffer;
      this.debugInfo = Main.debugInfo;

      this.factory = factory;

      // dummy panel for filling
      this.treePanel = new Panel();
      treePanel.Dock = DockStyle.Fill;
      treePanel.Parent = this;

      viewList = new List<FastTreeView>();

      viewList.Add(treeView = new FastTreeView("CallTree", this));
      treeView.Parent = treePanel;
      treeView.Dock = DockStyle.Fill;
      treeView.Visible = true;
      // Column 0 is the name. The following columns are 1 Visits through 5 Avg Time, matching
      // CallNodeBase.GetValue cases 1–5.
      treeView.CreateColumn("Name", 100, 0);    // by the way, this is to the right of the summary view
      treeView.CreateColumn("Visits", -2, 1);
      treeView.CreateColumn("% ThreadTime", -2, 1);
      treeView.CreateColumn("Time", -2, 1);
      treeView.CreateColumn("% ParentTime", 0, 1);
      treeView.CreateColumn("Avg Time", -2, 1);

      // Columns 6–8 are the native block columns, 9–10 the managed object columns, 11–12 the
      // exception columns and 13 the source file. CallNodeBase.GetValue and
      // CallNode_FuncSelfProxy.GetValue index by these positions.
      treeView.CreateColumn("Blks Net (Native)", -2, 1);
      treeView.CreateColumn("Blks Gross (Native)", -2, 1);
      treeView.CreateColumn("Blks Leaked (Native)", -2, 1);

      treeView.CreateColumn("Objects (Managed)", -2, 1);
      treeView.CreateColumn("Boxes (Managed)", 0, 1);
      
      treeView.CreateColumn("Throw", -2, 1);
      treeView.CreateColumn("Unwind", -2, 1);
      treeView.CreateColumn("Source file", 0, 1);

      treeView.clkCallback += OnFunctionTreeClk;
      treeView.dblclkCallback += OnFunctionTreeDblclk;
      treeView.ContextMenu.Popup += new EventHandler(TreeMenuPopup);

      contextComboBox = new System.Windows.Forms.ComboBox();
      contextComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      contextComboBox.BackColor = SystemColors.Control;
      contextComboBox.SelectedIndexChanged +=
        new EventHandler(this.contextComboBoxSelectedIndexChanged);

      StatusBar sb = new StatusBar();
      sb.Parent = treePanel;
      sb.Dock = DockStyle.Top;
      sb.ShowPanels = true;

      this.contextComboBox.Parent = sb;

      StatusBarPanel panel = new StatusBarPanel();
      panel.AutoSize = StatusBarPanelAutoSize.Contents;
      panel.Text = "CALL TREE    Context:";
      panel.MinWidth = 0;
      panel.BorderStyle = StatusBarPanelBorderStyle.None;
      sb.Panels.Add(panel);

      this.contextComboBox.Top = 2;
      this.contextComboBox.Left = panel.Width;
      this.contextComboBox.Width = sb.Width - panel.Width;
      this.contextComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
      
      mainSplitter  = new Splitter();
      mainSplitter.Parent = this;
      mainSplitter.Dock = DockStyle.Left;

      summaryPanel = new Panel();
      summaryPanel.Dock = DockStyle.Left;
      summaryPanel.Parent = this;
      summaryPanel.Width = this.summaryPanelWidth.curValue;
      summaryPanel.SizeChanged += new EventHandler(this.summaryPanel_SizeChanged);

      summaryTabCtrl = new TabControl();
      summaryTabCtrl.Parent = summaryPanel;
      summaryTabCtrl.Width = 200;
      summaryTabCtrl.Dock = DockStyle.Fill;
      summaryTabCtrl.Alignment = TabAlignment.Bottom;

      //-------------------------------------------------
      TabPage functionTab = new TabPage("Functions");

      viewList.Add(summaryFunctionView = 
        new FastTreeView("CallTreeFunctionSummary", this));
      summaryFunctionView.Dock = DockStyle.Fill;
      // Column indices 1–16 here match SummarizeCallsBase.GetValue. In this view Boxes comes
      // before Objects (12 then 13), the reverse of the call tree, and GetValue follows that
      // order.
      summaryFunctionView.CreateColumn("Name", 100, 0);
      summaryFunctionView.CreateColumn("Nodes", -2, 1);
      summaryFunctionView.CreateColumn("Visits", -2, 1);
      summaryFunctionView.CreateColumn("Self Time",-2, 1);
      summaryFunctionView.CreateColumn("% Total Self Time", -2, 1);
      summaryFunctionView.CreateColumn("Avg Self Time", -2, 1);
      summaryFunctionView.CreateColumn("S+C Time",0, 1);
      summaryFunctionView.CreateColumn("% Total S+C Time", 0, 1);
      summaryFunctionView.CreateColumn("Avg S+C Time", 0, 1);

      summaryFunctionView.CreateColumn("Blks Net (Native)", -2, 1);
      summaryFunctionView.CreateColumn("Blks Gross (Native)", -2, 1);
      summaryFunctionView.CreateColumn("Blks Leaked (Native)", -2, 1);

      summaryFunctionView.CreateColumn("Boxes (Managed)", 0, 1);
      summaryFunctionView.CreateColumn("Objects (Managed)", -2, 1);
      summaryFunctionView.CreateColumn("Throw", 0, 1);
      summaryFunctionView.CreateColumn("Unwind", -2, 1);
      summaryFunctionView.CreateColumn("Source file", 0, 1);
      summaryFunctionView.ContextMenu.Popup += new EventHandler(CallSummaryMenuPopup);
      summaryFunctionView.dblclkCallback += new ActionCallback(OnSummaryFunctionDblclk);

      functionTab.Controls.Add(summaryFunctionView);
      this.summaryTabCtrl.TabPages.Add(functionTab);

      //-------------------------------------------------
      TabPage classTab = new TabPage("Managed Heap");

      viewList.Add(summaryClassView = 
        new FastTreeView("CallTreeManagedHeap", this));
      summaryClassView.Dock = DockStyle.Fill;
      // Columns 1 and 2 are objects and bytes, matching SummaryClass, ClassCounter and
      // SummaryClassTop.
      summaryClassView.CreateColumn("Type / Method", 300, 0);
      summaryClassView.CreateColumn("Objects", -2, 1);
      summaryClassView.CreateColumn("Bytes", -2, 1);
      summaryClassView.dblclkCallback += new ActionCallback(OnSummaryClassDblclk);

      classTab.Controls.Add(summaryClassView);
      this.summaryTabCtrl.TabPages.Add(classTab);

      //-------------------------------------------------
      TabPage nativeHeapTab = new TabPage("Native Memory");

      viewList.Add(nativeHeapView = new FastTreeView("CallTreeNativeMemory", this));
      nativeHeapView.Dock = DockStyle.Fill;
      // Columns 0–11 match the cases in Allocation, HeapCounter and MyHeaps: current, allocated
      // and freed counts in 1–6, then function, status, sequence, leaks and stack trace id in
      // 7–11.
      nativeHeapView.CreateColumn("Name", 100, 0);
      nativeHeapView.CreateColumn("Cur blocks", -2, 1);
      nativeHeapView.CreateColumn("Cur bytes", -2, 1);
      nativeHeapView.CreateColumn("Alloc blocks", -2, 1);
      nativeHeapView.CreateColumn("Alloc bytes", 0, 1);
      nativeHeapView.CreateColumn("Free blocks", -2, 1);
      nativeHeapView.CreateColumn("Free bytes", 0, 1);
      nativeHeapView.CreateColumn("Allocating function", 100, 1);
      nativeHeapView.CreateColumn("Status", -2, 1);
      nativeHeapView.CreateColumn("Sequence", -2, 1);
      nativeHeapView.CreateColumn("Leaks", -2, 1);
      nativeHeapView.CreateColumn("StackTraceID", -2, 1);

      nativeHeapView.dblclkCallback += OnNativeHeapDblclk;
      nativeHeapView.ContextMenu.Popup += new EventHandler(NativeHeapSummaryMenuPopup);

      nativeHeapTab.Controls.Add(nativeHeapView);

      Splitter    nativeMemorySplitter       = new Splitter();

      nativeHeapTab.Controls.Add(nativeMemorySplitter);
      nativeMemorySplitter.Dock              = DockStyle.Bottom;

      MySplitFrame msf = new MySplitFrame(true);
      msf.Dock = DockStyle.Bottom;
      nativeHeapTab.Controls.Add(msf);

      //------------------------------
      viewList.Add(nativeStackTraceView = new FastTreeView("CallTreeNativeStackTrace", this));
      // Columns 0–7 match StackTrace.GetValue and GetColumnText.
      nativeStackTraceView.CreateColumn("StackTraceID", 100, 0);   // will expand
      nativeStackTraceView.CreateColumn("Cur blks", -2, 1);
      nativeStackTraceView.CreateColumn("Cur bytes", -2, 1);
      nativeStackTraceView.CreateColumn("Alloc blks", -2, 1);
      nativeStackTraceView.CreateColumn("Alloc bytes", -2, 1);
      nativeStackTraceView.CreateColumn("Free blks", -2, 1);
      nativeStackTraceView.CreateColumn("Free bytes", -2, 1);
      nativeStackTraceView.CreateColumn("Leaks", -2, 1);
      nativeStackTraceView.Dock = DockStyle.Fill;
      nativeStackTraceView.clkCallback += this.OnNativeStackTraceViewClk;
      msf.panel2.Controls.Add(nativeStackTraceView); 

      viewList.Add(stackFunctionNamesView = new FastTreeView("StackFunctionNames", this));
      stackFunctionNamesView.CreateColumn("StackTrace Content", 500, 0);
      stackFunctionNamesView.Dock = DockStyle.Fill;
      // Sorting is turned off so the frames stay in stack order.
      stackFunctionNamesView.bEnableSort = false;
      stackFunctionNamesView.ContextMenu.Popup +=new EventHandler(StackFunctionNamesView_MenuPopup);
      msf.panel1.Controls.Add(stackFunctionNamesView);

      this.summaryTabCtrl.TabPages.Add(nativeHeapTab);

      // Must run after nativeHeapView exists, since the checkpoint is added to it. It also
      // guarantees that checkpoints is never empty when UpdateDo calls Peek.
      this.InsertCheckpoint();

      StatusBar summaryStatusBar = new StatusBar();
      summaryStatusBar.Parent = summaryPanel;
      summaryStatusBar.Dock = DockStyle.Top;
      summaryStatusBar.SizingGrip = false;
      summaryStatusBar.ShowPanels = true;

      panel = new StatusBarPanel();
      panel.AutoSize = StatusBarPanelAutoSize.Contents;
      panel.Text = " SUMMARY    Context:";
      panel.MinWidth = 0;
      panel.BorderStyle = StatusBarPanelBorderStyle.None;    // no border to "sunken" area
      summaryStatusBar.Panels.Add(panel);

      sbpSummaryTarget = new StatusBarPanel();
      sbpSummaryTarget.AutoSize = StatusBarPanelAutoSize.Spring;
      sbpSummaryTarget.Text = "[location]";
      sbpSummaryTarget.BorderStyle = StatusBarPanelBorderStyle.Sunken;
      summaryStatusBar.Panels.Add(sbpSummaryTarget);

      StatusBarPanel grip = new StatusBarPanel();
      grip.MinWidth = 0;
      grip.Width = 5;   // looks like a grip
      grip.BorderStyle = StatusBarPanelBorderStyle.None;

      summaryStatusBar.Panels.Add(grip);

      this.Toolbar_Init();

      this.Text = GetDescriptiveName();
      commander.AddCommandObject(this);
    }
    /// <summary>
    /// Every button routes to toolButtonClick, which switches on the button text, so a caption
    /// change here has to be matched there.
    /// </summary>
    public void Toolbar_Init(){
      Controls.Add(myToolStrip);
      ToolStripButton btnLoad = new ToolStripButton("Load");
      btnLoad.Click += new EventHandler(this.toolButtonClick);
      btnLoad.ToolTipText = "Load the viewer with a saved file";
      myToolStrip.Items.Add(btnLoad);

      ToolStripButton btnSave = new ToolStripButton("Save");
      btnSave.Click += new EventHandler(this.toolButtonClick);
      btnSave.ToolTipText = "Save the viewer to a file";
      myToolStrip.Items.Add(btnSave);

      ToolStripButton btnClear = new ToolStripButton("Clear");
      btnClear.Click += new EventHandler(this.toolButtonClick);
      btnClear.ToolTipText = "Clear the viewer of profile data";
      myToolStrip.Items.Add(btnClear);
      myToolStrip.AddSeparator();

      ToolStripComboBox cb = new ToolStripComboBox();
      cb.ToolTipText = "Search the Summary viewer";
      cb.Width *= 2;
      cb.KeyDown += this.cb_KeyDown;
      myToolStrip.Items.Add(cb);
      myToolStrip.AddSeparator();

      ToolStripButton btnLeak = new ToolStripButton("Leaks");
      btnLeak.Click += new EventHandler(this.toolButtonClick);
      btnLeak.ToolTipText = "Find leaks in native memory";
      myToolStrip.Items.Add(btnLeak);

      ToolStripButton btnCheckpoint = new ToolStripButton("Checkpoint");
      btnCheckpoint.Click += new EventHandler(this.toolButtonClick);
      btnCheckpoint.ToolTipText = "Add a new native resource checkpoint";
      myToolStrip.Items.Add(btnCheckpoint);
    }


    /// <summary>
    /// On Return, searches the active summary tab and moves the text to the end of the drop-down
    /// history; removing it first keeps the list free of duplicates. Any other key is passed to the
    /// form's OnKeyDown.
    /// </summary>
    private void cb_KeyDown(object sender, KeyEventArgs e){
      if(e.KeyCode == Keys.Return)
      {
        ComboBox cb = (sender as ToolStripControlHost).Control as ComboBox;
        string s = cb.Text;
        Search(s);
        cb.Items.Remove(s);
        cb.Items.Add(s);
        cb.Text = s;
        cb.SelectAll();
        cb.Focus();
        return;
      }
      base.OnKeyDown(e);
    }

    private void toolButtonClick(object sender, EventArgs e){
      ToolStripItem button = (ToolStripItem) sender;
      switch(button.Text)
      {
        case "Leaks" : ContextMenu_SearchLeaks(null, null); break;
        case "Load": { 
                       OpenFileDialog ofd = new OpenFileDialog();
                       // The filter has the form "Name|*ext|All files(*.*)|*.*", with the
                       // description and extension taken from the factory.
                       ofd.Filter = string.Format("{0}|*{1}|All files(*.*)|*.*",factory.GetMenuName(),factory.GetFileExtension());
                       ofd.RestoreDirectory = true;
                       ofd.InitialDirectory = Directory.GetCurrentDirectory();
                       if(ofd.ShowDialog() == DialogResult.OK)
                       {
                         this.OpenSelf(ofd.FileName);
                       }
                       break;
                     }
        case "Save": {
                       SaveFileDialog sfd = new SaveFileDialog();
                       sfd.Filter = string.Format("{0}|*{1}|All files(*.*)|*.*",factory.GetMenuDescription(),factory.GetFileExtension());
                       sfd.RestoreDirectory = true;
                       sfd.InitialDirectory = Directory.GetCurrentDirectory();
                       if(sfd.ShowDialog() == DialogResult.OK)
                       {
                         this.SaveSelf(sfd.FileName);
                       }
                       break;
                     }
        case "Clear": Clear(); break;
        case "Checkpoint": InsertCheckpoint(); break;
      }
    }




    /// <summary>
    /// A double click opens the tree's context menu at the clicked point.
    /// </summary>
    private void OnFunctionTreeDblclk(int row, Point pt)
    {
      this.treeView.ContextMenu.Show(treeView, pt);
    }

    private void OnFunctionTreeClk(int row, Point pt)
    {
      CallNodeBase callNodeBase = treeView.displayList[row] as CallNodeBase;
      ShowTreeNodeDetail(callNodeBase);
    }
    
    /// <summary>
    /// Rebuilds both summary views for a subtree. The class summary is built first because
    /// SummarizeCalls_Top keeps it for live managed allocations. ClearCallSummary runs over the
    /// whole root so that nodes outside the new subtree lose their old summary links; the new top
    /// then links every function node inside the subtree. The node's root must be a CallNode_App.
    /// </summary>
    private void SetSummaryContext(CallNodeBase node)
    {
      // SummarizeCalls_Top.Summarize reads the debug info through this static, so it must be set
      // before the top is built.
      CallTreeViewer.TheCallTreeViewer = this;

      this.summarizedNode = node;

      this.summaryClassView.Clear();
      this.summaryFunctionView.Clear();

      if(node != null)
      {
        // Caps the path text at 512 characters plus "...".
        this.sbpSummaryTarget.Text = node.GetPath(512, this);

        SummaryClassTop summaryClassTop = new SummaryClassTop(node);
        this.summaryClassView.AddTop(summaryClassTop);
        node.SummarizeClasses(summaryClassTop);
        summaryClassTop.Expand(this.summaryClassView);
        this.summaryClassView.RefreshAll();

        CallNode_App root = node.GetRoot() as CallNode_App;
        root.ClearCallSummary();
        root.summarizeCalls_Top = 
          new SummarizeCalls_Top(node, summaryClassTop, this.summarizeCallsByModule.curValue != 0);

        this.summaryFunctionView.AddTop(root.summarizeCalls_Top);
        root.summarizeCalls_Top.Expand(this.summaryFunctionView);
        this.summaryFunctionView.RefreshAll();
      }
    }


    protected override void OnPaint(PaintEventArgs pea)
    {
      base.OnPaint(pea);
    }

    protected override void OnActivated(EventArgs e)
    {
      base.OnActivated(e);
    }

    /// <summary>
    /// Unregisters both command objects that the constructor and toolbar made available.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
      commander.RemoveCommandObject(this);
      commander.RemoveCommandObject(this.myToolStrip);
      base.OnClosed(e);
    }

    /// <summary>
    /// targetDepth picks which occurrence to show and moves one step further on each call. From 0
    /// nothing can match, so it falls back to 1. Example: with three matches, successive calls show
    /// the first, second and third, then targetDepth reaches 4, finds nothing and wraps back to the
    /// first.
    /// </summary>
    private void FindCallNode_Func(uint refId)
    {
      CallNodeBase nthMatch = 
        summarizedNode.Find_NthMatch(this.targetDepth, refId);

      if(nthMatch == null)
      {
        targetDepth = 1;
        nthMatch = summarizedNode.Find_NthMatch(this.targetDepth, refId);
      }

      if(nthMatch != null)
      {
        targetDepth++;
        ShowTreeNode(nthMatch);
      }
    }

    private void ShowTreeNodeDetail(CallNodeBase node)
    {
    }

    /// <summary>
    /// The node must be made displayed before its displayRow can be selected, since that is when
    /// the row is assigned.
    /// </summary>
    private void ShowTreeNode(CallNodeBase node)
    {
      ShowTreeNodeDetail(node);
      node.EnsureDisplayed(treeView);
      treeView.SelectItem(node.displayRow);
      treeView.RefreshAll();
    }

    /// <summary>
    /// Common counters of every call-tree node. Self counters are updated by events as they arrive;
    /// descendant visit and allocation totals are rebuilt lazily by ResetStale. Throw and unwind
    /// descendant counts are instead pushed eagerly to ancestors. allocSelf and allocDescendant
    /// stay null until first needed, and callSummary links a node into the current function
    /// summary.
    /// </summary>
    [Serializable]
    public abstract class CallNodeBase : DisplayNodeX
    {
      public static int errors = 0;

      /// <summary>
      /// Non-zero while a call through this node is running; Stop clears it, and NeedsRefresh
      /// reports it.
      /// </summary>
      public long startTime = 0;
      public long timeTotal = 0;
      public long timeChild = 0;
      public long timeLast = 0;

      public uint visitSelf = 0;
      public uint visitDescendant = 0;

      public ushort throwSelf = 0;
      public ushort throwDescendant = 0;

      public ushort unwindSelf = 0;
      public ushort unwindDescendant = 0;

      public AllocCount allocSelf = null;
      public AllocCount allocDescendant = null;
      public SummarizeCalls_Function callSummary = null;

      /// <summary>
      /// Each subclass writes its own record and then its children, in an order its static
      /// FastDeserializeTree reads back.
      /// </summary>
      internal abstract void FastSerializeTree(BinaryWriter writer);
      /// <summary>
      /// Layout: four longs, two uints, four ushorts, then for self and for descendant a presence
      /// flag followed by an AllocCount when present. callSummary is not written; SetSummaryContext
      /// rebuilds the links after a load.
      /// </summary>
      internal virtual void FastSerialize(BinaryWriter writer)
      {
        writer.Write(startTime);
        writer.Write(timeTotal);
        writer.Write(timeChild);
        writer.Write(timeLast);

        writer.Write(visitSelf);
        writer.Write(visitDescendant);

        writer.Write(throwSelf);
        writer.Write(throwDescendant);

        writer.Write(unwindSelf);
        writer.Write(unwindDescendant);

        if(allocSelf == null) 
          writer.Write(false);
        else
        {
          writer.Write(true);
          allocSelf.FastSerialize(writer);
        }

        if(allocDescendant == null) 
          writer.Write(false);
        else
        {
          writer.Write(true);
          allocDescendant.FastSerialize(writer);
        }
      }

      /// <summary>
      /// Must read exactly what FastSerialize wrote, in the same order.
      /// </summary>
      internal virtual void FastDeserialize(BinaryReader reader, int version)
      {
        startTime = reader.ReadInt64();
        timeTotal = reader.ReadInt64();
        timeChild = reader.ReadInt64();
        timeLast = reader.ReadInt64();

        visitSelf = reader.ReadUInt32();
        visitDescendant = reader.ReadUInt32();

        throwSelf = reader.ReadUInt16();
        throwDescendant = reader.ReadUInt16();

        unwindSelf = reader.ReadUInt16();
        unwindDescendant = reader.ReadUInt16();

        if(reader.ReadBoolean())
        {
          allocSelf = new AllocCount();
          allocSelf.FastDeserialize(reader, version);
        }

        if(reader.ReadBoolean())
        {
          allocDescendant = new AllocCount();
          allocDescendant.FastDeserialize(reader, version);
        }
      }

      public long timeSelf { get { return timeTotal - timeChild; } }
      public virtual long VisitSelf { get { return visitSelf; } }
      public long TotalThrow { get { return throwSelf + throwDescendant; } }
      public long TotalUnwind { get { return unwindSelf + unwindDescendant; } }
      /// <summary>
      /// Returns 0 instead of dividing by zero when the node was never entered.
      /// </summary>
      public long timeAvg { get { return visitSelf == 0 ? 0 : timeTotal / visitSelf; } }

      //------------------------------

      public override bool NeedsRefresh()
      {
        return startTime != 0;  
      }

      public override Brush GetColumnBrush(int col, Brush defaultBrush)
      {
        return defaultBrush;
      }

      /// <summary>
      /// Returns 0 in the base class, which makes GetPercentThreadTime return 0 for app and thread
      /// nodes; CallNode_Func supplies its thread's total.
      /// </summary>
      public virtual long ThreadTime { get { return 0; } }
      public virtual long TimeTotal { get { return timeTotal; } }

      /// <summary>
      /// Returns a fraction rather than a percentage, for example 0.25 for a quarter of the
      /// thread's time.
      /// </summary>
      public virtual double GetPercentThreadTime()
      {
        long threadTime = this.ThreadTime;
        if(threadTime == 0) return 0;
        return this.TimeTotal * 1.0 / threadTime;
      }

      public virtual double GetPercentParentTime()
      {
        return 0;
      }

      /// <summary>
      /// Columns 2 and 4 scale the fraction by 1000 into a sortable integer: 300 of 1200 ticks
      /// gives 0.25, stored as 250. Column 5 shows the total time itself when there are no self
      /// visits, instead of dividing by zero.
      /// </summary>
      public override long GetValue(int col)
      {
        switch(col)
        {
          case 1:   return this.visitSelf + this.visitDescendant;
          case 2:   return (long) (1000 * this.GetPercentThreadTime());
          case 3:   return this.TimeTotal;
          case 4:   return (long) (1000 * GetPercentParentTime());
          case 5:   return this.VisitSelf == 0 ? this.TimeTotal : this.TimeTotal / this.VisitSelf;

          case 6:   return this.NativeBlocksAlloc()- this.NativeBlocksFree();
          case 7:   return this.NativeBlocksAlloc();
          case 8:   return this.NativeBlocksLeak();

          case 9:   return this.AllocTotalRefObj();   // reference objects
          case 10:  return this.AllocTotalBoxVal();   // boxed objects

          case 11:  return this.TotalThrow;
          case 12:  return this.TotalUnwind;
        }
        return 0;
      }

      /// <summary>
      /// Column 0 (name) and column 13 (source file) are text.
      /// </summary>
      public override bool HasValue(int col)
      {
        switch(col)
        {
          case 0: case 13:
            return false;
          default:
            return true;
        }
      }

      /// <summary>
      /// Each total treats a missing counter object as zero.
      /// </summary>
      uint AllocTotalRefObj() { return (this.allocSelf == null ?  0 : allocSelf.refObj) + (allocDescendant == null ? 0 : allocDescendant.refObj); }
      uint AllocTotalBoxVal(){ return (this.allocSelf == null ?  0 : allocSelf.boxVal) + (allocDescendant == null ? 0 : allocDescendant.boxVal); }
      uint AllocTotalBytes() { return (this.allocSelf == null ?  0 : allocSelf.bytes) + (allocDescendant == null ? 0 : allocDescendant.bytes); }

      uint NativeBlocksAlloc() { return (this.allocSelf == null ?  0 : allocSelf.nativeBlocksAlloc) + (allocDescendant == null ? 0 : allocDescendant.nativeBlocksAlloc); }
      uint NativeBlocksFree() { return (this.allocSelf == null ?  0 : allocSelf.nativeBlocksFree) + (allocDescendant == null ? 0 : allocDescendant.nativeBlocksFree); }
      uint NativeBlocksLeak() { return (this.allocSelf == null ?  0 : allocSelf.nativeBlocksLeak) + (allocDescendant == null ? 0 : allocDescendant.nativeBlocksLeak); }

      /// <summary>
      /// Creates allocSelf on first use and mirrors the event into the call summary, if this node
      /// has one.
      /// </summary>
      public void OnNativeAlloc() 
      {
        if(this.allocSelf == null) this.allocSelf = new AllocCount();
        this.allocSelf.OnNativeAlloc();
        if(this.callSummary != null) this.callSummary.OnNativeAlloc();
      }

      /// <summary>
      /// Does not mark anything stale itself; Allocation.OnNativeFree calls SetStaleAndDirty right
      /// after.
      /// </summary>
      public void OnNativeFree() 
      {
        if(allocSelf == null) this.allocSelf = new AllocCount();
        this.allocSelf.OnNativeFree();
        if(this.callSummary != null) callSummary.OnNativeFree();
      }

      /// <summary>
      /// Marks the node stale here because Allocation.OnNativeLeak does not.
      /// </summary>
      public void OnNativeLeak() 
      {
        if(this.allocSelf == null) this.allocSelf = new AllocCount();
        this.allocSelf.OnNativeLeak();
        SetStaleAndDirty();
        if(this.callSummary != null) this.callSummary.OnNativeLeak();
      }

      public void NativeLeakReset()
      {
        if(this.allocSelf != null) this.allocSelf.NativeLeakReset();
        SetStaleAndDirty();
        if(this.callSummary != null) this.callSummary.NativeLeakReset();
      }

      /// <summary>
      /// Marks the parent stale so its next ResetStale recomputes descendant totals, and flags this
      /// row for repaint.
      /// </summary>
      public virtual void SetStaleAndDirty()
      {
        this.Parent.SetStale();
        this.bDirty = true;
      }

      /// <summary>
      /// Runs only for a stale node. It clears the descendant totals, brings each child up to date
      /// first, then sums each child's full totals. Example: children with 2 self plus 3 descendant
      /// visits and 1 self visit give visitDescendant 6. allocDescendant is created only if some
      /// child has allocation counters.
      /// </summary>
      public override void ResetStale()
      {
        if(bStale)
        {
          visitDescendant = 0;
          if(allocDescendant != null) allocDescendant.Clear();

          for(CallNodeBase c = FirstChild as CallNodeBase; c != null; c = c.Next as CallNodeBase)
          {
            c.ResetStale();
            visitDescendant += c.visitTotal();
            if(c.allocSelf != null || c.allocDescendant != null)
            {
              if(allocDescendant == null) allocDescendant = new AllocCount();
              allocDescendant.refObj += c.AllocTotalRefObj();
              allocDescendant.boxVal += c.AllocTotalBoxVal();
              allocDescendant.bytes  += c.AllocTotalBytes();

              allocDescendant.nativeBlocksAlloc += c.NativeBlocksAlloc();
              allocDescendant.nativeBlocksFree += c.NativeBlocksFree();
              allocDescendant.nativeBlocksLeak += c.NativeBlocksLeak();
            }
          }
          bStale = false;
        }
      }

      public virtual string GetName(object context) { return "CallNodeBase"; }

      /// <summary>
      /// Recurses through the whole subtree so that no node keeps a link to a summary that is being
      /// replaced.
      /// </summary>
      public void ClearCallSummary() 
      { 
        this.callSummary = null; 
        for(CallNodeBase c = FirstChild as CallNodeBase; c != null; c = c.Next as CallNodeBase)
        {
          c.ClearCallSummary();
        }
      }

      /// <summary>
      /// The base class searches only its children. CallNode_Func checks itself first, so the
      /// result is the first match in preorder.
      /// </summary>
      public virtual CallNodeBase FindFirstMatch(uint functionId)
      {
        for(CallNodeBase c = FirstChild as CallNodeBase; c != null; c = c.Next as CallNodeBase)
        {
          CallNodeBase result = c.FindFirstMatch(functionId);
          if(result != null) return result;
        }
        return null;
      }
      
      /// <summary>
      /// Passes a copy of n, so the caller's own count is not used up by the search.
      /// </summary>
      public virtual CallNodeBase Find_NthMatch(int n, uint refId)
      {
        return Find_NthMatch(ref n, refId);
      }

      /// <summary>
      /// The same n is shared by reference across the whole traversal, and every match on the way
      /// decrements it, so the nth match in preorder is returned.
      /// </summary>
      public virtual CallNodeBase Find_NthMatch(ref int n, uint refId)
      {
        for(CallNodeBase c = FirstChild as CallNodeBase; c != null; c = c.Next as CallNodeBase)
        {
          CallNodeBase match = c.Find_NthMatch(ref n, refId);
          if(match != null) return match;
        }
        return null;
      }

      public virtual void SummarizeCalls(CallTreeViewer.SummarizeCalls_Top summaryFunctionTop)
      {
        for(CallNodeBase c = FirstChild as CallNodeBase; c != null; c = c.Next as CallNodeBase)
        {
          c.SummarizeCalls(summaryFunctionTop);
        }
      }

      public virtual void SummarizeClasses(CallTreeViewer.SummaryClassTop summaryClassTop)
      {
        for(CallNodeBase c = FirstChild as CallNodeBase; c != null; c = c.Next as CallNodeBase)
        {
          c.SummarizeClasses(summaryClassTop);
        }
      }

      public uint visitTotal() { return this.visitDescendant + this.visitSelf; }

      /// <summary>
      /// Returns this node's share of its parent's total time, or 0 when there is no call-node
      /// parent or the parent's time is 0.
      /// </summary>
      public override double GetImageFractionalValue()
      {
        CallNodeBase parentNode = this.Parent as CallNodeBase;
        if(parentNode == null) return 0;
        if(parentNode.TimeTotal != 0) return (1.0 * TimeTotal) / parentNode.TimeTotal;
        return 0;
      }

      /// <summary>
      /// Builds the path from the node up to the root, joined with backslashes, e.g. "Foo\thread 3,
      /// 12 call nodes\app". The length is checked only after an ancestor is appended, so the
      /// result can reach maxLength plus "..." and a single long name is never cut.
      /// </summary>
      public String GetPath(int maxLength, object context)
      {
        string result = this.GetColumnText(0, context);

        for(CallNodeBase parent = Parent as CallNodeBase; parent != null; parent = parent.Parent as CallNodeBase)
        {
          result = result + "\\" + parent.GetColumnText(0, context);
          if(result.Length > maxLength)
          {
            result = result.Substring(0, maxLength);
            result += "...";
            break;
          }
        }

        return result;
      }

      /// <summary>
      /// Formats percentages and times through the viewer host. Column 13 shows a source file only
      /// for function nodes. Any other column is the value with thousands separators.
      /// </summary>
      public override String GetColumnText(int col, object context)
      {
        switch(col)
        {
          case 0: return this.GetName(context);
          case 2: return (context as CallTreeViewer).viewerHost.GetPercentStr(GetPercentThreadTime());
          case 4: return (context as CallTreeViewer).viewerHost.GetPercentStr(GetPercentParentTime());
          
          case 3: case 5:  
           long time = this.GetValue(col);
           return (context as CallTreeViewer).Ticks2TimeStr(time);

          case 13:
           CallTreeViewer ctv = context as CallTreeViewer;
           IDebugInfo di = ctv.debugInfo;
           CallNode_Func cnf = this as CallNode_Func;
           if(cnf != null)
             return di.GetSrcFileName(cnf.functionId, cnf.bManaged);
           else return "";
        }
        return this.GetValue(col).ToString("N0");
      }
    };

    //--------------------------- CallNode_Thread -----
    [Serializable]
    public class CallNode_Thread : CallNodeBase
    {
      /// <summary>
      /// Writes eight uint fields, then the base record. curCall and jitMetric are not saved.
      /// </summary>
      internal override void FastSerialize(BinaryWriter writer)
      {
        writer.Write(this.runId);
        writer.Write(this.unbalancedLeave);
        writer.Write(threadAllocs);
        writer.Write(this.cChild);
        writer.Write(this.cEnter);
        writer.Write(this.cLeave);
        writer.Write(this.cBalance);
        writer.Write(this.cLeaveError);
        base.FastSerialize(writer);
      }

      internal override void FastDeserialize(BinaryReader reader, int version)
      {
        this.runId = reader.ReadUInt32();
        this.unbalancedLeave = reader.ReadUInt32();
        threadAllocs = reader.ReadUInt32();
        this.cChild = reader.ReadUInt32();
        this.cEnter = reader.ReadUInt32();
        this.cLeave = reader.ReadUInt32();
        this.cBalance = reader.ReadUInt32();
        this.cLeaveError = reader.ReadUInt32();
        base.FastDeserialize(reader, version);
      }

      /// <summary>
      /// Writes its own record, a flag, then its first child. The child's FastSerializeTree also
      /// follows its sibling chain, so every top-level function is written.
      /// </summary>
      internal override void FastSerializeTree(BinaryWriter writer)
      {
        FastSerialize(writer);
        if(m_FirstChild == null) writer.Write(false);
        else
        {
          writer.Write(true);
          m_FirstChild.FastSerializeTree(writer);
        }
      }

      /// <summary>
      /// The constructor already adds the thread to the app's children. The first function is read
      /// with a null parent, so its Parent falls back to this thread.
      /// </summary>
      internal static CallNode_Thread FastDeserializeTree(BinaryReader reader, int version, CallNode_App callNode_App)
      {
        CallNode_Thread call = new CallNode_Thread(callNode_App);
        call.FastDeserialize(reader, version);
        bool hasDescendants = reader.ReadBoolean();
        if(hasDescendants)
        {
          call.m_FirstChild = CallNode_Func.FastDeserializeTree(reader, version, null, call);
        }
        return call;
      }

      public CallNode_App callNode_App = null;

      /// <summary>
      /// The innermost running call on this thread, or null when no call is open.
      /// </summary>
      public CallNode_Func curCall = null;

      public uint runId = 0;
      public uint unbalancedLeave = 0;
      public uint threadAllocs = 0;

      public uint cChild = 0;
      public uint cEnter = 0;
      public uint cLeave = 0;
      public uint cBalance = 0;
      public uint cLeaveError = 0;
      public JitMetric jitMetric = new JitMetric();

      /// <summary>
      /// Attaching to the app's children here means every construction path, including
      /// deserialization, shows up in the tree.
      /// </summary>
      public CallNode_Thread(CallNode_App callNode_App)
      {
        this.callNode_App = callNode_App;
        this.callNode_App.AddChild(this);
      }

      public override DisplayNodeX Parent { get { return callNode_App; } set { callNode_App = value as CallNode_App; } }
      CallNode_Thread m_next = null;
      public override DisplayNodeX Next { get { return m_next; } set { m_next = (CallNode_Thread) value; } }
      CallNode_Func m_FirstChild = null;
      public override DisplayNodeX FirstChild { get { return m_FirstChild; } set { m_FirstChild = (CallNode_Func) value; } }

      /// <summary>
      /// Brings the running call chain up to curTime, minus this thread's JIT time. It then sets
      /// the thread total to the sum of its top-level function totals and returns that total for
      /// the app sum.
      /// </summary>
      public long UpdateRunning(long curTime)
      {
        if(curCall != null)
          curCall.UpdateRunning(curTime - this.jitMetric.timeTotal);

        this.timeChild = 0;
        for(CallNode_Func c = FirstChild as CallNode_Func; c != null; c = c.Next as CallNode_Func)
        {
          this.timeChild += c.timeTotal;
        }
        this.timeTotal = timeChild;
        return this.timeTotal;
      }

      public override String GetName(object context)
      {
        return String.Format("thread {0}, {1} call nodes", this.runId, this.cChild);
      }

      /// <summary>
      /// A thread counts as 100% when the app has no time yet.
      /// </summary>
      public override double GetPercentParentTime()
      {
        if(this.callNode_App.TimeTotal == 0) return 1.0;
        return this.TimeTotal * 1.0 / this.callNode_App.TimeTotal;
      }

      public override string GetColumnText(int col, object context)
      {
        switch(col)
        {
          case 2: return "100.0%";
        }

        return base.GetColumnText(col, context);
      }

      public unsafe CallNode_Thread(CallNode_App callNode_App, CTraceEvent* pTraceEvent) : this(callNode_App)
      {
        this.runId = pTraceEvent->runId;
        this.startTime = pTraceEvent->time64;
      }

      //+++++++++++++++++++++++++++++++++++++++++++
      public unsafe void OnFunctionEnter(CTraceEvent *pTraceEvent)
      {
        // Events with functionId 0 are ignored and not counted in cEnter. Timestamps are reduced
        // by this thread's accumulated JIT time before a call starts.
        if(pTraceEvent->functionId == 0) return;
        ++cEnter;

        // Inside a running call, the child is found or created under the current call. At the top,
        // the existing top-level node with the same id is reused, unless the id is the app's
        // "always new" function.
        if(curCall != null)
        {
          curCall = curCall.StartChild(pTraceEvent);
        }
        else
        {
          if(callNode_App.alwaysNewCallNode_FunctionId != pTraceEvent->functionId)
            for(curCall = this.m_FirstChild; 
              curCall != null && curCall.functionId != pTraceEvent->functionId; curCall = curCall.m_next)
            {
            }

          if(curCall == null)
          {
            if(pTraceEvent->type == TraceEvent.FunctionEnter)  // managed
              curCall = new CallNode_Func(this, pTraceEvent->functionId, true);
            else
              curCall = new CallNode_Func(this, pTraceEvent->functionId, false);
            // New top-level nodes are put at the front of the list and summarized at once, so the
            // function summary includes them.
            curCall.Next = m_FirstChild;
            m_FirstChild = curCall;

            callNode_App.summarizeCalls_Top.Summarize(curCall);
          }
          curCall.Start(pTraceEvent->time64 - this.jitMetric.timeTotal);
        }

        // Runs after the call bookkeeping so the JIT metric can exclude calls made while a method
        // is being compiled.
        this.jitMetric.OnFunctionEnter(pTraceEvent);
      }

      /// <summary>
      /// The unwound call is popped; curCall becomes its parent, or null at the top level.
      /// </summary>
      public unsafe void ExceptionUnwind(CTraceEvent *pTraceEvent)
      {
        if(curCall != null)
        {
          curCall = curCall.ExceptionUnwind(pTraceEvent->time64 - this.jitMetric.timeTotal);
        }
      }

      public void ExceptionThrown()
      {
        if(curCall != null)
        {
          curCall.ExceptionThrown();
        }
      }

      /// <summary>
      /// Returns the thread itself when no call is running, so allocations outside any function are
      /// charged to the thread.
      /// </summary>
      public CallNodeBase GetCurCall()
      {
        CallNodeBase cnb = this.curCall;
        if(cnb == null) cnb = this;
        return cnb;
      }

      /// <summary>
      /// Stops every open call from the innermost outward, closing their times at the detach time.
      /// </summary>
      public unsafe void OnThreadDetach(CTraceEvent *pTraceEvent)
      {
        while(curCall != null)
        {
          curCall = curCall.Stop(pTraceEvent->time64 - this.jitMetric.timeTotal);
        }
      }

      /// <summary>
      /// A leave that does not match the current call first stops the inner calls whose leaves were
      /// missed, counting each in cLeaveError. Example: with A&gt;B&gt;C open, Leave(B) stops C
      /// (one error), then B, leaving A current. If the stack empties before a match, the leave
      /// counts as unbalanced.
      /// </summary>
      public unsafe void OnFunctionLeave(CTraceEvent *pTraceEvent)
      {
        ++cLeave;

        while(curCall != null && pTraceEvent->functionId != curCall.functionId)
        {
          curCall = curCall.Stop(pTraceEvent->time64 - this.jitMetric.timeTotal);
          ++cLeaveError;

          if(Globals.trace)
          {
            Trace.WriteLine(String.Format("pTraceEvent:0x{0:X8}, curCall:0x{1:X8}",
              pTraceEvent->functionId, curCall == null ? 0 : curCall.functionId));

            Trace.WriteLine(String.Format("{0:X8}  {1:X8}  {2:X8}  {3:X8}",
              pTraceEvent->rawData(0),
              pTraceEvent->rawData(1),
              pTraceEvent->rawData(2),
              pTraceEvent->rawData(3)));
          }
        }
        if(curCall == null) ++this.unbalancedLeave;
        else
        {
          curCall = curCall.Stop(pTraceEvent->time64 - this.jitMetric.timeTotal);
        }

        this.jitMetric.OnFunctionExit(pTraceEvent);
      }

      /// <summary>
      /// Charges the allocation to the running call, or to the thread's own counters when none
      /// runs. The thread is marked stale-and-dirty in both cases, so the app recomputes its
      /// descendant totals.
      /// </summary>
      public void OnObjectAllocated(ClassInfo classInfo)
      {
        if(curCall != null)
        {
          curCall.OnObjectAllocated(classInfo);
        }
        else
        {
          threadAllocs++;
          if(allocSelf == null) allocSelf = new AllocCount();
          allocSelf.OnManagedAlloc(classInfo.size, classInfo.bValueType);
        }
        SetStaleAndDirty();
      }

      /// <summary>
      /// jitRunning counts compilations running at once across all threads of the app.
      /// </summary>
      public unsafe void OnJITCompilationStarted(CTraceEvent* p)
      {
        ++callNode_App.jitRunning;
        this.jitMetric.OnJITCompilationStarted(p);
      }

      /// <summary>
      /// Only the compilation that brings jitRunning back to 0 adds its time to jitTime. The others
      /// are counted as overlaps and their time is dropped, so parallel compiles are not added
      /// twice.
      /// </summary>
      public unsafe void OnJITCompilationFinished(CTraceEvent *p)
      {
        ++callNode_App.jitCount;
        if(--callNode_App.jitRunning == 0)
        {
          callNode_App.jitTime += this.jitMetric.OnJITCompilationFinished(p);
        }
        else
        {
          this.jitMetric.OnJITCompilationFinished(p);
          callNode_App.jitOverlap++;
        }
      }
    }

    //----------------------------- CallNode_App -------
    [Serializable]
    public class CallNode_App : CallNodeBase
    {
      /// <summary>
      /// Writes the name, then startTime; the base record writes startTime again. FastDeserialize
      /// reads the same sequence, so both reads line up.
      /// </summary>
      internal override void FastSerialize(BinaryWriter writer)
      {
        writer.Write(name);
        writer.Write(startTime);
        base.FastSerialize(writer);
      }

      internal override void FastDeserialize(BinaryReader reader, int version)
      {
        name = reader.ReadString();
        startTime = reader.ReadInt64();
        base.FastDeserialize(reader, version);
      }

      /// <summary>
      /// Counts the non-null slots of runThreadTable, writes that count, then writes each thread's
      /// tree in slot order.
      /// </summary>
      internal override void FastSerializeTree(BinaryWriter writer)
      {
        FastSerialize(writer);
        int cActive = 0;
        foreach(CallNode_Thread thread in runThreadTable)
        {
          if(thread != null) cActive++;
        }

        writer.Write(cActive);
        foreach(CallNode_Thread thread in runThreadTable)
        {
          if(thread != null) thread.FastSerializeTree(writer);
        }
      }

      /// <summary>
      /// Each thread is put back at the slot of its runId. Its constructor has already attached it
      /// as a child of the app.
      /// </summary>
      internal static CallNode_App FastDeserializeTree(BinaryReader reader, int version)
      {
        CallNode_App call = new CallNode_App();
        call.FastDeserialize(reader, version);
        int nActive = reader.ReadInt32();
        while(nActive-- > 0)
        {
          CallNode_Thread child = CallNode_Thread.FastDeserializeTree(reader, version, call);
          call.runThreadTable[child.runId] = child;
        }
        return call;
      }

      /// <summary>
      /// Indexed directly by runId; a runId of 4096 or more throws IndexOutOfRangeException.
      /// </summary>
      public CallNode_Thread[] runThreadTable = new CallNode_Thread[4096];

      public string name = null;


      /// <summary>
      /// Set by SetSummaryContext. CallNode_Thread.OnFunctionEnter adds new top-level nodes to it.
      /// </summary>
      public SummarizeCalls_Top summarizeCalls_Top = null;

      public long jitTime = 0;
      public uint jitCount;

      /// <summary>
      /// Number of JIT compilations currently open across the app's threads. jitOverlap counts
      /// finishes that happened while another compilation was still open.
      /// </summary>
      public uint jitRunning;
      public uint jitOverlap;

      /// <summary>
      /// Caches the thread of the last event, so consecutive events from one thread skip the table
      /// lookup.
      /// </summary>
      CallNode_Thread activeCallNode_Thread = null;
      uint activeThreadId;

      /// <summary>
      /// Set from the tree's "Always create new function node" menu item. That function then gets a
      /// fresh node on every entry instead of reusing a sibling with the same id; 0 selects none.
      /// </summary>
      public uint alwaysNewCallNode_FunctionId = 0;
      public bool bRetainDeleted = false;

      public override DisplayNodeX Parent { get { return null; } set {} }
      public override DisplayNodeX Next { get { return null; } set {} }
      public CallNode_Thread m_FirstChild = null;
      public override DisplayNodeX FirstChild { get { return m_FirstChild; } set { m_FirstChild = value as CallNode_Thread; } }

      public override String GetName(object context){
        return name;
      }

      /// <summary>
      /// Creates the thread node on the first event seen from a runId.
      /// </summary>
      public unsafe CallNode_Thread GetCallNode_Thread(CTraceEvent* pTraceEvent)
      {
        CallNode_Thread call = runThreadTable[pTraceEvent->runId];
        if(call == null)
        {
          call = runThreadTable[pTraceEvent->runId] = new CallNode_Thread(this, pTraceEvent);
        }
        return call;
      }

      public override String GetColumnText(int col, object context)
      {
        switch(col)
        {
          case 2: return "";
          case 4: return "100%";
        }
        return base.GetColumnText(col, context);
      }

      /// <summary>
      /// Counts a managed allocation directly on the app node; only the row is marked dirty,
      /// without staling any parent.
      /// </summary>
      public void OnManagedAllocate(ClassInfo classInfo)
      {
        if(allocSelf == null) allocSelf = new AllocCount();
        allocSelf.OnManagedAlloc(classInfo);
        SetDirty();
      }

      public unsafe void SetActiveCallNode_Thread(CTraceEvent *pTraceEvent)
      {
        // only need lookup if our thread changes
        if(pTraceEvent->runId != this.activeThreadId)
        {
          CallNode_Thread call = runThreadTable[pTraceEvent->runId];
          if(call == null)
          {
            call = new CallNode_Thread(this, pTraceEvent);
            runThreadTable[pTraceEvent->runId] = call;
          }
          activeThreadId = pTraceEvent->runId;
          activeCallNode_Thread = call;
        }
      }

      public unsafe void OnFunctionEnter(CTraceEvent *pTraceEvent)
      {
        if(pTraceEvent->runId != this.activeThreadId) 
          SetActiveCallNode_Thread(pTraceEvent);

        activeCallNode_Thread.OnFunctionEnter(pTraceEvent);
      }

      public unsafe void OnFunctionLeave(CTraceEvent *pTraceEvent)
      {
        if(pTraceEvent->runId != this.activeThreadId) 
          SetActiveCallNode_Thread(pTraceEvent);

        activeCallNode_Thread.OnFunctionLeave(pTraceEvent);
      }

      /// <summary>
      /// The app total is the sum of the thread totals, each brought up to curTime first.
      /// </summary>
      public long UpdateRunning(long curTime)
      {
        timeChild = 0;

        {
          foreach(CallNode_Thread co in this)
          {
            timeChild += co.UpdateRunning(curTime);
          }
        }

        timeTotal = timeChild;
        return timeChild;
      }
    };


    /// <summary>
    /// A node of the function summary tree: a top, optional module nodes, then one node per
    /// function id. Every update walks up through m_parent, so module and top nodes hold the sums
    /// of everything below them. Self and child times are kept separately and moved between each
    /// other as calls finish.
    /// </summary>
    [Serializable]
    public class SummarizeCallsBase : DisplayNodeX
    {
      SummarizeCallsBase m_parent = null;
      SummarizeCallsBase m_next = null;
      SummarizeCallsBase m_FirstChild = null;

      public override DisplayNodeX Parent { get { return m_parent; } set { m_parent = value as SummarizeCallsBase; } }
      public override DisplayNodeX Next { get { return m_next; } set { m_next = value as SummarizeCallsBase; } }
      public override DisplayNodeX FirstChild { get { return m_FirstChild; } set { m_FirstChild = value as SummarizeCallsBase; }  }

      public uint cVisit = 0;
      public uint cNode = 0;
      public uint cThrow = 0;
      public uint cUnwind = 0;

      public AllocCount allocCount = new AllocCount();

      protected long m_selfTime = 0;
      protected long m_childTime = 0;

      /// <summary>
      /// Walks to the root; returns null if the root is not a SummarizeCalls_Top.
      /// </summary>
      public SummarizeCalls_Top Top
      {
        get 
        {
          if(m_parent == null) return this as SummarizeCalls_Top; 
          return m_parent.Top;
        }
      }

      public long TotalTime { get { return m_selfTime + m_childTime; } }

      /// <summary>
      /// Adds running time as self time at this node and at each node above it.
      /// </summary>
      public void UpdateRunning(long deltaTime)
      {
        m_selfTime += deltaTime;
        bDirty = true;
        if(this.m_parent != null) m_parent.UpdateRunning(deltaTime);
      }

      /// <summary>
      /// Folds in the totals a call node already has, when the summary is built from an existing
      /// tree. cNode counts the call nodes merged. The `+=` replaces allocCount with a new object.
      /// SummarizeCalls_Top hides this method with `new`, but the calls made through m_parent,
      /// typed as the base class, still land here.
      /// </summary>
      public void Summarize(CallNode_Func func)
      {
        ++cNode;
        cVisit += func.visitSelf;
        m_selfTime += func.timeSelf;
        m_childTime += func.timeChild;
        cThrow += func.throwSelf;
        cUnwind += func.unwindSelf;

        if(func.allocSelf != null)
        {
          this.allocCount += func.allocSelf;
        }

        if(this.m_parent != null)
          m_parent.Summarize(func);
      }

      public void ExceptionThrown()
      {
        cThrow++;
        bDirty = true;

        if(this.m_parent != null)
          m_parent.ExceptionThrown();
      }

      public void ExceptionUnwind()
      {
        cUnwind++;
        bDirty = true;

        if(this.m_parent != null)
          m_parent.ExceptionUnwind();
      }

      public void OnNativeAlloc()
      {
        bDirty = true;
        this.allocCount.OnNativeAlloc();
        if(this.m_parent != null)
          m_parent.OnNativeAlloc();
      }

      public void OnNativeFree()
      {
        bDirty = true;
        this.allocCount.OnNativeFree();

        if(this.m_parent != null)
          m_parent.OnNativeFree();
      }

      public void OnNativeLeak()
      {
        bDirty = true;
        this.allocCount.OnNativeLeak();

        if(this.m_parent != null)
          m_parent.OnNativeLeak();
      }

      public void NativeLeakReset()
      {
        bDirty = true;
        this.allocCount.NativeLeakReset();

        if(this.m_parent != null)
          m_parent.NativeLeakReset();
      }

      public virtual void OnManagedAlloc(ClassCounter classCounter)
      {
        this.allocCount.OnManagedAlloc(classCounter.classInfo);
        bDirty = true;

        if(this.m_parent != null)
          m_parent.OnManagedAlloc(classCounter);
      }

      /// <summary>
      /// A finished call adds its whole duration as self time and one visit, at each level up to
      /// the top.
      /// </summary>
      public void OnFuncStop(long time)
      {
        m_selfTime += time;
        cVisit++;
        bDirty = true;
        if(this.m_parent != null)
          m_parent.OnFuncStop(time);
      }

      /// <summary>
      /// Moves a child's time from self to child time. Example: a callee stops after 30 ticks, so
      /// the caller's summary goes self −30 and child +30; when the caller itself stops after 100
      /// ticks in all, OnFuncStop adds 100, leaving self 70 and child 30. The top overrides this
      /// without recursing, which ends the chain.
      /// </summary>
      public virtual void OnChildStoppedOrUpdated(long deltaTime)
      {
        m_selfTime -= deltaTime;
        m_childTime += deltaTime;
        m_parent.OnChildStoppedOrUpdated(deltaTime);
      }

      /// <summary>
      /// Columns 4 and 7 hold a percentage times 1000; multiplying by 1e-5 turns that into a
      /// fraction, so 25000 becomes 0.25.
      /// </summary>
      public override string GetColumnText(int col, object context)
      {
        CallTreeViewer ctv = context as CallTreeViewer;
        switch(col)
        {
          case 4:
          case 7:
            double percent = GetValue(col) * 1e-5;
            return ctv.viewerHost.GetPercentStr(percent);

          case 3:
          case 5:
          case 6:
          case 8:
            return ctv.Ticks2TimeStr(GetValue(col));
        }

        return GetValue(col).ToString("N0", ctv.viewerHost.GetNumberFormatInfo());
      }

      /// <summary>
      /// Column 4 compares self time with the parent's self time, and column 7 compares total time
      /// with the parent's total. The root returns 100000, meaning 100%, and a parent with zero
      /// time gives 0.
      /// </summary>
      public override long GetValue(int col)
      {
        switch(col)
        {
          case 1:           // nodes
            return cNode;
          case 2:           // visits
            return cVisit;
          case 3:           // self time
            return m_selfTime;
          case 4:           // % total time
            if(this.m_parent == null) return 100000;
            double parentTime = m_parent.m_selfTime;
            if(parentTime == 0) return 0;

            double selfTime = this.m_selfTime;
            double result = selfTime * 100 / parentTime;
            return (long) (1000 * result);
          case 5:           // avg time
            return cVisit == 0 ? 0 : m_selfTime / cVisit;
          case 6:
            return m_selfTime + m_childTime;
          case 7:           // % total time
            if(this.m_parent == null) return 100000;
            parentTime = m_parent.TotalTime;
            if(parentTime == 0) return 0;

            selfTime = this.TotalTime;
            result = selfTime * 100 / parentTime;
            return (long) (1000 * result);
          case 8:           // avg time
            return cVisit == 0 ? 0 : (m_selfTime + m_childTime) / cVisit;
          case 9:
            return this.allocCount.nativeBlocksAlloc - this.allocCount.nativeBlocksFree;
          case 10:
            return this.allocCount.nativeBlocksAlloc;
          case 11:
            return this.allocCount.nativeBlocksLeak;
          case 12:
            return this.allocCount.boxVal;
          case 13:
            return this.allocCount.refObj;
          case 14:
            return cThrow;
          case 15:
            return cUnwind;
        }

        return 0;
      }

      public override double GetImageFractionalValue()
      {
        if(m_parent == null) return 0;

        return (1.0 * m_selfTime) / this.m_parent.m_selfTime;
      }

      /// <summary>
      /// Column 0 (name) and column 16 (source file) are text.
      /// </summary>
      public override bool HasValue(int col)
      {
        switch(col){
          case 0: case 16: return false;
        }
        return true;
      }
    }

    [Serializable]
    public class SummarizeCalls_Top : SummarizeCallsBase
    {
      bool bByModule;
      CallNodeBase topCallNode;
      SummaryClassTop summaryClassTop;

      Dictionary<string, SummarizeCalls_Module> moduleTable = 
        new Dictionary<string, SummarizeCalls_Module>();
      public uint cFunctions = 0;

      /// <summary>
      /// Holds one SummarizeCalls_Function per function id, so every call node of a function adds
      /// into the same row.
      /// </summary>
      IntegerHashtable functionTable = new IntegerHashtable(1009);

      static int errors = 0;
      static int success = 0;

      /// <summary>
      /// Walks the whole subtree right away, so the summary is complete as soon as the constructor
      /// returns.
      /// </summary>
      public SummarizeCalls_Top(CallNodeBase _topCallNode, SummaryClassTop _summaryClassTop, bool _bByModule)
      {
        this.bByModule = _bByModule;
        this.topCallNode = _topCallNode;
        this.summaryClassTop = _summaryClassTop;
        this.topCallNode.SummarizeCalls(this);
      }

      /// <summary>
      /// Updates only itself and does not call upward, which ends the chain started by
      /// SummarizeCallsBase.OnChildStoppedOrUpdated.
      /// </summary>
      public override void OnChildStoppedOrUpdated(long deltaTime)
      {
        m_selfTime -= deltaTime;
        m_childTime += deltaTime;

        bDirty = true;
      }


      /// <summary>
      /// Counts each child added directly to the top.
      /// </summary>
      public override void AddChild(DisplayNodeX node)
      {
        ++cFunctions;
        base.AddChild(node);
      }

      public override string GetColumnText(int col, Object context)
      {
        if(col == 0)
          return cFunctions.ToString() + " functions in " + topCallNode.GetPath(1024, context);

        return base.GetColumnText(col, context);
      }

      /// <summary>
      /// A ClassCounter with no parent has not yet been placed under a SummaryClass, so it is
      /// summarized into the class view now. Once placed, ClassCounter.OnManagedAlloc updates its
      /// SummaryClass itself.
      /// </summary>
      public override void OnManagedAlloc(ClassCounter classCounter)
      {
        this.allocCount.OnManagedAlloc(classCounter.classInfo);
        bDirty = true;

        // This is confusing, but allocations are singly summarized
        // at the CallNodeBase.  When we get them all one by one, then
        // we do a summarize.

        if(classCounter.Parent == null)
          this.summaryClassTop.Summarize(classCounter);
      }

      /// <summary>
      /// Skips id 0, which the [self] proxy nodes use. On a function's first sight it creates the
      /// row, under the top or under its module's node depending on bByModule. It then merges the
      /// call node's totals and links the node to the row, so later events update the summary
      /// directly.
      /// </summary>
      public new void Summarize(CallNode_Func callNode_Func)
      {
        uint functionId = callNode_Func.functionId;
        if(functionId == 0) return;

        SummarizeCalls_Function summarizeCalls_Function = functionTable[functionId] as SummarizeCalls_Function;
        if(summarizeCalls_Function == null)
        {
          functionTable[functionId] = 
            summarizeCalls_Function = 
            new SummarizeCalls_Function(functionId, callNode_Func.bManaged);

          if(!bByModule) this.AddChild(summarizeCalls_Function);
          else
          {
            SummarizeCalls_Module module;
            // The module name comes from the viewer's debug info through the static
            // TheCallTreeViewer.
            string moduleName = CallTreeViewer.TheCallTreeViewer.debugInfo.GetModuleName(functionId, callNode_Func.bManaged);

            if(!moduleTable.TryGetValue(moduleName, out module))
            {
              module = new SummarizeCalls_Module(moduleName);
              moduleTable.Add(moduleName, module);
              this.AddChild(module);
            }
            module.AddChild(summarizeCalls_Function);
          }
        }
        summarizeCalls_Function.Summarize(callNode_Func);
        callNode_Func.callSummary = summarizeCalls_Function;
      }
    };
    //---------------------------------------------------------------
    [Serializable]
    public class SummarizeCalls_Module : SummarizeCallsBase
    {
      string name;
      protected uint cFunctions = 0;

      public SummarizeCalls_Module(string _name)
      { 
        name = _name;
      }

      /// <summary>
      /// Counts the function in this module and also in the top's total.
      /// </summary>
      public override void AddChild(DisplayNodeX node)
      { 
        ++cFunctions;
        base.AddChild(node);
        SummarizeCalls_Top scfTop = Parent as SummarizeCalls_Top;
        if(scfTop != null) ++scfTop.cFunctions;
      }

      public override string GetColumnText(int col, object context)
      {
        if(col == 0)
          return String.Format("{0} functions in {1}", cFunctions, name);
        return base.GetColumnText(col, context);
      }
    };
    //---------------------------------------------------------------
    [Serializable]
    public class SummarizeCalls_Function : SummarizeCallsBase
    {
      public bool bManaged;
      public uint functionId = 0;

      public SummarizeCalls_Function(uint functionId, bool bManaged)
      {
        this.bManaged = bManaged;
        this.functionId = functionId;
      }

      /// <summary>
      /// Column 0 is the function name and column 16 the source file, both looked up in the
      /// viewer's debug info.
      /// </summary>
      public override string GetColumnText(int col, object context)
      {
        if(col == 0)
        {
          CallTreeViewer ctv = context as CallTreeViewer;
          IDebugInfo di = ctv.debugInfo;
          return di.GetFunctionName(functionId, this.bManaged);
        }

        if(col == 16)
        {
          CallTreeViewer ctv = context as CallTreeViewer;
          IDebugInfo di = ctv.debugInfo;
          return di.GetSrcFileName(functionId, this.bManaged);
        }
        return base.GetColumnText(col, context);
      }
    };
    //---------------------------------------------------------------

    [Serializable]
    private class SummaryClass : DisplayNodeXX
    {
      /// <summary>
      /// One row per class in the managed heap summary. Its children are ClassCounters, one for
      /// each function node that allocated the class, and count is their sum.
      /// </summary>
      public ClassInfo classInfo;
      public uint count = 0;

      public SummaryClass(ClassInfo classInfo)
      {
        this.classInfo = classInfo;
      }

      /// <summary>
      /// Adds the counter's count at the time of adding; later allocations arrive through
      /// OnManagedAlloc.
      /// </summary>
      public void Add(ClassCounter counter)
      {
        AddChild(counter);
        count += counter.count;
      }
      public override String GetColumnText(int col, object context)
      {
        switch(col)
        {
          case 0: return this.classInfo.name;
        }

        return this.GetValue(col).ToString("N0");
      }

      public override double GetImageFractionalValue()
      {
        if(Parent == null) return 0;
        return 1.0 * GetValue(1) / Parent.GetValue(1);
      }
      public override long GetValue(int col)
      {
        switch(col)
        {
          case 1: return this.count;
          // Bytes are derived as count times class size, computed in uint before widening.
          case 2: return this.count * this.classInfo.size;
        }
        return 0;
      }

      public override bool HasValue(int col)
      {
        switch(col)
        {
          case 1: case 2: return true;
        }

        return false;
      }

      /// <summary>
      /// Keeps the class summary live: it raises its own count and writes straight into the group
      /// node's object and byte values, then marks the group's parent dirty.
      /// </summary>
      public void OnManagedAlloc()
      {
        this.count++;
        bDirty = true;
        IntegersDisplayNode parent = Parent as IntegersDisplayNode;
        if(parent != null)
        {
          parent.bDirty = true;
          parent.values[1]++;
          parent.values[2] += (int) this.classInfo.size;
          parent.Parent.bDirty = true;
        }
      }
    };

    //===========================================
    [Serializable]
    public class SummaryClassTop : DisplayNodeXX
    {
      /// <summary>
      /// The class summary is rooted at this call node. storage maps each ClassInfo to its
      /// SummaryClass, and the two group nodes hold values[0] types, values[1] objects and
      /// values[2] bytes.
      /// </summary>
      CallNodeBase topCallNode;
      public Hashtable storage = new Hashtable();

      [Serializable]
      private class SummaryTypesNode : IntegersDisplayNode
      {
        internal SummaryTypesNode(string name, int width)
          : base(name, width)
        {
        }
        /// <summary>
        /// Share of the parent's objects; returns 0 when there is no parent or the parent's column
        /// 0 is 0.
        /// </summary>
        public override double GetImageFractionalValue()
        {
          if(this.Parent == null || this.Parent.GetValue(0) == 0) return 0;
          return 1.0 * this.GetValue(1) / Parent.GetValue(1);
        }
      };

      SummaryTypesNode valTypes = new SummaryTypesNode("{0} boxed values types", 3);
      SummaryTypesNode refTypes = new SummaryTypesNode("{0} reference types", 3);

      public SummaryClassTop(CallNodeBase topCallNode)
      {
        this.topCallNode = topCallNode;
        this.AddChild(valTypes);
        this.AddChild(refTypes);
      }

      public override String GetColumnText(int col, object context)
      {
        switch(col)
        {
          case 0: 
            return storage.Count.ToString() + " types";
        }
        return this.GetValue(col).ToString("N0");
      }
      /// <summary>
      /// Each column is the sum of the two group nodes' values.
      /// </summary>
      public override long GetValue(int col)
      {
        return valTypes.values[col] + refTypes.values[col];
      }

      public override bool HasValue(int col)
      {
        switch(col)
        {
          case 1: case 2:
            return true;
        }
        return false;
      }

      public void Summarize(ClassesCounter classesCounter)
      {
        foreach(ClassCounter counter in classesCounter.storage.Values)
        {
          Summarize(counter);
        }
      }

      /// <summary>
      /// Chooses the group by value type. A class seen for the first time gets a SummaryClass and
      /// raises the group's type count. The counter's objects and bytes are then added as int
      /// values.
      /// </summary>
      public void Summarize(ClassCounter counter)
      {
        ClassInfo classInfo = counter.classInfo;
        SummaryClass summaryClass = storage[classInfo] as SummaryClass;
        IntegersDisplayNode dnPart;

        if(classInfo.bValueType)
          dnPart = valTypes;
        else
          dnPart = refTypes;

        if(summaryClass == null)
        {
          storage[classInfo] = summaryClass = new SummaryClass(classInfo);
          dnPart.AddChild(summaryClass);
          dnPart.values[0]++;
        }

        summaryClass.Add(counter);
        dnPart.values[1] += (int) counter.count;
        dnPart.values[2] += (int) counter.Bytes;

        this.bDirty = true;
      }
    };

    public class SummaryHeapTop : DisplayNodeXX
    {
      private class SummaryHeapNode : IntegersDisplayNode
      {

        internal SummaryHeapNode(string name, int width)
          : base(name, width)
        {
        }

      };

    };

    /// <summary>
    /// One function in one calling context: children form a singly linked list from m_FirstChild
    /// through m_next. When a node has children, its display enumeration starts with a [self] proxy
    /// row that shows the node's own share, followed by the real children.
    /// </summary>
    [Serializable]
    public class CallNode_Func : CallNodeBase
    {
      public bool bManaged;

      CallNode_FuncSelfProxy m_selfProxy = null;
      public CallNode_Func m_parent = null;
      public CallNode_Func m_next = null;
      public CallNode_Func m_FirstChild = null;

      public uint functionId = 0;

      public CallNode_Thread callNode_Thread = null;
      public ClassesCounter classesCounter = null;      // for .NET appliations only

      /// <summary>
      /// When positive, Stop sends an unhook command for every call shorter than this many ticks; 0
      /// turns this off.
      /// </summary>
      public static long AutoUnhookTime = 0;

      /// <summary>
      /// Counts every function node ever constructed, proxies included.
      /// </summary>
      public static int cNode = 0;

      /// <summary>
      /// Creates the proxy on first use and points its Next at the current first child every time,
      /// since new children may have been added. A node without children yields an empty enumerator
      /// and no proxy row.
      /// </summary>
      public override System.Collections.IEnumerator GetEnumerator()
      {
        if(this.m_FirstChild == null) return new DisplayNodeXEnumerator(null);
        if(this.m_selfProxy == null)
        {
          this.m_selfProxy = new CallNode_FuncSelfProxy(this.callNode_Thread);
          this.m_selfProxy.m_parent = this;
        }
        m_selfProxy.Next = this.m_FirstChild;
        return new DisplayNodeXEnumerator(this.m_selfProxy);
      }

      /// <summary>
      /// Id 0 marks a [self] proxy; any other id is named through the viewer's debug info.
      /// </summary>
      public override String GetName(object context) 
      { 
        if(this.functionId == 0) return "[self]";

        IDebugInfo di = (context as CallTreeViewer).debugInfo;
        return di.GetFunctionName(functionId, bManaged);
      }

      internal override void FastSerialize(BinaryWriter writer)
      {
        writer.Write(bManaged);
        writer.Write(functionId);
        base.FastSerialize(writer);
      }

      internal override void FastDeserialize(BinaryReader reader, int version)
      {
        bManaged = reader.ReadBoolean();
        functionId = reader.ReadUInt32();
        base.FastDeserialize(reader, version);
      }

      /// <summary>
      /// Writes its own record, then the sibling chain, then the first child. The recursion follows
      /// siblings as well as children, so its depth grows with the number of siblings, not only
      /// with call depth.
      /// </summary>
      internal override void FastSerializeTree(BinaryWriter writer)
      {
        FastSerialize(writer);
        if(this.m_next == null) writer.Write(false);
        else 
        {
          writer.Write(true);
          m_next.FastSerializeTree(writer);
        }
        if(this.FirstChild == null) writer.Write(false);
        else 
        {
          writer.Write(true);
          m_FirstChild.FastSerializeTree(writer);
        }
      }

      /// <summary>
      /// Reads back the order written by FastSerializeTree: record, sibling flag and subtree, child
      /// flag and subtree. Siblings share the given parent. Construction with id 0 leaves the
      /// thread's cChild alone, and FastDeserialize then sets the real id.
      /// </summary>
      internal static CallNode_Func FastDeserializeTree(BinaryReader reader, int version, CallNode_Func parent, CallNode_Thread callNode_Thread)
      {
        CallNode_Func child = new CallNode_Func(callNode_Thread, 0, false);
        child.Parent = parent;

        child.FastDeserialize(reader, version);

        bool hasNext = reader.ReadBoolean();
        if(hasNext)
        {
          child.m_next = CallNode_Func.FastDeserializeTree(reader, version, parent, callNode_Thread);
        }

        bool hasChild = reader.ReadBoolean();
        if(hasChild)
        {
          child.m_FirstChild = CallNode_Func.FastDeserializeTree(reader, version, child, callNode_Thread);
        }
        return child;
      }

      /// <summary>
      /// Top-level nodes have no function parent and report their thread instead. The setter keeps
      /// only CallNode_Func values, so assigning a thread stores null, which gives the same
      /// effective parent.
      /// </summary>
      public override DisplayNodeX Parent { get { return m_parent == null ? this.callNode_Thread : m_parent; } set { m_parent= value as CallNode_Func; } }
      public override DisplayNodeX Next { get { return m_next; } set { m_next = value as CallNode_Func; }}
      public override DisplayNodeX FirstChild { get { return m_FirstChild; } set { m_FirstChild = value as CallNode_Func; } }

      /// <summary>
      /// Records the allocation in allocSelf and in the per-class counter. The summary is told only
      /// when this node is inside the current summarized subtree.
      /// </summary>
      public void OnObjectAllocated(ClassInfo classInfo)
      {
        if(allocSelf == null) allocSelf = new AllocCount();
        allocSelf.OnManagedAlloc(classInfo);

        if(this.classesCounter == null) classesCounter = new ClassesCounter(this);
        ClassCounter classCounter = classesCounter.OnManagedAlloc(classInfo);

        if(this.callSummary != null)                   // not all functions will have summary info yet
          this.callSummary.OnManagedAlloc(classCounter);
      }

      /// <summary>
      /// Summarizes this node first, then each child subtree, in preorder.
      /// </summary>
      public override void SummarizeCalls(SummarizeCalls_Top summaryFunctionTop)
      {
        summaryFunctionTop.Summarize(this);

        for(CallNode_Func child = m_FirstChild; child != null; child = child.m_next)
        {
          child.SummarizeCalls(summaryFunctionTop);
        }
      }

      public override void SummarizeClasses(SummaryClassTop summaryClassTop)
      {
        if(this.classesCounter != null)
          summaryClassTop.Summarize(this.classesCounter);

        for(CallNode_Func child = m_FirstChild; child != null; child = child.m_next)
        {
          child.SummarizeClasses(summaryClassTop);
        }
      }

      /// <summary>
      /// Checks itself before its children, so the first match in preorder is returned.
      /// </summary>
      public override CallNodeBase FindFirstMatch(uint functionId)
      {
        if(this.functionId == functionId)
          return this;

        for(CallNode_Func child = m_FirstChild; child != null; child = child.m_next)
        {
          CallNodeBase result = child.FindFirstMatch(functionId);
          if(result != null) return result;
        }
        return null;
      }
      
      /// <summary>
      /// Counts itself before descending. Iterating through FirstChild skips the [self] proxy,
      /// which only the enumerator produces.
      /// </summary>
      public override CallNodeBase Find_NthMatch(ref int n, uint id)
      {
        if(this.functionId == id)
        {
          if(n == 1) return this;
          else --n;
        }

        for(CallNodeBase child = this.FirstChild as CallNodeBase; child != null; child = child.Next as CallNodeBase)
        {
          CallNodeBase result = child.Find_NthMatch(ref n, id);
          if(result != null)
            return result;
        }
        return null;
      }

      public long SelfTime() { return timeTotal - timeChild; }

      /// <summary>
      /// Does what SummarizeClasses does, but descends into children only when bAllChildren is set.
      /// </summary>
      public void ShowAllocationsDetailsX(
        SummaryClassTop summaryClassTop, bool bAllChildren)
      {
        if(this.classesCounter != null)
          summaryClassTop.Summarize(this.classesCounter);

        if(bAllChildren)
        {        
          for(CallNode_Func child = m_FirstChild; child != null; child = child.m_next)
          {
            child.ShowAllocationsDetailsX(summaryClassTop, bAllChildren);
          }
        }
      }

      private long GetRootTime()     // not used, but pc friendly (not many levels to ascend
      {
        CallNode_Func curr = this;
        while(curr.m_parent.m_parent != null)
        {
          curr = curr.m_parent;
        }
        return curr.timeTotal;
      }

      public long GetSelfTime() { return timeTotal - timeChild; }

      /// <summary>
      /// If this node is already in the current summary, the new child is summarized through the
      /// top before it is attached, so nodes created during a live run appear in the function
      /// summary.
      /// </summary>
      public void AddChild(CallNode_Func node)
      {
        if(this.callSummary != null)
          callSummary.Top.Summarize(node);
        base.AddChild(node);
      }

      /// <summary>
      /// Preorder index over this node, its subtree and its later siblings, with i shared by
      /// reference. Example: i = 0 returns this node; i = 1 returns the first child if there is
      /// one, otherwise the next sibling.
      /// </summary>
      public CallNode_Func GetAt(ref int i)
      {
        if(i == 0) return this;

        --i;
        CallNode_Func result = null;
        if(m_FirstChild != null)
          result = m_FirstChild.GetAt(ref i);
        if(result != null)
          return result;

        if(m_next != null)
          return m_next.GetAt(ref i);

        return null;
      }

      /// <summary>
      /// A displayRow of −1 means the row is not displayed, which HeapCounter.OnHeapFree relies on.
      /// Only non-zero ids count toward the thread's cChild, so proxies are left out of "n call
      /// nodes".
      /// </summary>
      public CallNode_Func(CallNode_Thread callNode_Thread, uint functionId, bool bManaged)
      {
        cNode++;
        this.displayRow = -1;

        this.bManaged = bManaged;
        this.functionId = functionId;
        this.callNode_Thread = callNode_Thread;

        if(functionId != 0) this.callNode_Thread.cChild++;
        this.callNode_Thread.SetDirty();
      }

      /// <summary>
      /// The visit is counted at entry, so a call still in progress already appears in the visit
      /// columns.
      /// </summary>
      public void Start(long time)
      {
        ++visitSelf;
        this.startTime = time;
        SetStaleAndDirty();
      }

      /// <summary>
      /// Appends this node and its subtree in preorder; siblings are not included.
      /// </summary>
      public void GetAll(ArrayList list)
      {
        list.Add(this);
        for(CallNode_Func child = m_FirstChild; child != null; child = child.m_next)
        {
          child.GetAll(list);
        }
      }

      public override long ThreadTime { get { return callNode_Thread.timeTotal; } }

      /// <summary>
      /// Top-level nodes are compared with their thread's total. A parent with zero time makes the
      /// node count as 100%.
      /// </summary>
      public override double GetPercentParentTime()
      {
        long parentTime = 0;
        if(this.m_parent == null) parentTime = callNode_Thread.TimeTotal;
        else parentTime = m_parent.TimeTotal;
        if(parentTime == 0) return 1;
        return this.TimeTotal * 1.0 / parentTime;
      }

      /// <summary>
      /// Shows only self visits in column 1; the [self] proxy and the children show their own
      /// counts below.
      /// </summary>
      public override long GetValue(int col)
      {
        switch(col)
        {
          case 1: 
            return this.visitSelf;        // overriden due to self proxy node
        }

        return base.GetValue(col);
      }

      /// <summary>
      /// Fills showList from the leaf upward: the match first, then each ancestor up to and
      /// including this node. Callers reverse the list to get a root-first path.
      /// </summary>
      public bool FindFunction(ArrayList showList, uint targetFunctionId)
      {
        if(functionId == targetFunctionId) 
        {
          showList.Add(this);
          return true;
        }

        for(CallNode_Func child = m_FirstChild; child != null; child = child.m_next)
        {
          if(child.FindFunction(showList, targetFunctionId))
          {
            showList.Add(this);
            return true;
          }
        }

        return false;
      }


      // the event has 1 parameter, which is the functionId
      public unsafe CallNode_Func StartChild(CTraceEvent* pTraceEvent)  
      {
        // Searches the children linearly for the function id. A new node is created when none
        // matches, or always for the app's "always new" function, and is attached through AddChild
        // so a summarized parent summarizes it too.
        CallNode_Func curCall;

        #region search for existing call node
        for(curCall = this.m_FirstChild; 
          curCall != null && curCall.functionId != pTraceEvent->functionId; 
          curCall = curCall.m_next)
        { }

        if(curCall == null || this.callNode_Thread.callNode_App.alwaysNewCallNode_FunctionId == pTraceEvent->functionId)
        {
          if(pTraceEvent->type == TraceEvent.FunctionEnter)  // managed
            curCall = new CallNode_Func(this.callNode_Thread, pTraceEvent->functionId, true);
          else
            curCall = new CallNode_Func(this.callNode_Thread, pTraceEvent->functionId, false);
          
          this.AddChild(curCall);
        }
        #endregion search for existing call node

        curCall.Start(pTraceEvent->time64 - this.callNode_Thread.jitMetric.timeTotal);
        SetDirty();
        return curCall;
      }

      /// <summary>
      /// Counts the unwind on this node and on every ancestor's descendant count up to the app,
      /// tells the summary, then stops the call. It returns the parent, which is null at the top
      /// level.
      /// </summary>
      public CallNode_Func ExceptionUnwind(long endTime)
      {
        unwindSelf++;

        for(CallNodeBase node = this.Parent as CallNodeBase; node != null; node = node.Parent as CallNodeBase)
        {
          node.unwindDescendant++;
          node.bDirty = true;
        }

        if(this.callSummary != null) callSummary.ExceptionUnwind();

        return this.Stop(endTime);
      }

      // this function counts against the node, but does not
      // cause it to pop off the stack.
      public void ExceptionThrown()
      {
        // The exception is counted here and on every ancestor, but the call stays open on the
        // stack.
        throwSelf++;

        for(CallNodeBase node = this.Parent as CallNodeBase; node != null; node = node.Parent as CallNodeBase)
        {
          node.throwDescendant++;
          node.bDirty = true;
        }

        if(this.callSummary != null) callSummary.ExceptionThrown();
      }

      /// <summary>
      /// Adds a child's time to timeChild and moves the same amount from self to child time in this
      /// node's summary.
      /// </summary>
      private void ChildStoppedOrUpdated(long deltaTime)
      {
        timeChild += deltaTime;
        if(this.callSummary != null)
        {
          this.callSummary.OnChildStoppedOrUpdated(deltaTime);
        }
      }

      // returns the resumption parent node
      public CallNode_Func Stop(long endTime)
      {
        // Adds endTime minus startTime to the total and timeLast, then clears startTime to show
        // the call is no longer running. Example: started at 1000 and stopped at 1250 adds 250.
        // The time goes to the parent's child time, or to the thread total at the top level, and
        // the returned parent becomes the thread's current call.
        SetDirty();
        long deltaTime = (endTime - this.startTime);

        if(AutoUnhookTime > 0 && deltaTime < AutoUnhookTime)
        {
          Main.commander.Execute(String.Format("Pipe.Transact UnhookFunc 0x{0}",
            this.functionId.ToString("x")));
        }

        this.timeTotal += deltaTime;
        this.timeLast = deltaTime;
        this.startTime = 0;

        if(this.callSummary != null)
        {
          this.callSummary.OnFuncStop(deltaTime);
        }

        if(m_parent != null)
          this.m_parent.ChildStoppedOrUpdated(deltaTime);
        else
          this.callNode_Thread.timeTotal += deltaTime;

        return m_parent;
      }

      /// <summary>
      /// Charges the time since the last update and then moves startTime to curTime, so the next
      /// update or Stop counts only the new time. Example: started at 100, updated at 160 adds 60;
      /// stopped at 200 adds 40, for 100 in all. Each ancestor repeats this with its own startTime,
      /// and a node not running starts from curTime with a delta of 0.
      /// </summary>
      public long UpdateRunning(long curTime) 
      {
        if(this.startTime == 0) this.startTime = curTime;
        long deltaTime = curTime - this.startTime;

        this.timeTotal += deltaTime;
        if(m_parent != null)
        {
          this.m_parent.ChildStoppedOrUpdated(deltaTime);
          this.m_parent.UpdateRunning(curTime);
        }

        if(this.callSummary != null)
        {
          this.callSummary.UpdateRunning(deltaTime);
        }

        this.startTime = curTime;
        this.SetDirty();
        return deltaTime;
      }
    };

    /// <summary>
    /// The [self] row of a function node. Its functionId is 0, so it is neither counted in cChild
    /// nor summarized, and it reads its values from m_parent.
    /// </summary>
    [Serializable]
    public class CallNode_FuncSelfProxy : CallNode_Func
    {
      public CallNode_FuncSelfProxy(CallNode_Thread callNode_Thread)
        : base(callNode_Thread, 0, false) {}

      public override String GetColumnText(int col, object context)
      {
        switch(col)
        {
          case 0: return "[self]";
        }
        return base.GetColumnText(col, context);
      }

      /// <summary>
      /// Reports the parent's self time as its total, so the base class time and average columns
      /// show the parent's own share.
      /// </summary>
      public override long TimeTotal { get { return this.m_parent.GetSelfTime() ; } }

      public override long VisitSelf { get { return this.m_parent.VisitSelf; } }

      /// <summary>
      /// Allocation and throw columns come from the parent's self counters only. Every other column
      /// goes through the base class, using the overridden TimeTotal and VisitSelf.
      /// </summary>
      public override long GetValue(int col)
      {
        switch(col)
        {
          case 1: return this.m_parent.visitSelf;

          case 6:   return this.m_parent.allocSelf == null ? 0 : this.m_parent.allocSelf.nativeBlocksAlloc - this.m_parent.allocSelf.nativeBlocksFree;
          case 7:   return this.m_parent.allocSelf == null ? 0 : this.m_parent.allocSelf.nativeBlocksAlloc;
          case 8:   return this.m_parent.allocSelf == null ? 0 : this.m_parent.allocSelf.nativeBlocksLeak;
          case 9:   return this.m_parent.allocSelf == null ? 0 : this.m_parent.allocSelf.refObj;
          case 10:  return this.m_parent.allocSelf == null ? 0 : this.m_parent.allocSelf.boxVal;
          case 11:  return this.m_parent.throwSelf;
        } 
        return base.GetValue(col);
      }
    };

    /// <summary>
    /// Counts managed allocations of one function node per class, keyed by the ClassInfo object.
    /// </summary>
    [Serializable]
    public class ClassesCounter
    {
      private CallTreeViewer.CallNode_Func callNode_Func;
      public Hashtable storage = new Hashtable();
      public ClassesCounter(CallTreeViewer.CallNode_Func callNode_Func)
      {
        this.callNode_Func = callNode_Func;
      }

      /// <summary>
      /// Creates the counter for a class on first sight, then counts the allocation through it so
      /// an attached SummaryClass is updated as well.
      /// </summary>
      public ClassCounter OnManagedAlloc(ClassInfo classInfo)
      {
        ClassCounter classCounter = this.storage[classInfo] as ClassCounter;
        if(classCounter == null)
        {
          this.storage[classInfo] = classCounter = new ClassCounter(classInfo, this.callNode_Func);
        }
        classCounter.OnManagedAlloc();
        return classCounter;
      }
    };

    [Serializable]
    public class ClassCounter : DisplayNodeX
    {
      // only for .NET programs
      public ClassInfo classInfo;
      /// <summary>
      /// Column 0 shows this owning node's name, and a double click in the class summary navigates
      /// to it.
      /// </summary>
      internal CallNode_Func callNode_Func;

      public uint count;

      private CallTreeViewer.SummaryClass m_parent;
      /// <summary>
      /// The parent is a SummaryClass once the counter has been placed in the class summary, and
      /// null before that; SummarizeCalls_Top.OnManagedAlloc uses that null to decide whether to
      /// place it.
      /// </summary>
      public override DisplayNodeX Parent
      {
        get { return m_parent; }
        set { m_parent = (CallTreeViewer.SummaryClass) value; }
      }

      private CallTreeViewer.ClassCounter m_next;
      public override DisplayNodeX Next
      {
        get { return m_next; }
        set { m_next = value as CallTreeViewer.ClassCounter; }
      }

      /// <summary>
      /// A counter is always a leaf; setting a child throws.
      /// </summary>
      public override DisplayNodeX FirstChild
      {
        get { return null; }
        set { throw new Exception("Cannot set FirstChild"); }
      }

      public ClassCounter(ClassInfo _classInfo, CallTreeViewer.CallNode_Func _CallNode_Func)
      {
        this.classInfo = _classInfo;
        this.callNode_Func = _CallNode_Func;
      }

      /// <summary>
      /// Also updates the owning SummaryClass when placed, so class summary totals rise along with
      /// this count.
      /// </summary>
      public void OnManagedAlloc()
      {
        ++count;
        bDirty = true;
        if(Parent != null)
        {
          this.m_parent.OnManagedAlloc();
        }
      }
      public override String GetColumnText(int col, object context)
      {
        switch(col){
          case 0: return this.callNode_Func.GetName(context);
        }
        return GetValue(col).ToString("N0");
      }

      public override bool HasValue(int col)
      {
        switch(col)
        {
          case 1: case 2: return true;
        }

        return false;
      }

      public long Bytes { get { return this.count * this.classInfo.size; } }
      public override double GetImageFractionalValue()
      {
        if(Parent == null) return 0;
        return 1.0 * GetValue(1) / Parent.GetValue(1);
      }
      public override long GetValue(int col)
      {
        switch(col)
        {
          case 1: return this.count;
          case 2: return this.Bytes;
        }
        return 0;
      }
    };
    //------------------------------

    public ICommander commander;
    /// <summary>
    /// Taken from Main in the constructor, as are viewerHost and debugInfo. OpenSelf replaces
    /// debugInfo with the one stored in the file.
    /// </summary>
    public IFastBuffer fastBuffer;
    public IViewerHost viewerHost;
    public IDebugInfo debugInfo;

    private ITraceViewerFactory factory;

    FastTreeView treeView;
    FastTreeView treeDetailView;

    Splitter treeSplitter;
    Panel summaryPanel;
    Panel treePanel;

    FastTreeView nativeHeapView;
    FastTreeView nativeStackTraceView;
    FastTreeView stackFunctionNamesView;

    FastTreeView summaryClassView;
    FastTreeView summaryFunctionView;

    List<FastTreeView> viewList;

    Splitter mainSplitter;
    TabControl summaryTabCtrl;

    /// <summary>
    /// Defaults to 1, grouping the function summary by module; the summary menu toggles it and
    /// rebuilds.
    /// </summary>
    SavedInt summarizeCallsByModule = new SavedInt(Settings.Project, 1, "SummarizeCallsByModule");

    StatusBarPanel sbpSummaryTarget;

    ToolBar toolBar;
    ComboBox contextComboBox;

    /// <summary>
    /// Both sizes are remembered between sessions; summaryPanel_SizeChanged updates the panel width
    /// whenever it changes.
    /// </summary>
    RegInt treeDetailHeight = new RegInt(100, "CallTreeDetailHeight");
    RegInt summaryPanelWidth = new RegInt(400, "summaryPanelWidth");

    private void treeDetailView_SizeChanged(object sender, EventArgs e)
    {
      Control control = sender as Control;
      if(control != null)
        this.treeDetailHeight.curValue = control.Size.Height;
    }

    private void summaryPanel_SizeChanged(object sender, EventArgs e)
    {
      Control control = sender as Control;
      if(control != null)
        this.summaryPanelWidth.curValue = control.Size.Width;
    }

    //-------------------------------

    CallNode_App curCallNode_App = null;
    /// <summary>
    /// The next occurrence that FindCallNode_Func will show; Clear resets it to 0.
    /// </summary>
    int targetDepth = 0;
    /// <summary>
    /// contextNode is the tree root chosen through SetContext. summarizedNode can be a narrower
    /// subtree picked with "Summarize selected and its children".
    /// </summary>
    CallNodeBase contextNode = null;          // target of current summary and tree view context
    CallNodeBase summarizedNode = null;

    /// <summary>
    /// When cleared, UpdateEnd no longer advances the times of running calls.
    /// </summary>
    bool bUpdateRunning = true;

    /// <summary>
    /// A set of text rows describing one call node: name and path, visits, times, boxed and
    /// reference objects, throws, unwinds and, for threads, errors. UpdateFromDirty refreshes the
    /// values from the node.
    /// </summary>
    class DetailPackage
    {
      CallNodeBase refNode = null;
      CallTreeViewer callTreeViewer = null;
      IViewerHost viewerHost;

      TextDisplayNode name = new TextDisplayNode("Name");
      TextDisplayNode path = new TextDisplayNode("Path");

      TextDisplayNode visits = new TextDisplayNode("Visits");
      TextDisplayNode visitsSelf = null;
      TextDisplayNode visitsChildren = null;

      TextDisplayNode times = new TextDisplayNode("Time");
      TextDisplayNode timeSelf = null;
      TextDisplayNode timeChildren = null;
      TextDisplayNode timeAvg = null;
      TextDisplayNode timeLast = null;


      TextDisplayNode boxObj = new TextDisplayNode("Boxed value type objects");
      TextDisplayNode selfBoxObj = new TextDisplayNode("self");
      TextDisplayNode childBoxObj = new TextDisplayNode("children");

      TextDisplayNode refObj = new TextDisplayNode("Reference type objects");
      TextDisplayNode selfRefObj = new TextDisplayNode("self");
      TextDisplayNode childRefObj = new TextDisplayNode("children");

      TextDisplayNode totalThrow = new TextDisplayNode("Exceptions Thrown");
      TextDisplayNode selfThrow = new TextDisplayNode("self");
      TextDisplayNode childThrow = new TextDisplayNode("children");

      TextDisplayNode totalUnwind = new TextDisplayNode("Exceptions Unwind");
      TextDisplayNode selfUnwind = new TextDisplayNode("self");
      TextDisplayNode childUnwind = new TextDisplayNode("children");

      TextDisplayNode errors= new TextDisplayNode("Errors");
      TextDisplayNode errorReturn= new TextDisplayNode("Return");
      TextDisplayNode errorOther= new TextDisplayNode("Other");

      public DetailPackage(CallNodeBase node, FastTreeView fastTreeView, 
        DetailPackage sampleDetailPackage, CallTreeViewer callTreeViewer)
      {
        this.callTreeViewer = callTreeViewer;
        viewerHost = callTreeViewer.viewerHost;
        refNode = node;

        visits.AddChild(visitsChildren = new TextDisplayNode("children"));
        visits.AddChild(visitsSelf = new TextDisplayNode("self"));

        times.AddChild(timeLast = new TextDisplayNode("last"));
        times.AddChild(timeAvg = new TextDisplayNode("avg"));
        times.AddChild(timeChildren = new TextDisplayNode("children"));
        times.AddChild(timeSelf = new TextDisplayNode("self"));

        boxObj.AddChild(childBoxObj);
        boxObj.AddChild(selfBoxObj);

        refObj.AddChild(childRefObj);
        refObj.AddChild(selfRefObj);

        totalThrow.AddChild(childThrow);
        totalThrow.AddChild(selfThrow);

        totalUnwind.AddChild(childUnwind);
        totalUnwind.AddChild(selfUnwind);

        errors.AddChild(errorOther);
        errors.AddChild(errorReturn);

        Attach(fastTreeView, sampleDetailPackage);
        Associate();
      }
      
      /// <summary>
      /// Copies the expanded state of a previous package's sections, so switching to another node
      /// keeps the same sections open. The errors section is added only for thread nodes.
      /// </summary>
      void Attach(FastTreeView fastTreeView, DetailPackage sampleDetailPackage)
      {
        fastTreeView.AddTop(name);
        fastTreeView.AddTop(visits);
        fastTreeView.AddTop(times);
        fastTreeView.AddTop(boxObj);
        fastTreeView.AddTop(refObj);

        fastTreeView.AddTop(totalThrow);
        fastTreeView.AddTop(totalUnwind);

        if(refNode is CallNode_Thread)
        {
          fastTreeView.AddTop(errors);
        }

        if(sampleDetailPackage != null)
        {
          if(sampleDetailPackage.name.bIsExpanded) this.name.ExpandAll(fastTreeView);
          if(sampleDetailPackage.visits.bIsExpanded) this.visits.ExpandAll(fastTreeView);
          if(sampleDetailPackage.times.bIsExpanded) this.times.ExpandAll(fastTreeView);
          if(sampleDetailPackage.boxObj.bIsExpanded) this.boxObj.ExpandAll(fastTreeView);
          if(sampleDetailPackage.refObj.bIsExpanded) this.refObj.ExpandAll(fastTreeView);
          if(sampleDetailPackage.totalThrow.bIsExpanded) this.totalThrow.ExpandAll(fastTreeView);
          if(sampleDetailPackage.totalUnwind.bIsExpanded) this.totalUnwind.ExpandAll(fastTreeView);
        }
      }

      /// <summary>
      /// The name row shows the depth, with one numbered child per ancestor, 1 being the immediate
      /// parent. For function nodes, each class allocated is listed under the boxed or the
      /// reference self row. A forced update fills in the values.
      /// </summary>
      void Associate()
      {
        name.texts[0] = String.Format("{0} nodes to root", refNode.GetDepth());
        name[1] = refNode.GetColumnText(0, this.callTreeViewer);

        int i = 1;
        for(DisplayNodeX parentNode = refNode.Parent; parentNode != null; parentNode = parentNode.Parent)
        {
          TextDisplayNode dn = new TextDisplayNode(i.ToString());
          dn[1] = parentNode.GetColumnText(0, this.callTreeViewer);
          name.AddLastChild(dn);
          i++;
        }

        CallNode_Func cnb = this.refNode as CallNode_Func;
        if(cnb != null)
        {
          ClassesCounter cc = cnb.classesCounter;
          if(cc != null)
          {
            foreach(ClassCounter counter in cc.storage.Values)
            {
              TextDisplayNode node = new TextDisplayNode(counter.classInfo.name, counter.count.ToString());
              if(counter.classInfo.bValueType)
              {
                this.selfBoxObj.AddChild(node);
              }
              else
              {
                this.selfRefObj.AddChild(node);
              }
            }
          }
        }

        this.UpdateFromDirty(true);
      }

      /// <summary>
      /// Does nothing unless the node is dirty or bAlways is set. The errors row is the sum of
      /// unbalanced leaves and leave mismatches.
      /// </summary>
      public void UpdateFromDirty(bool bAlways)
      {
        if(!refNode.bDirty && !bAlways)
          return;

        visits[1] = refNode.visitTotal().ToString("N0");
        visitsSelf[1] = refNode.visitSelf.ToString("N0");
        visitsChildren[1] = refNode.visitDescendant.ToString("N0");

        times[1] = callTreeViewer.Ticks2TimeStr(refNode.timeTotal);
        timeSelf[1] = callTreeViewer.Ticks2TimeStr(refNode.timeSelf);
        timeChildren[1] = callTreeViewer.Ticks2TimeStr(refNode.timeChild);
        timeAvg[1] = callTreeViewer.Ticks2TimeStr(refNode.timeAvg);
        timeLast[1] = callTreeViewer.Ticks2TimeStr(refNode.timeLast);

        boxObj[1] = (refNode.allocDescendant.boxVal + refNode.allocSelf.boxVal).ToString("N0");
        selfBoxObj[1] = refNode.allocSelf.boxVal.ToString("N0");
        childBoxObj[1] = refNode.allocDescendant.boxVal.ToString("N0");

        refObj[1] = (refNode.allocDescendant.refObj + refNode.allocSelf.refObj).ToString("N0");
        selfRefObj[1] = refNode.allocSelf.refObj.ToString("N0");
        childRefObj[1] = refNode.allocDescendant.refObj.ToString("N0");

        totalThrow[1] = refNode.TotalThrow.ToString();
        selfThrow[1] = refNode.throwSelf.ToString();
        childThrow[1] = refNode.throwDescendant.ToString();

        totalUnwind[1] = refNode.TotalUnwind.ToString();
        selfUnwind[1] = refNode.unwindSelf.ToString();
        childUnwind[1] = refNode.unwindDescendant.ToString();

        CallNode_Thread callNode_Thread = refNode as CallNode_Thread;
        if(callNode_Thread != null)
        {
          errors[1] = (callNode_Thread.unbalancedLeave + callNode_Thread.cLeaveError).ToString();
          errorReturn[1] = callNode_Thread.unbalancedLeave.ToString();
          errorOther[1] = callNode_Thread.cLeaveError.ToString();
        }
      }
    };

    DetailPackage detailPackage = null;

    /// <summary>
    /// Creates one row per column of the reference view, each with "children" and "self" sub-rows.
    /// </summary>
    class DetailPackageX
    {
      CallNodeBase refNode = null;
      CallTreeViewer form;

      List<TextDisplayNode> rows = new List<TextDisplayNode>();

      public DetailPackageX(FastTreeView viewer, FastTreeView refTreeViewer, CallTreeViewer form)
      {
        this.form = form;
        foreach(string columnName in refTreeViewer.columnNames)
        {
          TextDisplayNode dn = new TextDisplayNode(columnName);
          rows.Add(dn);

          dn.AddChild(new TextDisplayNode("children"));
          dn.AddChild(new TextDisplayNode("self"));

          viewer.AddTop(dn);
        }
      }

      public void Associate(CallNodeBase refNode)
      {
        this.refNode = refNode;
        UpdateFromDirty(true);
      }

      public void UpdateFromDirty(bool bAlways)
      {
      }
    };

    DetailPackageX detailPackageX = null;

    /// <summary>
    /// Set by SetSummaryContext and read by SummarizeCalls_Top.Summarize. With several viewer
    /// windows open, it refers to whichever one set a summary context last.
    /// </summary>
    static CallTreeViewer TheCallTreeViewer;

    /// <summary>
    /// Jumps to the block's allocating call node in the tree and to its stack trace. It then fills
    /// the frame list as if that stack trace row had been clicked.
    /// </summary>
    public void OnNativeHeapDblclk(
      int row, Point pt)
    {
      MyHeaps.Allocation allocation = nativeHeapView.displayList[row] as MyHeaps.Allocation;
      if(allocation != null)
      {
        if(allocation.allocationCallContext != null)
        {
          this.ShowTreeNode(allocation.allocationCallContext);
        }

        if(allocation.stackTrace != null)
        {
          DisplayNodeX dx = allocation.stackTrace;
          dx.EnsureDisplayed(nativeStackTraceView);
          nativeStackTraceView.SelectItem(dx.displayRow);
          nativeStackTraceView.RefreshAll();
          this.OnNativeStackTraceViewClk(dx.displayRow, new System.Drawing.Point());
        }
      }
    }

    /// <summary>
    /// Clears the frame list, then adds one row per frame. Reading RetNames resolves the symbols
    /// the first time.
    /// </summary>
    public void OnNativeStackTraceViewClk(int row, Point pt)
    {
      StackTrace stackTrace = nativeStackTraceView.displayList[row] as StackTrace;
      this.stackFunctionNamesView.Clear();

      if(stackTrace != null)
      {
        String [] strings = stackTrace.RetNames;
        foreach(string name in strings)
        {
          stackFunctionNamesView.AddTop(new TextDisplayNode(name));
        }
      }
    }

    /// <summary>
    /// Each double click on a function row shows the next occurrence of that function in the tree,
    /// as described at FindCallNode_Func.
    /// </summary>
    public void OnSummaryFunctionDblclk(
      int row, Point pt)
    {
      SummarizeCalls_Function funcSCF = summaryFunctionView.displayList[row] 
        as SummarizeCalls_Function;
      
      if(funcSCF != null)
      {
        uint functionId = funcSCF.functionId;
        this.FindCallNode_Func(functionId);
      }
    }

    /// <summary>
    /// Only function-level ClassCounter rows navigate; type and group rows do nothing.
    /// </summary>
    public void OnSummaryClassDblclk(
      int row, Point pt)
    {
      ClassCounter counter = summaryClassView.displayList[row] as ClassCounter;
      if(counter != null)
      {
        this.ShowTreeNode(counter.callNode_Func);
        return;
      }
    }

    /// <summary>
    /// The tree view shows only the chosen node as its top.
    /// </summary>
    private void SetTreeContext(CallNodeBase node)
    {
      treeView.Clear();
      
      treeView.AddTop(node);
      this.UpdateContextComboBox(node);
    }

    /// <summary>
    /// this is the single ingress for context changes, calls:
    ///   SetTreeContext
    ///   SetSummaryContext
    ///   which set widget context and refresh
    /// </summary>
    /// <param name="node"></param>
    private void SetContext(CallNodeBase node)
    {
      // contextNode is assigned before SetTreeContext, because updating the combo box raises
      // SelectedIndexChanged, which calls back into here and must stop at the same-node check.
      if(node == null) return;
      if(node == contextNode) return;   // already the context
      this.contextNode = node;
      this.SetTreeContext(node);
      this.SetSummaryContext(node);
    }

    /// <summary>
    /// Removes any existing entry for the node so it appears once and moves to the end. Selecting
    /// it raises SelectedIndexChanged, which SetContext's guard absorbs.
    /// </summary>
    private void UpdateContextComboBox(CallNodeBase node)
    {
      foreach(StringObject so in this.contextComboBox.Items)
      {
        if((CallNodeBase) so.o == node)
        {
          this.contextComboBox.Items.Remove(so);
          break;
        }
      }

      int i = this.contextComboBox.Items.Add(new StringObject(node.GetPath(512, this), node));
      this.contextComboBox.SelectedIndex = i;
    }

    LeaksForm leaksForm = null;

    /// <summary>
    /// Keeps a single leaks window: it is created when missing or disposed, and otherwise made
    /// visible again.
    /// </summary>
    private void ContextMenu_SearchLeaks(object obj, EventArgs ea)
    {
      if(leaksForm == null || leaksForm.IsDisposed)
      {
        leaksForm = new LeaksForm();
        leaksForm.StartPosition = FormStartPosition.CenterParent;
        leaksForm.Show(this);
      }
      else
      {
        leaksForm.Visible = true;
      }
    }

    /// <summary>
    /// Closes the leaks window along with this form.
    /// </summary>
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
      if(leaksForm != null && !leaksForm.IsDisposed)
        leaksForm.Close();
      base.OnFormClosing(e);
    }

    /// <summary>
    /// "Summarize by module" flips the setting and rebuilds the summary for the current summarized
    /// node. The other items act on the selected function row and send text commands to the
    /// commander built from its id or name.
    /// </summary>
    private void ContextMenu_CallSummary(object obj, EventArgs ea)
    {
      MenuItem menuItem = obj as MenuItem;
      string menuText = menuItem.Text;
      switch(menuText)
      {
        case "Summarize by module":
          this.summarizeCallsByModule.curValue = this.summarizeCallsByModule.curValue == 0 ? 1 : 0;
          SetSummaryContext(summarizedNode);
          return;
      }

      int row = summaryFunctionView.GetSelectedItem();
      if(row < summaryFunctionView.ItemCount)
      {
        SummarizeCalls_Function funcSCF = summaryFunctionView.displayList[row] 
          as SummarizeCalls_Function;
        if(funcSCF != null)
        {
          uint functionId = funcSCF.functionId;
          switch(menuItem.Text)
          {
            case "Find selected in CallTree":
              this.FindCallNode_Func(functionId);
              break;
            case "Use as trigger":
              commander.Execute(String.Format("ProfilingController.SetTriggerFunction {0}", 
                funcSCF.GetColumnText(0, this)));
              break;
            case "View source file":
              commander.Execute(String.Format("DebugInfo.EditSrcFile 0x{0}", 
                functionId.ToString("x")));
              break;
            case "Disable hook":
              commander.Execute(String.Format("pipe.transact UnhookFunc 0x{0}", 
                functionId.ToString("x")));
              break;
          }
        }
      }
    }
    /// <summary>
    /// Rows hold "symbol, 0xADDR". Splitting on ", " and taking the last part yields the hex
    /// address, even when the symbol itself contains ", ".
    /// </summary>
    private void ContextMenu_StackFunctionNamesView(object obj, EventArgs ea)
    {
      MenuItem menuItem = obj as MenuItem;
      if(menuItem.Text == "View source file")
      {
        DisplayNode dn = stackFunctionNamesView.GetSelectedNode();
        String CallerInfo = dn.GetColumnText(0,null);
        String [] rdnFileInfo = CallerInfo.Split(new String[] {", "},StringSplitOptions.None);
        commander.Execute(String.Format("DbgSym.EditSrcFile {0}",rdnFileInfo[rdnFileInfo.Length-1]));
      }
    }

    // this is the context menu for a data item in the treeview
    private void ContextMenu_FunctionNode(object obj, EventArgs ea)
    {
      // Dispatches on the menu text, which must match the labels added in TreeMenuPopup.
      int row = treeView.GetSelectedItem();
      if(row < treeView.ItemCount)
      { 
        MenuItem menuItem = obj as MenuItem;
        
        CallNodeBase funcCNB = treeView.displayList[row] as CallNodeBase;
        if(menuItem.Text == "Summarize selected and its children")
        {
          SetSummaryContext(funcCNB);
          return;
        }

        if(menuItem.Text == "Use as trigger")
        {
          if(funcCNB is CallNode_Func)
          {
            commander.Execute(String.Format("ProfilingController.SetTriggerFunction {0}", 
              ((CallNode_Func) funcCNB).GetColumnText(0, this)));
          }
        }
        else if(menuItem.Text == "View source file")
        { 
          if(funcCNB is CallNode_Func)
          {
            commander.Execute(String.Format("DebugInfo.EditSrcFile 0x{0}", 
              ((CallNode_Func) funcCNB).functionId.ToString("x")));
          }
        }
        else if(menuItem.Text == "Always create new function node")
        {
          if(funcCNB is CallNode_Func)
          {
            // Affects only later entries of that function; existing nodes stay as they are.
            curCallNode_App.alwaysNewCallNode_FunctionId = 
              ((CallNode_Func) funcCNB).functionId;
          }
        }
        else if(menuItem.Text == "Set selected as new context")
        {
          this.SetContext(funcCNB);
        }
      }
    }

    /// <summary>
    /// TreeMenuPopup adds the "Select new context" entries from the selected node upward, so an
    /// item at index n means n steps up. Example: index 2 selects the grandparent.
    /// </summary>
    private void ContextMenuPopup_FunctionNode(object obj, EventArgs ea)
    {
      int row = treeView.GetSelectedItem();
      if(row < treeView.ItemCount)
      { 
        MenuItem menuItem = obj as MenuItem;
        
        CallNodeBase funcCNB = treeView.displayList[row] as CallNodeBase;
        for(int i = 0; i < menuItem.Index; ++i)
        {
          funcCNB = funcCNB.Parent as CallNodeBase;
        }
        this.SetContext(funcCNB);
      }
    }

    /// <summary>
    /// Enables the row actions only when the selected row is a function summary, not a module or
    /// the top.
    /// </summary>
    private void CallSummaryMenuPopup(object obj, EventArgs ea)
    {
      ContextMenu item = (ContextMenu) obj;
      MenuItem menuByModule;
      item.MenuItems.Add(menuByModule = new MenuItem("Summarize by module", 
        new EventHandler(ContextMenu_CallSummary)));
      menuByModule.Checked = this.summarizeCallsByModule.curValue != 0;

      item.MenuItems.Add("Search for native memory leaks", 
        new EventHandler(ContextMenu_SearchLeaks));

      int row = summaryFunctionView.GetSelectedItem();
      bool bHasSelection = summaryFunctionView.displayList[row] is  CallTreeViewer.SummarizeCalls_Function;

      MenuItem menuItem;

      // summaryFunctionView context menu
      item.MenuItems.Add(menuItem = new MenuItem("Find selected in CallTree",
        new EventHandler(ContextMenu_CallSummary)));
      menuItem.Enabled = bHasSelection;

      item.MenuItems.Add(menuItem = new MenuItem("Use as trigger",
        new EventHandler(ContextMenu_CallSummary)));
      menuItem.Enabled = bHasSelection;

      item.MenuItems.Add(menuItem = new MenuItem("View source file",
        new EventHandler(ContextMenu_CallSummary)));
      menuItem.Enabled = bHasSelection;

      item.MenuItems.Add(menuItem = new MenuItem("Disable hook", 
        new EventHandler(ContextMenu_CallSummary)));
      menuItem.Enabled = bHasSelection;
    }

    private void NativeHeapSummaryMenuPopup(object obj, EventArgs ea)
    {
      ContextMenu item = (ContextMenu) obj;
      item.MenuItems.Add("Dump block",
        new EventHandler(ContextMenu_NativeHeapSummary));
      item.MenuItems.Add("Find pointers",
        new EventHandler(ContextMenu_NativeHeapSummary));
      item.MenuItems.Add("Search for native memory leaks", 
        new EventHandler(ContextMenu_SearchLeaks));
    }

    /// <summary>
    /// Sends the block's address in hex and its size in decimal as part of each command.
    /// </summary>
    private void ContextMenu_NativeHeapSummary(object obj, EventArgs ea)
    {
      int row = nativeHeapView.GetSelectedItem();
      if(row < nativeHeapView.ItemCount)
      { 
        MenuItem menuItem = obj as MenuItem;
        
        MyHeaps.Allocation allocation = nativeHeapView.displayList[row] as MyHeaps.Allocation;
        if(allocation == null) return;

        switch(menuItem.Text)
        {
          case "Dump block":
            commander.Execute(String.Format("Pipe.Transact Debug.Dump 0x{0} {1}",
              allocation.address.ToString("x"), allocation.size));
            break;
          case "Find pointers":
            commander.Execute(String.Format("Pipe.Transact Debug.FindPtrs 0x{0} {1} 1 16",
              allocation.address.ToString("x"), allocation.size));
            break;
        }
      }
    }

    private void StackFunctionNamesView_MenuPopup(object obj, EventArgs ea)
    {
      ContextMenu item = (ContextMenu) obj;
      item.MenuItems.Add("-");
      item.MenuItems.Add("View source file",new EventHandler(ContextMenu_StackFunctionNamesView));
    }

    /// <summary>
    /// The "Select new context" submenu lists the path of every node from the selection up to the
    /// root. ContextMenuPopup_FunctionNode relies on that order.
    /// </summary>
    private void TreeMenuPopup(object obj, EventArgs ea)
    {
      ContextMenu item = (ContextMenu) obj;

      item.MenuItems.Add("-");
      item.MenuItems.Add("Search for native memory leaks", 
        new EventHandler(ContextMenu_SearchLeaks));
      item.MenuItems.Add("-");

      item.MenuItems.Add("Summarize selected and its children",
        new EventHandler(ContextMenu_FunctionNode));
      item.MenuItems.Add("Use as trigger",
         new EventHandler(ContextMenu_FunctionNode));
      item.MenuItems.Add("View source file",
        new EventHandler(ContextMenu_FunctionNode));
      item.MenuItems.Add("Always create new function node",
        new EventHandler(ContextMenu_FunctionNode));
      item.MenuItems.Add("-");
      item.MenuItems.Add("Set selected as new context",
        new EventHandler(ContextMenu_FunctionNode));

      ArrayList menuItems = new ArrayList();

      int row = treeView.GetSelectedItem();
      CallNodeBase userContext = null;
      if(row >= 0 && row < treeView.ItemCount)
      {
        userContext = treeView.displayList[row] as CallNodeBase;                  
      }
      while(userContext != null)
      {
        MenuItem menuItem = new MenuItem(userContext.GetPath(128, this),
          new EventHandler(ContextMenuPopup_FunctionNode));
        menuItems.Add(menuItem);
        userContext = userContext.Parent as CallNodeBase;
      }
      
      if(menuItems.Count > 0)
        item.MenuItems.Add("Select new context", (MenuItem[]) 
          menuItems.ToArray(menuItems[0].GetType()));
    }

    /// <summary>
    /// Works like cb_KeyDown: it keeps the history free of duplicates and searches the active
    /// summary tab's first control, starting from the current selection.
    /// </summary>
    protected void SearchChanged(object sender, KeyEventArgs e)
    {
      ComboBox cb = (ComboBox) sender;
      if(e.KeyCode == Keys.Return)
      {
        string s = cb.Text;

        // move to end of just loaded list
        cb.Items.Remove(s);
        cb.Items.Add(s);
        cb.Text = s;
        cb.SelectAll();

        FastTreeView ftv = (FastTreeView) summaryTabCtrl.TabPages[summaryTabCtrl.SelectedIndex].Controls[0];
        int rowFound = ftv.FindNext(ftv.GetSelectedItem(), s, new int[1], false);
        if(rowFound >= 0 && ftv != null) 
          ftv.SelectItem(rowFound);
      }
    }

    #region * menu actions for showing first node *
    /// <summary>
    /// For each thread and each top-level function, looks for the first preorder match. It then
    /// builds a root-first path (app, thread, functions) and expands the tree along it.
    /// </summary>
    public void ShowFirstFunction(uint functionId)
    {
      Trace.WriteLine("FindFirstFunction");
      CallNode_App callNode_App = this.curCallNode_App;
      if(callNode_App != null)
      {
        foreach(CallNode_Thread callNode_Thread in callNode_App)
        {
          foreach(CallNode_Func callNode_Func in callNode_Thread)
          {
            ArrayList showList = new ArrayList();
            if(callNode_Func.FindFunction(showList, functionId))
            {
              showList.Add(callNode_Func);
              showList.Add(callNode_Thread);
              showList.Add(callNode_App);
              showList.Reverse();

              this.treeView.EnsureExpanded(showList);
              return;
            }
          }
        }
      }
    }

    /// <summary>
    /// Flattens all function nodes in preorder. Past the given node, it expands the path of every
    /// later node with the same function id, not only the first one.
    /// </summary>
    private void ShowNextFunction(CallNode_Func node)
    {
      ArrayList all = new ArrayList();

      CallNode_App callNode_App = node.callNode_Thread.callNode_App;
      foreach(CallNode_Thread callNode_Thread in callNode_App)
      {
        foreach(CallNode_Func callNode_Func in callNode_Thread)
        {
          callNode_Func.GetAll(all);
        }
      }

      bool bPast = false;

      foreach(CallNode_Func func in all)
      {
        if(!bPast)
        {
          bPast = (func == node);
        }
        else
        {
          if(func.functionId == node.functionId)
          {
            ArrayList showList = new ArrayList();

            CallNode_Func pathNode = func;
            while(true)
            {
              showList.Add(pathNode);
              if(pathNode.m_parent == null) break;
              pathNode = pathNode.m_parent;
            }

            showList.Add(pathNode.callNode_Thread);
            showList.Add(pathNode.callNode_Thread.callNode_App);
            showList.Reverse();

            this.treeView.EnsureExpanded(showList);
          }
        }
      }
    }

    /// <summary>
    /// MenuHit dispatches on item index, so the order of these items fixes what each one does.
    /// </summary>
    private void MenuPopup(object obj, EventArgs ea)
    {
      ContextMenu item = (ContextMenu) obj;
      item.MenuItems.Clear();
      item.MenuItems.Add("Toggle splitter orientation",
        new EventHandler(MenuHit));
      item.MenuItems.Add("Show first similar item",
        new EventHandler(MenuHit));
      item.MenuItems.Add("Show next similar item",
        new EventHandler(MenuHit));
      item.MenuItems.Add("Show prev similar item",
        new EventHandler(MenuHit));
    }

    /// <summary>
    /// Item 0 moves the summary panel between the right and the bottom, sized to a quarter of the
    /// client area. Items 1 and 2 act on the function under treeView.hitRow.
    /// </summary>
    private void MenuHit(object obj, EventArgs ea)
    {
      CallNode_Func func = treeView.displayList[treeView.hitRow] as CallNode_Func;

      MenuItem item = (MenuItem) obj;
      int menuIndex = item.Index;
      switch(menuIndex)
      {
        case 0:
          if(mainSplitter.Dock == DockStyle.Right)
          {
            summaryTabCtrl.Height = ClientSize.Height / 4;
            mainSplitter.Dock = summaryTabCtrl.Dock = DockStyle.Bottom; 
          }
          else
          {
            summaryTabCtrl.Width = ClientSize.Width / 4;
            mainSplitter.Dock = summaryTabCtrl.Dock = DockStyle.Right; 
          }
          break;

        case 1:
          if(func != null) ShowFirstFunction(func.functionId);
          break;

        case 2:
          if(func != null) ShowNextFunction(func);
          break;
      }
    }
    #endregion

    /// <summary>
    /// Empties every view and table, then inserts a fresh checkpoint so UpdateDo's Peek always has
    /// a target. curCallNode_App is cleared, so the next event creates a new app node. bOffline is
    /// left as it is.
    /// </summary>
    [CommandInfo]
    public void Clear() 
    {
      treeView.Clear();
      summaryClassView.Clear();
      summaryFunctionView.Clear();
      nativeStackTraceView.Clear();
      nativeHeapView.Clear();
      checkpoints.Clear();
      stackTraceTable.Clear();

      this.InsertCheckpoint();
      this.curCallNode_App = null;
      targetDepth= 0;
      contextNode = null;
      summarizedNode = null;
    }

    /// <summary>
    /// Searches the first control of the active summary tab, starting after the current selection,
    /// and reports whether a row was found.
    /// </summary>
    [CommandInfo]
    bool Search(string s) 
    { 
      FastTreeView tabView = 
        (FastTreeView) summaryTabCtrl.TabPages[summaryTabCtrl.SelectedIndex].Controls[0];
      int row = tabView.FindNext(tabView.GetSelectedItem(), s, new int[1], false);
      if(row >= 0)
      {
        tabView.SelectItem(row);
        return true;
      }
      return false;
    }
    
    void ITraceViewer.Search(String s) {  this.Search(s); }
    String ITraceViewer.SearchTooltip() { return "Search for summary function"; }


    /// <summary>
    /// Creates the app node lazily on the first event, named from the target info and starting at
    /// the event's time. Making it the context also builds the summaries and sets
    /// summarizeCalls_Top, which CallNode_Thread.OnFunctionEnter needs.
    /// </summary>
    private unsafe CallNode_App GetCallNode_App(CTraceEvent* pTraceEvent)
    {
      if(this.curCallNode_App == null)
      {
        ITargetInfo ti = (ITargetInfo) commander[typeof(ITargetInfo)];
        this.curCallNode_App = new CallNode_App();
        this.curCallNode_App.name = ti.GetName();
        this.curCallNode_App.startTime = pTraceEvent->time64;
        this.treeView.AddTop(curCallNode_App);
        SetContext(curCallNode_App);        // curCallNode_App is the toplevel
      }
      return curCallNode_App;
    }

    unsafe private CallNode_Thread GetCallNode_Thread(CTraceEvent* pTraceEvent)
    {
      CallNode_App callNode_App = this.GetCallNode_App(pTraceEvent);
      return callNode_App.GetCallNode_Thread(pTraceEvent);
    }

    #region ITraceViewer Members
    void ITraceViewer.UpdateBegin()
    {
    }

    /// <summary>
    /// Events have variable length: each record is followed by cBlockXtra extra record-sized
    /// blocks, and the value 255 means the count is stored in data_0 instead. Example: cBlockXtra 2
    /// advances three records. Any exception is traced and ends the rest of this batch only.
    /// </summary>
    unsafe void ITraceViewer.UpdateDo(CTraceEvent *pStart, CTraceEvent *pStop)
    {
      if(this.bOffline) return;

      int nAdded = 0;

      try
      {
        for(CTraceEvent *pTraceEvent = pStart; pTraceEvent <= pStop; 
          pTraceEvent += 1 + (pTraceEvent->cBlockXtra < 255 ? pTraceEvent->cBlockXtra : pTraceEvent->data_0))
        {
          nAdded++;
          cTotal++;

          if(bTrace)
          {
            Trace.WriteLine(TraceEvent.GetEventName(pTraceEvent));
          }

          switch(pTraceEvent->type)
          {
            case TraceEvent.JITCompilationStarted:
              GetCallNode_Thread(pTraceEvent).OnJITCompilationStarted(pTraceEvent);  
              break;
            case TraceEvent.JITCompilationFinished:
              GetCallNode_Thread(pTraceEvent).OnJITCompilationFinished(pTraceEvent);  
              break;

            case TraceEvent.ThreadCreated:
              GetCallNode_Thread(pTraceEvent);
              break;

            case TraceEvent.ObjectAllocated:
              GetCallNode_Thread(pTraceEvent).OnObjectAllocated(
                debugInfo.GetClassInfo(pTraceEvent->classId));
              break;

            case TraceEvent.ExceptionThrown:
              this.GetCallNode_Thread(pTraceEvent).ExceptionThrown();
              break;
            case TraceEvent.ExceptionUnwindFunctionLeave:
            case TraceEvent.NativeFunctionAbnormalExit:
              this.GetCallNode_Thread(pTraceEvent).ExceptionUnwind(pTraceEvent);
              break;

            // Closes the open calls of every thread at process exit.
            case TraceEvent.ProcessDetach: foreach(CallNode_Thread thread in this.GetCallNode_App(pTraceEvent).runThreadTable){
                        if(thread != null)thread.OnThreadDetach(pTraceEvent);} break;
            case TraceEvent.ThreadDetach: this.GetCallNode_Thread(pTraceEvent).OnThreadDetach(pTraceEvent); break;

            case TraceEvent.FunctionEnter: case TraceEvent.NativeFunctionEnter: 
                if(pTraceEvent->functionId == 0x380000)
                  this.cMatch++;
                this.cMatch++;
                this.GetCallNode_Thread(pTraceEvent).OnFunctionEnter(pTraceEvent); 
                break;

            case TraceEvent.FunctionLeave: case TraceEvent.NativeFunctionExit: 
              this.cMatch ++;
              this.GetCallNode_Thread(pTraceEvent).OnFunctionLeave(pTraceEvent); 
              break;

            // Recorded in the newest checkpoint with no call context and no stack trace.
            case TraceEvent.HeapInitAlloc:
              this.checkpoints.Peek().OnHeapAlloc(pTraceEvent, null, null);
              break;

            // The four raw fields are the heap, the old address, the new address and the size, in
            // the order OnHeapReAlloc takes them.
            case TraceEvent.HeapReAlloc:
              this.checkpoints.Peek().OnHeapReAlloc((*pTraceEvent)[0],
                (*pTraceEvent)[1], (*pTraceEvent)[2], (*pTraceEvent)[3]);
              break;

            case TraceEvent.HeapAlloc:
            case TraceEvent.GenericAlloc:
              // Charges the block to the running call, or to the thread when no call runs.
              CallNodeBase callContext = this.GetCallNode_Thread(pTraceEvent).GetCurCall();
              if(callContext == null) callContext = this.GetCallNode_Thread(pTraceEvent);

              StackTrace stackTrace = null;
              // Each extra block carries four return addresses, read from raw index 4 onward.
              // Example: cBlockXtra 2 yields eight addresses from raw indices 4 to 11; zero
              // entries show as blank frames.
              if(pTraceEvent->cBlockXtra > 0)
              { 
                uint[] retAddress = new uint[pTraceEvent->cBlockXtra * 4];
                for(uint i = 4; i < pTraceEvent->cBlockXtra * 4 + 4; ++i)
                  retAddress[i - 4] = pTraceEvent->rawData(i);
                stackTrace = this.AddStackTrace(retAddress, pTraceEvent->data_2);
              }

              this.checkpoints.Peek().OnHeapAlloc(pTraceEvent, callContext, stackTrace);
              break;

            case TraceEvent.HeapFree:
            case TraceEvent.GenericFree:
              // Searches from the newest checkpoint to the oldest and stops at the first one that
              // tracked the block.
              foreach(MyHeaps c in checkpoints)
              {
                if(c.OnHeapFree(pTraceEvent))
                  break;
              }
              break;

            case TraceEvent.HeapVerifyBegin:
              // Verify begin, verify, verify end, destroy and leak-begin events go to every
              // checkpoint.
              foreach(MyHeaps c in checkpoints)
              {
                c.OnVerifyBegin(pTraceEvent->data_0);
              }
              break;
            case TraceEvent.HeapVerify:
              foreach(MyHeaps c in checkpoints)
              {
                c.OnVerify(pTraceEvent->data_0, pTraceEvent->data_1, pTraceEvent->data_2);
              }
              break;
            case TraceEvent.HeapVerifyEnd:
              foreach(MyHeaps c in checkpoints)
              {
                c.OnVerifyEnd(pTraceEvent->data_0);
              }
              break;
            case TraceEvent.HeapDestroy:
              foreach(MyHeaps c in checkpoints)
              {
                c.OnHeapDestroy(pTraceEvent->data_0 );
              }
              break;
            case TraceEvent.HeapLeaksBegin:
              foreach(MyHeaps c in checkpoints)
              {
                c.OnHeapLeaksBegin(pTraceEvent->data_0);
              }
              break;
            // As with frees, a leak is credited only to the newest checkpoint that holds the
            // block.
            case TraceEvent.HeapLeak:
              foreach(MyHeaps c in checkpoints)
              {
                if(c.OnHeapLeak(pTraceEvent->data_0, pTraceEvent->data_1))
                    break;
              }
              break;
          }
        }
      }
      catch(Exception e)
      {
        Trace.WriteLine(e.Message);
        Trace.WriteLine(e.StackTrace);
      }
    }

    /// <summary>
    /// Advances the times of running calls to the current adjusted time unless the target has
    /// exited, then repaints the dirty rows of each view.
    /// </summary>
    void ITraceViewer.UpdateEnd()
    {
      if(this.bOffline) return;

      ITargetInfo ti = (ITargetInfo) commander[typeof(ITargetInfo)];
      if(bUpdateRunning && curCallNode_App != null && !ti.IsAppExited())
      {
        curCallNode_App.UpdateRunning((long) fastBuffer.GetAdjTime());
      }
      treeView.RefreshDirty();
      summaryFunctionView.RefreshDirty();
      summaryClassView.RefreshDirty(true);
      nativeHeapView.RefreshDirty();
      nativeStackTraceView.RefreshDirty();
    }

    ITraceViewerFactory ITraceViewer.GetFactory()
    {
      return factory;
    }

    bool ITraceViewer.CanFileSelf()
    {
      return true;
    }

    /// <summary>
    /// Finds the view by name. iExportType 0 selects CSV, 1 XML and 2 the enum's default value; any
    /// other index throws IndexOutOfRangeException. An unknown view name throws.
    /// </summary>
    [CommandInfo]
    public void Export(string viewName, string filename, 
      int iExportType, bool bAllRows, bool bAllCols)
    {
      foreach(FastTreeView ftv in this.viewList)
      {
        if(ftv.viewName == viewName)
        {
          DisplayNode.ExportType [] et = new DisplayNode.ExportType [] 
          {
            DisplayNode.ExportType.csv, DisplayNode.ExportType.xml, default(DisplayNode.ExportType)
          };

          using(StreamWriter sw = new StreamWriter(filename))
          {
            ftv.Export(et[iExportType], sw, bAllRows, bAllCols);
            sw.Close();
          }
          return;
        }
      }
      throw new Exception("Cannot find " + viewName);
    }

    #endregion

    /// <summary>
    /// Refreshes first so running times are current. The file layout is a BinaryFormatter string
    /// "Version 2", then a flag and the app tree written with BinaryWriter on the same stream, then
    /// the formatter-serialized checkpoints, debug info and stack trace table. OpenSelf reads these
    /// in the same order.
    /// </summary>
    [CommandInfo]
    public void SaveSelf(string filename)  
    {
      commander.Execute("Main.ViewerRefreshNow");

      using(new WaitCursor())
      using(FileStream stream = File.Create(filename))
      {
        BinaryFormatter ser = new BinaryFormatter();

        BinaryWriter writer = new BinaryWriter(stream);
        ser.Serialize(stream, "Version 2");

        if(curCallNode_App == null)
          writer.Write(false);
        else
        {
          writer.Write(true);
          this.curCallNode_App.FastSerializeTree(writer);
        }

        ser.Serialize(stream, this.checkpoints);
        ser.Serialize(stream, this.debugInfo);
        ser.Serialize(stream, this.stackTraceTable);
        writer.Close();

        stream.Close();
      }
    }
    
    /// <summary>
    /// Sets offline and clears the viewer before reading, so live events cannot mix in. If anything
    /// fails, the error is written out and the viewer stays offline with whatever had been loaded.
    /// contextNode is set directly, and the summary is rebuilt so call-summary links exist again.
    /// Allocation call contexts are not in the file.
    /// </summary>
    [CommandInfo]
    public void OpenSelf(string filename)  
    {
      using(new WaitCursor())
      {
        FileStream stream = null;
        try
        {
          stream = File.OpenRead(filename);
          BinaryReader reader = new BinaryReader(stream);
          BinaryFormatter ser = new BinaryFormatter();
          // The binder is given the assemblies of these types to resolve the saved types.
          ser.Binder = new SavedTypesBinder(typeof(CallTreeViewer).Assembly, typeof(DisplayNode).Assembly, typeof(ClassInfo).Assembly, Main.debugInfo.GetType().Assembly);

          bOffline = true;
          Clear();

          string versionMsg = ser.Deserialize(stream) as string;
          if(versionMsg != "Version 2")
            throw new Exception("Invalid file version");

          if(reader.ReadBoolean())
          {
            this.contextNode = this.curCallNode_App = CallNode_App.FastDeserializeTree(reader, 2);
          }

          this.checkpoints = (Stack <MyHeaps>) ser.Deserialize(stream);

          debugInfo = (IDebugInfo) ser.Deserialize(stream);

          stackTraceTable = (Dictionary<uint, StackTrace>) ser.Deserialize(stream);
          if(stream != null) stream.Close();

          this.Text = "File: " + filename;

          if(curCallNode_App != null)
          {
            curCallNode_App.Collapse();
            treeView.AddTop(curCallNode_App);
            SetSummaryContext(curCallNode_App);
          }

          nativeHeapView.Clear();
          foreach(MyHeaps mh in checkpoints)
          {
            nativeHeapView.AddTop(mh);
          }

          foreach(StackTrace trace in stackTraceTable.Values)
          {
            nativeStackTraceView.AddTop(trace);
          }
        }
        catch(Exception e)
        {
          Main.commander.WriteErrorLine("Failure in reading file: " + e.Message);
        }
        finally
        {
          if(stream != null) stream.Close();
        }
      }
    }

    /// <summary>
    /// If the saved summary width exceeds the window, the panel is cut to half the client width.
    /// </summary>
    protected override void OnShown(EventArgs e)
    {
      if(this.summaryPanel.Width > this.ClientSize.Width)
      {
        this.summaryPanel.Width = (int) (.5 * this.ClientSize.Width);
      }
      base.OnShown (e);
    }
  }
}
