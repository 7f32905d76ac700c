// Stand-in for the robot controller's RAPID data (a device these machines lack): reads, writes,
// declares and deletes data in the in-memory controller. Written from the library's callers; see
// README.
using System;
using System.Linq;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    public class RapidDataInfo
    {
        private readonly string[] _parentPath;

        internal RapidDataInfo(string parentUrl, string name, string dataType, SymbolType symbolType, int[] dimensions)
        {
            _parentPath = VirtualController.PathOf(parentUrl) ?? new string[0];
            Name = name;
            DataType = dataType;
            SymbolType = symbolType;
            Dimensions = dimensions;
        }

        internal RapidDataInfo(Sym sym) : this(sym.Parent.Url, sym.Name, sym.TypeName, sym.Kind, sym.Dimensions) { }

        public static RapidDataInfo CreateFromUrl(string url)
        {
            int[] index;
            Sym sym = VirtualController.Resolve(url, out index);
            if (sym != null && sym.IsData)
                return new RapidDataInfo(sym);
            string relative = VirtualController.Relative(url);
            int slash = relative.LastIndexOf('/');
            return new RapidDataInfo(relative.Substring(0, Math.Max(slash, 0)), relative.Substring(slash + 1),
                string.Empty, SymbolType.None, new int[0]);
        }

        public string Name { get; private set; }
        public string DataType { get; private set; }
        public SymbolType SymbolType { get; private set; }
        public int[] Dimensions { get; private set; }
        public bool IsArray { get { return Dimensions.Length > 0; } }
        public bool IsValueType { get { return BaseDataType.Exists(DataType) && BaseDataType.Get(DataType).IsValueType; } }
        public bool IsBuiltIn { get { return ModuleName == "#SYS"; } }
        public string TaskName { get { return Part(0); } }
        public string ModuleName { get { return Part(1); } }
        public string Url { get { return string.Join("/", new[] { "RAPID" }.Concat(_parentPath)) + "/" + Name; } }
        public string CompleteUrl { get { return VirtualController.Complete(Url); } }
        public string TaskUrl { get { return "RAPID/" + TaskName; } }
        public string ModuleUrl { get { return TaskUrl + "/" + ModuleName; } }
        public string RoutineUrl { get { return _parentPath.Length > 2 ? ModuleUrl + "/" + Part(2) : string.Empty; } }

        private string Part(int i) { return _parentPath.Length > i ? _parentPath[i] : string.Empty; }
    }

    public class RapidData : IDisposable
    {
        public enum ValueType { Instance, PersistentValue, Init, Declared, Declaration, SessionValue }

        internal BaseDataType _type;
        internal int[] _dimensions = new int[0];
        private string _parent;
        private string _bound;
        private string _session;
        private string _stagedValue;
        private ValueType _stagedType;

        /// <summary>Data bound to the datum the info names; unbound when no such datum stands.</summary>
        public RapidData(RapidDataInfo info)
        {
            _type = BaseDataType.Get(info.DataType);
            _dimensions = info.Dimensions;
            Name = info.Name;
            SymbolType = info.SymbolType == SymbolType.None ? SymbolType.Variable : info.SymbolType;
            _parent = info.Url.Substring(0, info.Url.LastIndexOf('/'));
            int[] index;
            Sym sym = VirtualController.Resolve(info.Url, out index);
            if (sym != null && sym.IsData)
            {
                _bound = sym.Url;
                Local = sym.Local;
                Shared = sym.Shared;
            }
        }

        public RapidData(string dataType) : this(dataType, string.Empty) { }

        /// <summary>Unbound data, declared in parent by Write(value, Declaration).</summary>
        public RapidData(string dataType, string parentUrl)
        {
            _type = BaseDataType.Get(dataType);
            Name = string.Empty;
            SymbolType = SymbolType.Variable;
            ParentUrl = parentUrl;
        }

        public RapidData(string dataType, string parentUrl, string dataTypeUrl, TextPos position)
            : this(dataType, parentUrl) { }

        public string Name { get; set; }
        public SymbolType SymbolType { get; set; }
        public bool Local { get; set; }
        public bool Shared { get; set; }

        public string ParentUrl
        {
            get { return _parent.Length == 0 ? string.Empty : VirtualController.Complete(_parent); }
            set { _parent = VirtualController.Relative(value); }
        }

        public RapidDataInfo RapidDataInfo
        {
            get
            {
                Sym sym = Node;
                if (sym != null)
                    return new RapidDataInfo(sym);
                return new RapidDataInfo(_parent, Name, _type.Name,
                    _bound == null ? SymbolType : SymbolType.None, _dimensions);
            }
        }

        internal Sym Node
        {
            get
            {
                int[] index;
                Sym sym = _bound == null ? null : VirtualController.Resolve(_bound, out index);
                return sym != null && sym.IsData ? sym : null;
            }
        }

        internal Sym NodeOrThrow()
        {
            Sym sym = Node;
            if (sym == null)
                throw new GeneralException("The data " + Name + " does not exist", (int)ReturnCodeRobAPI.InvalidValue);
            return sym;
        }

        public static bool IsNumericRapidData(string dataType)
        {
            return dataType == "num" || dataType == "dnum";
        }

        public RapidDataDefinition GetDataTypeDefinition()
        {
            return new RapidDataDefinition(Name, _type);
        }

        /// <summary>False when another symbol of that name stands in the parent.</summary>
        public bool CheckValidName(string name)
        {
            int[] index;
            Sym parent = VirtualController.Resolve(_parent, out index);
            Sym other = parent == null ? null : parent.Child(name);
            return other == null || other == Node;
        }

        public string Read(ValueType valueType)
        {
            if (valueType == ValueType.SessionValue)
            {
                if (_session == null)
                    throw new GeneralException("No session value of " + Name, (int)ReturnCodeRobAPI.InvalidValue);
                return _session;
            }
            if (_bound == null && valueType == ValueType.Declaration)
                return Join(Defaults(), _dimensions, 0, 0);
            Sym sym = NodeOrThrow();
            return Join(Values(sym, valueType), sym.Dimensions, 0, 0);
        }

        /// <summary>Writes, staging the write so that Write(true) can retry it forced.</summary>
        public void Write(string value, ValueType valueType)
        {
            _stagedValue = value;
            _stagedType = valueType;
            Perform(false);
        }

        /// <summary>Retries the staged write; forced, it resets the program pointer first.</summary>
        public void Write(bool retry)
        {
            if (retry)
                VirtualController.Execution = ExecutionStatus.Stopped;
            Perform(retry);
        }

        /// <summary>Deletes the data; forced, it resets the program pointer first.</summary>
        public void Delete(bool retry)
        {
            Sym sym = NodeOrThrow();
            if (retry)
                VirtualController.Execution = ExecutionStatus.Stopped;
            CheckStopped(retry);
            sym.Remove();
        }

        public void Dispose() { }

        private void Perform(bool force)
        {
            if (_stagedType == ValueType.Declaration)
            {
                Declare(_stagedValue, force);
            }
            else if (_stagedType == ValueType.SessionValue)
            {
                _session = Join(Split(_stagedValue, _dimensions), _dimensions, 0, 0);
            }
            else
            {
                Sym sym = NodeOrThrow();
                sym.Current = Split(_stagedValue, sym.Dimensions);
                sym.PersChanged();
            }
        }

        /// <summary>
        /// Declares the data in its parent, or re-declares bound data there in place. A forced
        /// declaration replaces another symbol of the same name.
        /// </summary>
        internal void Declare(string value, bool force)
        {
            Sym parent = VirtualController.Find(_parent);
            CheckStopped(force);
            Sym self = Node;
            Sym other = parent.Child(Name);
            if (other != null && other != self)
            {
                if (!force)
                    throw new GeneralException(Name + " already exists", (int)ReturnCodeRobAPI.AlreadyExists);
                other.Remove();
            }
            string[] values = string.IsNullOrEmpty(value) ? Defaults() : Split(value, _dimensions);
            if (self == null || self.Parent != parent)
            {
                if (self != null)
                    self.Remove();
                self = new Sym(Name, SymbolType, parent);
                parent.Children.Add(self);
            }
            self.PersChanged();
            self.Name = Name;
            self.Kind = SymbolType;
            self.Local = Local;
            self.Shared = Shared;
            self.TypeName = _type.Name;
            self.Dimensions = _dimensions;
            self.Declared = values;
            self.Current = (string[])values.Clone();
            self.PersChanged();
            _bound = self.Url;
        }

        private static void CheckStopped(bool force)
        {
            if (!force && VirtualController.Execution != ExecutionStatus.Stopped)
                throw new GeneralException("Denied while the program executes", (int)ReturnCodeRobAPI.OperationDenied);
        }

        internal static string[] Values(Sym sym, ValueType valueType)
        {
            return valueType == ValueType.Declared || valueType == ValueType.Declaration ? sym.Declared : sym.Current;
        }

        private string[] Defaults()
        {
            return Enumerable.Repeat(new RapidDataDefinition(string.Empty, _type).ToString(), Elements(_dimensions, 0)).ToArray();
        }

        /// <summary>The element literals, in row-major order, of a value of the given dimensions.</summary>
        internal string[] Split(string value, int[] dimensions)
        {
            return Elements(Literal.Parse(value), dimensions, 0, value);
        }

        private string[] Elements(Literal literal, int[] dimensions, int level, string value)
        {
            if (level == dimensions.Length)
            {
                RapidDataDefinition element = new RapidDataDefinition(string.Empty, _type);
                element.Assign(literal, value);
                return new[] { element.ToString() };
            }
            if (literal == null || literal.Items == null || literal.Items.Count != dimensions[level])
                throw new GeneralException("Could not convert " + value, (int)ReturnCodeRobAPI.CouldNotConvertData);
            return literal.Items.SelectMany(item => Elements(item, dimensions, level + 1, value)).ToArray();
        }

        internal static string Join(string[] elements, int[] dimensions, int level, int offset)
        {
            if (level == dimensions.Length)
                return elements[offset];
            int stride = Elements(dimensions, level + 1);
            return "[" + string.Join(",", Enumerable.Range(0, dimensions[level])
                .Select(i => Join(elements, dimensions, level + 1, offset + i * stride))) + "]";
        }

        /// <summary>How many elements the dimensions from level on hold.</summary>
        internal static int Elements(int[] dimensions, int level)
        {
            return dimensions.Skip(level).Aggregate(1, (product, d) => product * d);
        }
    }

    public class RapidArrayData : RapidData
    {
        internal const int DeclIndexOutOfRangeError = -1073445879;

        public RapidArrayData(RapidDataInfo info) : base(info) { }

        public RapidArrayData(string dataType, string parentUrl, int[] dimensions) : base(dataType, parentUrl)
        {
            _dimensions = (int[])dimensions.Clone();
        }

        /// <summary>Reads one element; without an index, the whole array.</summary>
        public string Read(ValueType valueType, int[] index)
        {
            if (index == null)
                return Read(valueType);
            Sym sym = NodeOrThrow();
            return Values(sym, valueType)[Offset(sym.Dimensions, index)];
        }

        /// <summary>Writes one element; without an index, the whole array.</summary>
        public void Write(string value, ValueType valueType, int[] index)
        {
            if (index == null)
            {
                Write(value, valueType);
                return;
            }
            Sym sym = NodeOrThrow();
            int offset = Offset(sym.Dimensions, index);
            sym.Current[offset] = Split(value, new int[0])[0];
            sym.PersChanged();
        }

        private static int Offset(int[] dimensions, int[] index)
        {
            if (index.Length != dimensions.Length || index.Where((i, level) => i < 1 || i > dimensions[level]).Any())
                throw new GeneralException("Index out of range", DeclIndexOutOfRangeError);
            return index.Select((i, level) => (i - 1) * Elements(dimensions, level + 1)).Sum();
        }
    }
}
