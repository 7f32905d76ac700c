// Stand-in for the robot controller's RAPID program (a device these machines lack): tasks,
// modules, routines and symbol search over the in-memory controller. Written from the library's
// callers; see README.
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    [Flags]
    public enum SymbolType
    {
        None = 0, Unknown = None, Undefined = None,
        Variable = 1, Persistent = 2, Constant = 4,
        Module = 8, ModuleDec = Module,
        Function = 16, Procedure = 32, Trap = 64,
        Atomic = 128, Record = 256, Alias = 512,
        FixedValue = 1024, FixedValueBranch = 2048, VariableDeclaration = 4096,
    }

    public enum ModuleType { TaskModule, SystemModule }

    public enum ExecutionStatus { Stopped, Running, Started = Running }

    public enum ValidationStatus { OK, SyntaxError, ValueInvalid }

    public enum ValidIdentifierResult { Ok, Invalid, TooLong }

    public enum SymbolSearchMethod { UnicodeValue, SearchInTaskIncludeUsedModules }

    [Flags]
    public enum SymbolSearchOutput { Name = 1, Url = 2, Type = 4, Scope = 8, Properties = 16, SearchPatternMatch = 32 }

    public struct TextPos
    {
        public static readonly TextPos Empty = new TextPos();
    }

    public struct SearchPropertiesLimited
    {
        public SymbolSearchMethod Method;
        public int Line, Column, StackFrame;
        public bool Recursive, OnlyUsed, AliasEqualToBase, EqualInReferenceContext, ReadOnly, ReadWrite,
            LoopVariable, Builtin, Installed, LocalVisibility, GlobalVisibility;
        public SymbolSearchOutput Output;
        public SymbolType Types;
    }

    public class RobSymbolDynamic
    {
        internal RobSymbolDynamic(Sym sym)
        {
            Name = sym.Name;
            Url = VirtualController.Complete(sym.Url);
            Type = sym.Kind;
        }

        public string Name { get; private set; }
        public string Url { get; private set; }
        public SymbolType Type { get; private set; }
        public int Prop1 { get { return 0; } }
        public int Prop2 { get { return 0; } }
    }

    public class Rapid : IDisposable
    {
        private static readonly string[] ReservedWords =
        {
            "ALIAS", "AND", "BACKWARD", "CASE", "CONNECT", "CONST", "DEFAULT", "DIV", "DO", "ELSE", "ELSEIF",
            "ENDFOR", "ENDFUNC", "ENDIF", "ENDMODULE", "ENDPROC", "ENDRECORD", "ENDTEST", "ENDTRAP", "ENDWHILE",
            "ERROR", "EXIT", "FALSE", "FOR", "FROM", "FUNC", "GOTO", "IF", "INOUT", "LOCAL", "MOD", "MODULE",
            "NOSTEPIN", "NOT", "NOVIEW", "OR", "PERS", "PROC", "RAISE", "READONLY", "RECORD", "RETRY", "RETURN",
            "STEP", "SYSMODULE", "TASK", "TEST", "THEN", "TO", "TRAP", "TRUE", "TRYNEXT", "UNDO", "VAR",
            "VIEWONLY", "WHILE", "WITH", "XOR",
        };

        public ExecutionStatus Execution { get { return VirtualController.Execution; } }

        public TaskInfo[] Tasks
        {
            get { return VirtualController.Root.Children.Select(t => new TaskInfo(t.Name)).ToArray(); }
        }

        public RobSymbolDynamic GetRobSymbolDynamic(string url)
        {
            return new RobSymbolDynamic(VirtualController.Find(url));
        }

        public RobSymbolDynamic[] SearchSymbolsAndGetProperties(SearchPropertiesLimited properties,
            string pattern, string typeUrl, string url)
        {
            Sym sym = VirtualController.Find(url);
            // In this stub, pattern and typeUrl play no part, and of the search properties only
            // Recursive and Types are read. The result is therefore every child or descendant
            // whose kind shares a bit with Types. A real search also narrows the result by the
            // pattern it is given.
            return (properties.Recursive ? sym.Descendants() : sym.Children)
                .Where(s => (s.Kind & properties.Types) != 0)
                .Select(s => new RobSymbolDynamic(s)).ToArray();
        }

        public static ValidIdentifierResult IsValidIdentifier(string name)
        {
            if (!Regex.IsMatch(name, "^[A-Za-z][A-Za-z0-9_]*$"))
                return ValidIdentifierResult.Invalid;
            return name.Length > 32 ? ValidIdentifierResult.TooLong : ValidIdentifierResult.Ok;
        }

        public static bool IsReservedWord(string name)
        {
            return ReservedWords.Contains(name.ToUpperInvariant());
        }

        public void Dispose() { }
    }

    public class TaskInfo
    {
        public TaskInfo(string name) { Name = name; }

        public string Name { get; private set; }

        public static TaskInfo CreateFromUrl(string url)
        {
            string[] path = VirtualController.PathOf(url) ?? new string[0];
            return new TaskInfo(path.Length > 0 ? path[0] : string.Empty);
        }
    }

    public class Task : IDisposable
    {
        private readonly Sym _sym;

        public Task(TaskInfo info) { _sym = VirtualController.Find("RAPID/" + info.Name); }

        public string Name { get { return _sym.Name; } }
        public bool Motion { get { return _sym.Motion; } }

        public void Dispose() { }
    }

    public class RoutineInfo
    {
        private RoutineInfo() { }

        /// <summary>
        /// The url is ignored in this stub, so every call gives the same empty info. A real
        /// CreateFromUrl builds the info from the routine the url names.
        /// </summary>
        public static RoutineInfo CreateFromUrl(string url) { return new RoutineInfo(); }
    }

    public class ModuleInfo
    {
        private string _url;

        private ModuleInfo() { }

        public ModuleInfo(RobSymbolDynamic symbol) { _url = VirtualController.Relative(symbol.Url); }

        public ModuleInfo(string moduleName, TaskInfo task) { _url = "RAPID/" + task.Name + "/" + moduleName; }

        public static ModuleInfo CreateFromUrl(string url) { return new ModuleInfo { _url = VirtualController.Relative(url) }; }

        internal Sym Sym { get { return VirtualController.Find(_url); } }

        public string Url { get { return VirtualController.Complete(_url); } }
        public ModuleType Type { get { return Sym.ModuleType; } }
        public bool IsReadOnly { get { return Sym.ReadOnly; } }
        public bool IsViewOnly { get { return Sym.ViewOnly; } }
        public bool IsEncoded { get { return Sym.Encoded; } }
        public bool IsNoView { get { return Sym.NoView; } }
    }

    public class ModuleAttributes
    {
        public bool NoView, ReadOnly, ViewOnly, Encoded;
    }

    public class Module : IDisposable
    {
        private readonly Sym _sym;

        public Module(ModuleInfo info) { _sym = info.Sym; }

        public ModuleAttributes Attributes
        {
            get
            {
                return new ModuleAttributes
                {
                    NoView = _sym.NoView, ReadOnly = _sym.ReadOnly, ViewOnly = _sym.ViewOnly, Encoded = _sym.Encoded
                };
            }
        }

        public bool SyncPersStatus { get { return _sym.SyncPersStatus; } }

        public void SyncPers() { _sym.SyncPersStatus = true; }

        /// <summary>
        /// SyntaxError when the value does not parse for the type; ValueInvalid, naming the
        /// component, when a string holds more than 80 characters.
        /// </summary>
        public ValidationStatus ValidateData(string dataType, string value, out string fault)
        {
            fault = string.Empty;
            RapidDataDefinition definition = new RapidDataDefinition(string.Empty, BaseDataType.Get(dataType));
            try
            {
                definition.Assign(value);
            }
            catch (GeneralException)
            {
                return ValidationStatus.SyntaxError;
            }
            string tooLong = definition.FindLongString(80);
            if (tooLong == null)
                return ValidationStatus.OK;
            fault = tooLong;
            return ValidationStatus.ValueInvalid;
        }

        public void Dispose() { }
    }
}
