/*
 * Builds snapshots of managed heap objects from trace events and shows them in a tree with object,
 * type, root and reference counts, plus side panes for referencers, referencees and paths to root.
 * UpdateDo walks a range of events. A Snapshot event starts a new Snapshot chained to the previous
 * one, and the object- and root-reference events after it fill the current one; UpdateEnd then
 * stores the group deltas and refreshes. Each Snapshot groups its objects under per-class
 * counters, split into boxed value types and reference types, and its delta columns subtract the
 * previous snapshot's figures. Clicking an object fills the detail panes, and double-clicking in
 * them jumps to that object. The current snapshot chain can be saved and reopened with binary
 * serialization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using DrariRio.Types;
using DrariRio.Util;

namespace DrariRio.Viewers {
  /// <summary>
  /// Viewer that support Managed snapshots for memory profiling.
  /// </summary>
  [CommandInfo ("Viewer.ClrObjSnapshot")]
  public class AllocationSnapshot: Form, ITraceViewer {
   /// <summary>
   /// Supplies the form caption set in the constructor.
   /// </summary>
   public static string GetDescriptiveName() {
      return "ClrObjSnapshot";
    }

    #region CLR Reference Data

    /// <summary>
    /// One captured heap state and a row in the main tree. Its value columns follow the
    /// constructor's column order: 1 objects, 2 delta objects, 3 types, 4 delta types, 5 root
    /// objects, 6 references. Its children are the two group nodes, which hold the per-class
    /// counters.
    /// </summary>
    [Serializable]
    private class Snapshot: DisplayNodeXX {
      /// <summary>
      /// Taken from the event's data_0 and shown one-based.
      /// </summary>
      public uint id;
      public Snapshot prevSnapshot;
      /// <summary>
      /// A FILETIME value, formatted with DateTime.FromFileTime.
      /// </summary>
      public long time;
      public ArrayList rootReferences = new ArrayList();
      /// <summary>
      /// Maps a class id to its ClassCounter.
      /// </summary>
      public IntegerHashtable classTable = new IntegerHashtable();
      /// <summary>
      /// Maps an object id to true; IsRoot only checks whether the key is present.
      /// </summary>
      public IntegerHashtable rootTable = new IntegerHashtable();
      /// <summary>
      /// Maps a ClrObj to its cached list of referencers, filled lazily by GetReferencers.
      /// </summary>
      public Hashtable objectReferencesTable = new Hashtable();
      public ArrayList objectList = new ArrayList();
      /// <summary>
      /// Group nodes with seven slots indexed by the same column numbers, so slot 1 holds objects,
      /// 3 types and 6 references.
      /// </summary>
      IntegersDisplayNode valTypes = new IntegersDisplayNode (" boxed values types", 7);
      IntegersDisplayNode refTypes = new IntegersDisplayNode (" reference types", 7);

      /// <summary>
      /// Seeds classTable with zero-count counters for every class that had objects in the previous
      /// snapshot. A class that has since vanished therefore still shows a row with count 0 and a
      /// type delta of -1. Counters that were already at zero are not carried forward, so an empty
      /// class disappears after one more snapshot.
      /// </summary>
      public Snapshot (Snapshot prevSnapshot, uint id, long time) {
        this.id = id;
        this.time = time;
        if (prevSnapshot != null) {
          this.prevSnapshot = prevSnapshot;
          foreach (ClassCounter cc in prevSnapshot.classTable.Values) {
            if (cc.count > 0) {
              ClassCounter ccc = new ClassCounter (cc.classId, this);
              classTable[cc.classId] = ccc;
              if (cc.classInfo.bValueType)
                valTypes.AddChild (ccc);
              else
                refTypes.AddChild (ccc);
            }
          }
        }
        AddChild (valTypes);
        AddChild (refTypes);
      }

      /// <summary>
      /// Called once per object event. The referenced ids at pObjectRefId are copied into the
      /// ClrObj, so the buffer only has to last for this call.
      /// </summary>
      unsafe public void AddClrObj (uint objectId, uint classId, int cObjectRefs, uint* pObjectRefId) {
        ClassCounter classCounter = classTable[classId] as ClassCounter;
        if (classCounter == null) {
          classTable[classId] = classCounter = new ClassCounter (classId, this);
          if (classCounter.classInfo.bValueType)
            valTypes.AddChild (classCounter);
          else
            refTypes.AddChild (classCounter);
        }
        classCounter.cObjectRefs += cObjectRefs;

        ClrObj clrObj = new ClrObj (classCounter, objectId, cObjectRefs, pObjectRefId);
        objectList.Add (clrObj);

        // Slot 1 counts the group's objects and slot 6 its references. Slot 3 counts the group's
        // classes and rises only when a class's count goes from 0 to 1, which also covers seeded
        // counters.
        IntegersDisplayNode node = classCounter.classInfo.bValueType ? valTypes : refTypes;
        node.values[1]++;
        node.values[6] += cObjectRefs;
        classCounter.count++;
        if (classCounter.count == 1)
          node.values[3]++;

        // The group's share of all objects added so far. For example, 30 boxed values among 120
        // objects gives 0.25. Only the group receiving this object is recomputed.
        node.imageFractionalValue = (double)node.values[1] / objectList.Count;
      }
      /// <summary>
      /// Adds each listed id as a root; a repeated id just overwrites the same key, and several
      /// calls accumulate.
      /// </summary>
      unsafe public void AddRootReferences (uint cRoots, uint* objectIds) {
        for (uint i = 0; i < cRoots; i++) {
          rootTable[objectIds[i]] = true;
        }
      }
      /// <summary>
      /// The first request for o scans every object's reference list, costing objects times
      /// references. The result is cached per object, so FindPathsToRoot and ClrObj.GetReferencers
      /// reuse it afterwards.
      /// </summary>
      public IList GetReferencers (ClrObj o) {
        ArrayList referencers = objectReferencesTable[o] as ArrayList;
        if (referencers == null) {
          objectReferencesTable[o] = referencers = new ArrayList();
          
          foreach (ClrObj ocr in objectList) {
            if (ocr.HasReference (o))
              referencers.Add (ocr);
          }
        }
        return referencers;
      }
      public override string GetColumnText (int col, object context) {
        switch (col) {
        // For example, id 0 is shown as "Snapshot-1" followed by the time in universal full
        // date/time format.
        case 0: return String.Format ("Snapshot-{0} at {1}", 1 + this.id, DateTime.FromFileTime (this.time).ToString ("U"));
        case 7: return "";
        default: return base.GetColumnText (col, context);
        }
      }
      public override long GetValue (int col) {
        switch (col) {
        case 1: return objectList.Count;
        case 3: return valTypes.values[3] + refTypes.values[3];
        case 2:
        // Columns 2 and 4 subtract the previous snapshot's columns 1 and 3 from this one's: 500
        // objects now against 420 before gives 80. With no previous snapshot the delta equals the
        // total.
        case 4: return GetValue (col - 1) - (prevSnapshot == null ? 0 : prevSnapshot.GetValue (col - 1));
        case 5: return rootTable.Count;
        case 6: return valTypes.values[6] + refTypes.values[6];
        default: return 0;
        }
      }
      public override bool HasValue (int col) {
        switch (col) {
        case 1:
        case 2:
        case 3:
        case 4:
        case 5:
        case 6: return true;
        default: return false;
        }
      }
      /// <summary>
      /// Copies the same deltas into the group nodes, reading the previous snapshot's group slots.
      /// Without a previous snapshot the delta slots stay at zero, and the root count is stored
      /// only on the reference group. Setting bDirty lets RefreshDirty redraw the row.
      /// </summary>
      public void UpdateEnd() {
        if (prevSnapshot != null) {
          valTypes.values[2] = valTypes.values[1] - prevSnapshot.valTypes.values[1];
          valTypes.values[4] = valTypes.values[3] - prevSnapshot.valTypes.values[3];
          refTypes.values[2] = refTypes.values[1] - prevSnapshot.refTypes.values[1];
          refTypes.values[4] = refTypes.values[3] - prevSnapshot.refTypes.values[3];
          refTypes.values[5] = (int)rootTable.Count;
        }
        bDirty = true;
      }

      /// <summary>
      /// Wraps a ClrObj for the detail panes. Its two columns show the object's description (column
      /// 0) and its hex id (column 7), and the double-click handlers unwrap clrObj to find the
      /// object in the main tree.
      /// </summary>
      [Serializable]
      public class ClrObjProxy: DisplayNode {
          public ClrObj clrObj;
          public ClrObjProxy (ClrObj clrObj) {
            this.clrObj = clrObj;
          }
          public override string GetColumnText (int col, object context) {
            switch (col) {
              case 0:  return clrObj.GetColumnText(0, context);
              case 1:  return clrObj.GetColumnText(7, context);
              default: return "";
            }
          }
      }

      /// <summary>
      /// One element of a path to root; depth records the path's length at the moment the element
      /// was added.
      /// </summary>
      [Serializable]
      public class ClrObjPathProxy: ClrObjProxy {
        int depth;
        public ClrObjPathProxy (ClrObj aClrObj, int depth): base (aClrObj) {
          this.depth = depth;
        }
        public override string GetColumnText (int col, object context) {
          return base.GetColumnText (col, context);
        }
      }

      /// <summary>
      /// One object in a snapshot. Its parent in the tree is its class counter, and it keeps its
      /// own copy of the ids it references.
      /// </summary>
      [Serializable]
      public class ClrObj: DisplayNode {
        public ClassCounter classCounter;
        /// <summary>
        /// Stays unknown until IsRoot first looks the object up, then caches the answer.
        /// </summary>
        public TriState isRoot;
        /// <summary>
        /// Marks the object as being on the current search path during FindPathsToRoot, which stops
        /// cycles; it is cleared on the way out.
        /// </summary>
        public bool bIsReferenced;
        public uint objectId;
        public int cObjectRefs;
        public uint[] objectRefIds;
        /// <summary>
        /// Caches for the detail panes, each built on first use.
        /// </summary>
        ClrObjProxy[] referencees;
        ClrObjProxy[] referencers;
        PathToRoot[] pathsToRoot;

        public override DisplayNode GetParent() {
          return classCounter;
        }
        unsafe public ClrObj (ClassCounter classCounter, uint objectId, int cObjectRefs, uint *pObjectRefId) {
          this.classCounter = classCounter;
          this.objectId = objectId;
          this.cObjectRefs = cObjectRefs;
          // With zero or negative counts objectRefIds stays null. HasReference and GetReferencees
          // loop only while i is below cObjectRefs, so they never read it.
          if (cObjectRefs > 0) {
            objectRefIds = new uint[cObjectRefs];
            // Pins the new array while the raw pointer copy writes into it.
            fixed (uint* pdest = objectRefIds) {
              uint* psrc = pObjectRefId;
              for (uint i = 0; i < cObjectRefs; i++)
                pdest[i] = psrc[i];
            }
          }
        }
        public enum TriState { unknown, falseState, trueState };

        public bool IsRoot() {
          if (isRoot == TriState.unknown) {
            if (classCounter.snapshot.rootTable[objectId] != null)
              isRoot = TriState.trueState;
            else
              isRoot = TriState.falseState;
          }
          return isRoot == TriState.trueState;
        }

        /// <summary>
        /// Depth-limited search backwards through referencers. A path is recorded only when a root
        /// is reached exactly at targetDepth, as a new list holding that root. As the recursion
        /// unwinds, each frame appends itself to every path added beneath it, so paths run from the
        /// root to the start object. For example, start A at depth 1, referenced by B, referenced
        /// by root R with target 3: R records [R], B makes it [R,B] and A makes it [R,B,A].
        /// </summary>
        public void FindPathsToRoot (BusyDialog busyDialog, ref ArrayList paths, int curDepth, int targetDepth, ref int stops, ref int calls) {
          ++calls;
          // Cancelling throws, and GetPathsToRoot catches it. The finally blocks still run on the
          // way out, so paths already found get their remaining objects appended.
          if (busyDialog.IsUpdateTime()) {
            string s = String.Format ("Paths found:{0}, nodes visited:{1}, depth:{2}", paths.Count, calls.ToString ("N0"), curDepth);
            busyDialog.Update (s);
            if (busyDialog.IsCancelled())
              throw new Exception ("Canceled by user");
          }

          // A root ends the branch. A root met at a shallower depth was already recorded by an
          // earlier, smaller pass. A root that already heads a path is skipped, so each root
          // starts at most one path, and that path is the shortest one found. If the start object
          // is itself a root, the first pass records a one-object path.
          if (IsRoot()) {
            if (curDepth == targetDepth) {
              foreach (ArrayList path in paths) {
                if ((path[0] as ClrObjPathProxy).clrObj == this)
                  return; // existing path
              }
              ArrayList newPath = new ArrayList();
              newPath.Add (new ClrObjPathProxy (this, 0));
              paths.Add (newPath);
            }
            return;
          }

          if (bIsReferenced)
            return; // in the middle of visiting the same node (in the path that got us here)

          // Branches cut by the depth limit are counted in stops.
          if (curDepth >= targetDepth) {
            ++stops;
            return;
          }

          bIsReferenced = true;

          // Remembers how many paths existed before this frame, so that only paths found beneath
          // it get this object appended.
          int pathsCount = paths.Count;
          try {
            IList referencers = classCounter.snapshot.GetReferencers (this);
            if (referencers.Count > 0) {
              foreach (ClrObj ocr in referencers)
                ocr.FindPathsToRoot (busyDialog, ref paths, 1 + curDepth, targetDepth, ref stops, ref calls);
            }
          } finally {
            bIsReferenced = false;
            for (int j = pathsCount; j < paths.Count; ++j) {
              ArrayList path = paths[j] as ArrayList;
              path.Add (new ClrObjPathProxy (this, path.Count));
            }
          }
        }

        /// <summary>
        /// Compares ids one by one over this object's own reference list.
        /// </summary>
        public bool HasReference (ClrObj o) {
          for (int i = 0; i < cObjectRefs; ++i) {
            if (objectRefIds[i] == o.objectId)
              return true;
          }
          return false;
        }

        /// <summary>
        /// Iterative deepening: passes with target depths 1 up to maxDepth - 1, each searching
        /// again from scratch while paths accumulate. It stops after the first pass that yields
        /// more than minPaths paths. With the defaults of 100 and 40, at most 39 passes run. Any
        /// exception ends the search with the paths found so far. The result is cached, even after
        /// a cancellation.
        /// </summary>
        public IList GetPathsToRoot (int minPaths, int maxDepth) {
          if (pathsToRoot == null) {
            int stops = 0;
            int calls = 0;
            BusyDialog busyDialog = new BusyDialog ("Finding paths to root...");
            ArrayList paths = new ArrayList();
            try {
              for (int targetDepth = 1; targetDepth < maxDepth; ++targetDepth) {
                FindPathsToRoot (busyDialog, ref paths, 1, targetDepth, ref stops, ref calls);
                if (paths.Count > minPaths)
                  break;
              }
            } catch {}
            finally {
              pathsToRoot = new PathToRoot[paths.Count];
              for (int i = 0; i < paths.Count; ++i)
                pathsToRoot[i] = new PathToRoot (paths[i] as IList);
              busyDialog.Close();
            }
          }
          return pathsToRoot;
        }
        /// <summary>
        /// Wraps each referencer in a proxy once and caches the array.
        /// </summary>
        public IList GetReferencers() {
          if (referencers == null) {
            IList l = classCounter.snapshot.GetReferencers (this);
            referencers = new ClrObjProxy[l.Count];
            for (int i = 0; i < referencers.Length; ++i)
              referencers[i] = new ClrObjProxy (l[i] as ClrObj);
          }
          return referencers;
        }
        /// <summary>
        /// Resolves each referenced id by a linear search of the snapshot's objects; an id with no
        /// matching object leaves that slot null.
        /// </summary>
        public IList GetReferencees() {
          if (referencees == null) {
            referencees = new ClrObjProxy[cObjectRefs];
            for (int i = 0; i < cObjectRefs; ++i) {
              foreach (ClrObj o in classCounter.snapshot.objectList) {
                if (o.objectId == objectRefIds[i]) {
                  referencees[i] = new ClrObjProxy (o);
                  break;
                }
              }
            }
          }
          return referencees;
        }

        /// <summary>
        /// A tree node for one path. Its label names the root, which is path[0], and its children
        /// are the path's elements from the root onward.
        /// </summary>
        [Serializable]
        class PathToRoot: DisplayNode {
          IList path;
          public PathToRoot (IList path) {
            this.path = path;
          }
          public override string GetColumnText (int col, object context) {
            switch (col) {
            // For example: "Path of 3 objects to a Foo root".
            case 0:  return String.Format ("Path of {0} objects to {1} root", path.Count, (path[0] as DisplayNode).GetColumnText (0, context));
            default: return "";
            }
          }
          public override IEnumerator GetEnumerator() {
            return path.GetEnumerator();
          }
        }

        /// <summary>
        /// Columns 2 and 4 are blank because deltas apply only to snapshots and classes. Column 7
        /// shows the id in hex, so 8000 appears as 0x1f40.
        /// </summary>
        public override string GetColumnText (int col, object context) {
          switch (col) {
          case 0:  return "a " + Main.debugInfo.GetClassInfo (classCounter.classId).name;
          case 2:
          case 4:  return "";
          case 6:  return GetValue(col).ToString();
          case 7:  return String.Format ("0x{0}", objectId.ToString ("x"));
          default: return base.GetColumnText (col, context);
          }
        }
        public override long GetValue (int col) {
          switch (col) {
          // Each object counts as 1 in the objects column; column 5 is 1 for a root.
          case 1: return 1;
          case 5: return IsRoot() ? 1 : 0;
          case 6: return cObjectRefs;
          case 7: return objectId;
          default: return 0;
          }
        }
        public override bool HasValue (int col) {
          switch(col){
            case 0:
            case 8:
              return false;

            default:
              return true;
          }
        }
      }

      /// <summary>
      /// Per-class node under a group node; its children are the snapshot's objects of that class.
      /// </summary>
      [Serializable]
      public class ClassCounter: DisplayNodeXX {
        public uint classId;
        public Types.ClassInfo classInfo;
        public uint count;
        public int cObjectRefs;
        public Snapshot snapshot;
        ArrayList classObjectList;
        /// <summary>
        /// -1 means the root count has not been computed yet.
        /// </summary>
        int rootCount = -1;

        public ClassCounter (uint classId, Snapshot snapshot) {
          this.snapshot = snapshot;
          this.classId = classId;
          this.classInfo = Main.debugInfo.GetClassInfo (classId);
        }

        /// <summary>
        /// Counts root objects of this class once and caches the total.
        /// </summary>
        public long GetRootCount() {
          if (rootCount == -1) {
            rootCount = 0;
            foreach (ClrObj clrObj in GetClassObjectList()) {
              if (clrObj.IsRoot())
                ++rootCount;
            }
          }
          return rootCount;
        }

        public override string GetColumnText (int col, object context) {
          switch (col) {
            case 0:  return "type " + classInfo.name;
            case 7:  return "";
            case 8:  return classInfo.bValueType ? "boxed value" : "reference";
            default: return base.GetColumnText (col, context);
          }
        }
        public override long GetValue (int col) {
          // Shifted by one, so each case label is the column number minus 1. Case 1 gives the
          // object delta against the same class's counter in the previous snapshot: 12 now against
          // 15 gives -3. Case 3 gives the type delta: +1 for a class new or refilled, -1 for a
          // class now empty after having objects, otherwise 0.
          switch (col - 1) {
          case 0: return count;
          case 1: {
              if (snapshot.prevSnapshot == null)
                return count;
              ClassCounter prevCounter = snapshot.prevSnapshot.classTable[classId] as ClassCounter;
              return (long)count - (prevCounter == null ? 0 : prevCounter.count);
            }
          case 2: return count == 0 ? 0 : 1;
          case 3: {
              if (snapshot.prevSnapshot == null)
                return count == 0 ? 0 : 1;
              ClassCounter prevCounter = snapshot.prevSnapshot.classTable[classId] as ClassCounter;
              if (prevCounter == null)
                return count == 0 ? 0 : 1;
              if (prevCounter.count == 0)
                return count == 0 ? 0 : 1;
              return count == 0 ? -1 : 0;
            }
          case 4: return GetRootCount();
          case 5: return cObjectRefs;
          default: return 0;
          }
        }
        public override bool HasValue (int col) {
          switch(col){
            case 0:
            case 8:
              return false;
            
            default:
              return true;
          }
        }
        /// <summary>
        /// The class's share of its group's objects, by dividing this class's object count by the
        /// group's column-1 value. For example, 40 of 160 reference objects gives 0.25.
        /// </summary>
        public override double GetImageFractionalValue() {
          if (classInfo.bValueType)
            return (double)GetValue (1) / (double)snapshot.valTypes.GetValue(1);
          else
            return (double)GetValue (1) / (double)snapshot.refTypes.GetValue(1);
        }

        /// <summary>
        /// Built on first use by scanning all of the snapshot's objects for this class id, then
        /// cached.
        /// </summary>
        private ArrayList GetClassObjectList() {
          if (classObjectList == null) {
            classObjectList = new ArrayList();
            foreach (ClrObj o in snapshot.objectList) {
              if (o.classCounter.classId == classId)
                classObjectList.Add (o);
            }
          }
          return classObjectList;
        }
        public override IEnumerator GetEnumerator() {
          return GetClassObjectList().GetEnumerator();
        }
        /// <summary>
        /// Reporting a child lets the node expand before its object list is built.
        /// </summary>
        public override bool HasChild() {
          return true;
        }
      }
    }

    #endregion

    #region ITraceViewer

    ITraceViewerFactory factory;

    /// <summary>
    /// The column order fixes the column numbers used by every GetValue and GetColumnText: 0
    /// Description through 7 ObjectID. A single click fills the detail panes, and double clicks in
    /// those panes navigate back to the main tree.
    /// </summary>
    public AllocationSnapshot (ITraceViewerFactory factory, ICommander ic) {
      commander = ic;

      mainView = new FastTreeView ("SnapshotMain", commander);
      mainView.Parent = this;
      mainView.Dock = DockStyle.Fill;
      mainView.Visible = true;
      mainView.CreateColumn ("Description", 250, FastTreeView.TEXT);
      mainView.CreateColumn ("Objects", 75, FastTreeView.TEXT_R);
      mainView.CreateColumn ("± objects", 85, FastTreeView.TEXT_R);
      mainView.CreateColumn ("Types", 75, FastTreeView.TEXT_R);
      mainView.CreateColumn ("± types", 85, FastTreeView.TEXT_R);
      mainView.CreateColumn ("Root objects", 85, FastTreeView.TEXT_R);
      mainView.CreateColumn ("References", 85, FastTreeView.TEXT_R);
      mainView.CreateColumn ("ObjectID", 85, FastTreeView.TEXT_R);
      mainView.clkCallback += new ActionCallback (OnDetails);

      splitter = new Splitter();
      splitter.Parent = this;
      splitter.Dock = DockStyle.Right;
      details = new TabControl();
      details.Parent = this;
      details.Alignment = TabAlignment.Bottom;
      details.Width = 200;
      details.Dock = DockStyle.Right;

      {
        TabPage page = new TabPage ("Referencers--Referencees");
        referenceView = new ReferenceView (commander);
        referenceView.Dock = DockStyle.Fill;
        page.Controls.Add (referenceView);
        details.TabPages.Add (page);
      }

      {
        TabPage page = new TabPage ("Path to Root");
        pathToRootView = new FastTreeView ("SnapshotPathToRoot", commander);
        pathToRootView.Dock = DockStyle.Fill;
        pathToRootView.CreateColumn ("Object", 200, FastTreeView.TEXT);
        pathToRootView.CreateColumn ("ObjectID", 75, FastTreeView.TEXT_R);
        pathToRootView.bEnableSort = false;
        page.Controls.Add (pathToRootView);
        details.TabPages.Add (page);
      }
      referenceView.referencers.dblclkCallback += new ActionCallback (OnReferencersDblclk);
      referenceView.referencees.dblclkCallback += new ActionCallback (OnReferenceesDblclk);
      pathToRootView.dblclkCallback += new ActionCallback (OnPathToRootDblclk);


      this.factory = factory;
      Toolbar_Init();
      Text = GetDescriptiveName();

      // Starts with an empty view and no current snapshot.
      Clear();
      commander.AddCommandObject (this);
    }

    protected override void OnClosed (EventArgs e) {
      base.OnClosed (e);
    }

    /// <summary>
    /// Only the Clear button is handled here; the Snapshot button sends its command string instead.
    /// </summary>
    private void toolButtonClick (object sender, System.EventArgs e) {
      ToolStripItem button = (ToolStripItem)sender;

      switch (button.Text) {
        case "Clear": Clear(); break;
      }
    }

    public void Toolbar_Init() {
      Main.commander.AddCommandObject (myToolStrip);
      this.Controls.Add (myToolStrip);

      myToolStrip.AddButton ("Snapshot", "Pipe.Transact Clr.SnapshotObjects", "Take snapshot of Managed Objects");

      ToolStripButton clearButton = new ToolStripButton ("Clear");
      clearButton.Click += new EventHandler (toolButtonClick);
      clearButton.ToolTipText = "Clear the viewer of profile data";
      myToolStrip.Items.Add (clearButton);
    }

    /// <summary>
    /// Rows for snapshots and class counters fail the cast and give null, which just clears the
    /// detail panes.
    /// </summary>
    private void OnDetails (int row, Point pt) {
      Snapshot.ClrObj clrObj = mainView.displayList[row] as AllocationSnapshot.Snapshot.ClrObj;
      using (WaitCursor w = new WaitCursor())
        OnDetails (clrObj);
    }
    /// <summary>
    /// Path search defaults, changed by PathsToRootSearchOptions.
    /// </summary>
    int minPathsToRoot = 100;
    int maxPathToRootDepth = 40;

    /// <summary>
    /// Clears all three panes before filling them, so a null object leaves them empty. The path
    /// search can take a while and shows its own busy dialog.
    /// </summary>
    private void OnDetails (Snapshot.ClrObj clrObj) {
      referenceView.referencers.Clear();
      referenceView.referencees.Clear();
      pathToRootView.Clear();
      if (clrObj != null) {
        foreach (DisplayNode n in clrObj.GetReferencers()) {
          referenceView.referencers.AddTop (n);
        }
        foreach (DisplayNode n in clrObj.GetReferencees()) {
          referenceView.referencees.AddTop (n);
        }
        foreach (DisplayNode n in clrObj.GetPathsToRoot (minPathsToRoot, maxPathToRootDepth)) {
          pathToRootView.AddTop (n);
        }
      }
    }

    /// <summary>
    /// Referencers sit in a 75-pixel strip at the top above a splitter, and referencees fill the
    /// rest.
    /// </summary>
    public class ReferenceView: Control {
      public FastTreeView referencers;
      public FastTreeView referencees;
      public ReferenceView (ICommander commander) {
        referencees = new FastTreeView("SnapshotReferencees", commander);
        referencees.Parent = this;
        referencees.Dock = DockStyle.Fill;
        referencees.CreateColumn ("Referencee objects", 175, FastTreeView.TEXT);
        referencees.CreateColumn ("ObjectID", 75, FastTreeView.TEXT_R);

        Splitter splitter = new Splitter();
        splitter.Parent = this;
        splitter.Dock = DockStyle.Top;

        referencers = new FastTreeView("SnapshotReferencers", commander);
        referencers.Parent = this;
        referencers.Dock = DockStyle.Top;
        referencers.Height = 75;
        referencers.CreateColumn ("Referencer objects", 175, FastTreeView.TEXT);
        referencers.CreateColumn ("ObjectID", 75, FastTreeView.TEXT_R);
      }
    }

    /// <summary>
    /// Expands the main tree down to the object, selects its row and refreshes the detail panes.
    /// </summary>
    private void ShowClrObj (Snapshot.ClrObj clrObj) {
      if (clrObj != null) {
        clrObj.EnsureDisplayed (mainView);
        mainView.SelectItem (clrObj.displayRow);
        OnDetails (clrObj);
      }
    }

    private void OnReferencersDblclk (int row, Point pt) {
      Snapshot.ClrObjProxy clrObjProxy = referenceView.referencers.displayList[row] as Snapshot.ClrObjProxy;
      ShowClrObj (clrObjProxy.clrObj);
    }
    private void OnReferenceesDblclk (int row, Point pt) {
      Snapshot.ClrObjProxy clrObjProxy = referenceView.referencees.displayList[row] as Snapshot.ClrObjProxy;
      ShowClrObj (clrObjProxy.clrObj);
    }
    /// <summary>
    /// This view also holds PathToRoot header rows, which are not proxies, so the cast can give
    /// null.
    /// </summary>
    private void OnPathToRootDblclk (int row, Point pt) {
      Snapshot.ClrObjProxy clrObjProxy = pathToRootView.displayList[row] as Snapshot.ClrObjProxy;
      if (clrObjProxy != null)
        ShowClrObj (clrObjProxy.clrObj);
    }
    
    [CommandInfo]
    public void PathsToRootSearchOptions (int minPaths, int maxDepth) {
      minPathsToRoot = minPaths;
      maxPathToRootDepth = maxDepth;
    }

    #endregion

    #region methods for Pipe

    /// <summary>
    /// With no current snapshot, the next Snapshot event starts a new chain without a previous one,
    /// so its deltas equal its totals.
    /// </summary>
    [CommandInfo]
    public void Clear() {
      curSnapshot = null;
      mainView.Clear();
      referenceView.referencers.Clear();
      referenceView.referencees.Clear();
      pathToRootView.Clear();
      StringFormat stringFormat = new StringFormat();
      stringFormat.Trimming = StringTrimming.None;
    }

    void ITraceViewer.UpdateBegin() {
    }
    // A Snapshot event (data_0 its number, time64 its FILETIME) starts a snapshot; the BigData
    // ObjectReferences (objectId, classId, cObjectRefs, refs...) and RootReferences (cRoots,
    // ids...) after it fill it. pLast is the last event, as in CallTreeViewer.
    unsafe void ITraceViewer.UpdateDo (CTraceEvent* pFirst, CTraceEvent* pLast) {
      // Each event takes 1 plus its extra blocks, and when cBlockXtra is 255 the count is in
      // data_0. For example, cBlockXtra 2 advances 3 events.
      for (CTraceEvent* p = pFirst; p <= pLast; p += 1 + (p->cBlockXtra < 255 ? p->cBlockXtra : p->data_0)) {
        if (p->type == TraceEvent.Snapshot) {
          curSnapshot = new Snapshot (curSnapshot, p->data_0, p->time64);
          mainView.AddTop (curSnapshot);
        } else if (p->type == TraceEvent.BigDataHeader) {
          byte eventId;
          uint* pBuf;
          // Unreadable big events and reference events that arrive before any snapshot are counted
          // in cFailure.
          if (!Main.fastBuffer.GetBigEvent (p, &eventId, &pBuf))
            cFailure++;
          else if (eventId == TraceEvent.ObjectReferences || eventId == TraceEvent.RootReferences) {
            if (curSnapshot == null)
              cFailure++;
            else if (eventId == TraceEvent.ObjectReferences)
              curSnapshot.AddClrObj (pBuf[0], pBuf[1], (int)pBuf[2], pBuf + 3);
            else
              curSnapshot.AddRootReferences (pBuf[0], pBuf + 1);
          }
        }
      }
    }
    /// <summary>
    /// Only the current snapshot gets its group deltas stored.
    /// </summary>
    void ITraceViewer.UpdateEnd() {
      if (curSnapshot != null)
        curSnapshot.UpdateEnd();
      mainView.RefreshDirty();
    }

    ITraceViewerFactory ITraceViewer.GetFactory() {
      return factory;
    }

    bool ITraceViewer.CanFileSelf() {
      return true;
    }

    /// <summary>
    /// Serializes curSnapshot, and through prevSnapshot every earlier snapshot in the chain.
    /// </summary>
    [CommandInfo]
    public void SaveSelf (string filename) {
      using (Stream stream = File.Create (filename)) {
        BinaryFormatter bf = new BinaryFormatter();
        bf.Serialize (stream, curSnapshot);
        stream.Close();
      }
    }

    /// <summary>
    /// Deserializes a snapshot with a binder built from the assemblies of this viewer, DisplayNode
    /// and ClassInfo. The loaded snapshot becomes the current one, so later Snapshot events chain
    /// onto it. Errors go to the trace and the command window, and the stream is closed either way.
    /// </summary>
    [CommandInfo]
    public void OpenSelf (string filename) {
      Stream stream = null;
      try {
        BinaryFormatter bf = new BinaryFormatter();
        bf.Binder = new SavedTypesBinder (typeof (AllocationSnapshot).Assembly, typeof (DisplayNode).Assembly, typeof (ClassInfo).Assembly);
        stream = File.OpenRead (filename);
        curSnapshot = (Snapshot)bf.Deserialize (stream);
        Text = "Call tree: " + filename;
        if (curSnapshot != null)
          mainView.AddTop (curSnapshot);
      } catch (Exception e) {
        Trace.WriteLine (e);
        commander.WriteErrorLine ("Failure in reading file: " + e.Message);
      }
      if (stream != null)
        stream.Close();
    }

    #endregion

    /// <summary>
    /// Searching has no effect in this viewer.
    /// </summary>
    void ITraceViewer.Search (string s) { }

    string ITraceViewer.SearchTooltip() {
      return null;
    }


    #region Instance variables

      Splitter splitter;
    TabControl details;
    FastTreeView mainView;
    FastTreeView pathToRootView;
    ReferenceView referenceView;
    /// <summary>
    /// Head of the snapshot chain; each new Snapshot links back to it.
    /// </summary>
    Snapshot curSnapshot;
    /// <summary>
    /// Counts events that could not be read or arrived with no snapshot to fill.
    /// </summary>
    uint cFailure;

    public MyToolStrip myToolStrip = new MyToolStrip ("Viewer.ClrObjSnapshot.ToolStrip");
    ICommander commander;

    #endregion
  }
}
