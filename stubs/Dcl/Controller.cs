// Stand-in for the robot controller (a device these machines lack): an in-memory controller that
// holds tasks, modules, routines and data. Written from the library's callers; see README.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Dcl
{
    public static class DclBase
    {
        public static string ControllerUrl { get { return "/localhost"; } }
    }

    public enum MastershipResource { Rapid, RapidPrgm, MotionRuntime }

    public enum ReturnCodeRobAPI
    {
        AlreadyExists = -1073445887,
        CouldNotConvertData = -1073445886,
        InvalidValue = -1073445885,
        OperationDenied = -1073445884,
    }

    public static class DclConsole
    {
        public static void WriteLine(string text) { Trace.WriteLine(text); }
    }

    public class Controller : IDisposable
    {
        internal const int CantRequestMasterError = -1073445862;

        public enum OperatingModeType { Auto, ManualReduceSpeed, ManualFullSpeed }

        public OperatingModeType OperatingMode { get { return VirtualController.OperatingMode; } }

        /// <summary>
        /// RequestMaster grants nothing and keeps no state in this stub. It throws only while
        /// VirtualController.MastershipHeldElsewhere is set, so a test raises the failure through
        /// that flag. A real controller instead arbitrates mastership of the resource between its
        /// connected clients.
        /// </summary>
        public void RequestMaster(MastershipResource resource)
        {
            if (VirtualController.MastershipHeldElsewhere)
                throw new GeneralException("Mastership of " + resource + " is held by another client", CantRequestMasterError);
        }

        /// <summary>
        /// Nothing is held after RequestMaster here, so ReleaseMaster has nothing to undo. A real
        /// controller keeps mastership with the client until it is released.
        /// </summary>
        public void ReleaseMaster(MastershipResource resource) { }

        public void Dispose() { }
    }

    /// <summary>
    /// Seeds and steers the stand-in controller, for the example and the tests.
    /// </summary>
    public static class VirtualController
    {
        internal static Sym Root = new Sym("RAPID", SymbolType.None, null);

        public static ExecutionStatus Execution { get; set; }
        public static Controller.OperatingModeType OperatingMode { get; set; }
        public static bool MastershipHeldElsewhere { get; set; }
        public static string[] MechanicalUnits { get; set; }
        /// <summary>The robot's current position, a robtarget literal that ModPos stores.</summary>
        public static string RobotPosition { get; set; }

        static VirtualController() { Reset(); }

        public static void Reset()
        {
            Root = new Sym("RAPID", SymbolType.None, null);
            Execution = ExecutionStatus.Stopped;
            OperatingMode = Controller.OperatingModeType.ManualReduceSpeed;
            MastershipHeldElsewhere = false;
            MechanicalUnits = new string[0];
            RobotPosition = "[[0,0,0],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]";
        }

        public static void AddTask(string name, bool motion)
        {
            Root.Add(new Sym(name, SymbolType.None, Root) { Motion = motion });
        }

        public static void AddModule(string task, string name, ModuleType type = ModuleType.TaskModule,
            bool readOnly = false, bool viewOnly = false, bool noView = false, bool encoded = false)
        {
            Sym parent = Find("RAPID/" + task);
            parent.Add(new Sym(name, SymbolType.Module, parent)
            {
                ModuleType = type, ReadOnly = readOnly, ViewOnly = viewOnly, NoView = noView, Encoded = encoded
            });
        }

        public static void AddRoutine(string task, string module, string name)
        {
            Sym parent = Find("RAPID/" + task + "/" + module);
            parent.Add(new Sym(name, SymbolType.Procedure, parent));
        }

        /// <summary>
        /// Declares data in a module or routine ("T_ROB1/Module1[/Routine]"), replacing a symbol of
        /// the same name there.
        /// </summary>
        public static void AddData(string parentPath, SymbolType kind, string type, string name, string value = "",
            int[] dimensions = null, bool local = false, bool shared = false)
        {
            using (RapidData data = dimensions == null
                ? new RapidData(type, "RAPID/" + parentPath)
                : new RapidArrayData(type, "RAPID/" + parentPath, dimensions))
            {
                data.Name = name;
                data.SymbolType = kind;
                data.Local = local;
                data.Shared = shared;
                data.Declare(value, true);
            }
        }

        internal static Sym Find(string url)
        {
            int[] index;
            Sym sym = Resolve(url, out index);
            if (sym == null)
                throw new GeneralException("No symbol at " + url, (int)ReturnCodeRobAPI.InvalidValue);
            return sym;
        }

        /// <summary>
        /// Resolves a URL from its RAPID segment on; a trailing "{i,j}" is returned as index.
        /// </summary>
        internal static Sym Resolve(string url, out int[] index)
        {
            index = null;
            string[] path = PathOf(url);
            if (path == null)
                return null;
            if (path.Length > 0)
            {
                string last = path[path.Length - 1];
                int brace = last.IndexOf('{');
                if (brace >= 0)
                {
                    index = last.Substring(brace + 1).TrimEnd('}').Split(',').Select(int.Parse).ToArray();
                    path[path.Length - 1] = last.Substring(0, brace);
                }
            }
            Sym sym = Root;
            foreach (string name in path)
            {
                sym = sym.Child(name);
                if (sym == null)
                    return null;
            }
            return sym;
        }

        /// <summary>The segments after "RAPID", or null when the URL has no RAPID segment.</summary>
        internal static string[] PathOf(string url)
        {
            string[] segments = (url ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            int start = Array.IndexOf(segments, "RAPID");
            return start < 0 ? null : segments.Skip(start + 1).ToArray();
        }

        /// <summary>The relative form "RAPID/..." of a URL, or empty when it names nothing in RAPID.</summary>
        internal static string Relative(string url)
        {
            string[] path = PathOf(url);
            return path == null ? string.Empty : string.Join("/", new[] { "RAPID" }.Concat(path));
        }

        internal static string Complete(string relativeUrl)
        {
            return DclBase.ControllerUrl + "/" + relativeUrl;
        }
    }

    /// <summary>A node of the stand-in's RAPID tree: a task, module, routine or datum.</summary>
    internal class Sym
    {
        public string Name;
        public SymbolType Kind;
        public Sym Parent;
        public List<Sym> Children = new List<Sym>();
        public bool Motion;
        public ModuleType ModuleType;
        public bool ReadOnly, ViewOnly, NoView, Encoded, SyncPersStatus = true;
        public string TypeName;
        public int[] Dimensions = new int[0];
        public bool Local, Shared;
        public string[] Current, Declared;

        public Sym(string name, SymbolType kind, Sym parent)
        {
            Name = name;
            Kind = kind;
            Parent = parent;
        }

        public string Url { get { return Parent == null ? Name : Parent.Url + "/" + Name; } }

        public bool IsData { get { return TypeName != null; } }

        public Sym Module
        {
            get
            {
                Sym sym = this;
                while (sym != null && sym.Kind != SymbolType.Module)
                    sym = sym.Parent;
                return sym;
            }
        }

        public Sym Child(string name)
        {
            return Children.Find(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public void Add(Sym child)
        {
            Sym old = Child(child.Name);
            if (old != null)
                old.Remove();
            child.Parent = this;
            Children.Add(child);
        }

        /// <summary>Removes the symbol; a removed persistent leaves its module out of sync.</summary>
        public void Remove()
        {
            PersChanged();
            Parent.Children.Remove(this);
        }

        public void PersChanged()
        {
            if (Kind == SymbolType.Persistent && Module != null)
                Module.SyncPersStatus = false;
        }

        public IEnumerable<Sym> Descendants()
        {
            foreach (Sym child in Children)
            {
                yield return child;
                foreach (Sym sym in child.Descendants())
                    yield return sym;
            }
        }
    }
}
