// Stand-in for the robot controller's RAPID data types and values (a device these machines lack):
// a small built-in type table and a live value tree that parses and prints RAPID literals.
// Written from the library's callers; see README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    public class BaseDataType
    {
        private static readonly Dictionary<string, BaseDataType> Table =
            new Dictionary<string, BaseDataType>(StringComparer.OrdinalIgnoreCase);

        static BaseDataType()
        {
            Atomic("num", "0");
            Atomic("dnum", "0");
            Atomic("bool", "FALSE");
            Atomic("string", "\"\"");
            Atomic("iodev", string.Empty).IsValueType = false;
            Record("pos", "x num", "y num", "z num");
            Record("orient", "q1 num", "q2 num", "q3 num", "q4 num");
            Record("pose", "trans pos", "rot orient");
            Record("confdata", "cf1 num", "cf4 num", "cf6 num", "cfx num");
            Record("extjoint", "eax_a num", "eax_b num", "eax_c num", "eax_d num", "eax_e num", "eax_f num");
            Record("robtarget", "trans pos", "rot orient", "robconf confdata", "extax extjoint");
            Record("wobjdata", "robhold bool", "ufprog bool", "ufmec string", "uframe pose", "oframe pose");
            Record("tasks", "taskname string");
        }

        private BaseDataType(string name, SymbolType symbolType)
        {
            Name = name;
            SymbolType = symbolType;
            IsValueType = true;
            Fields = new KeyValuePair<string, BaseDataType>[0];
        }

        public string Name { get; private set; }
        public SymbolType SymbolType { get; private set; }

        internal bool IsValueType { get; private set; }
        internal string Default { get; private set; }
        internal KeyValuePair<string, BaseDataType>[] Fields { get; private set; }

        internal static bool Exists(string name) { return Table.ContainsKey(name ?? string.Empty); }

        /// <summary>
        /// Only the few types seeded in the static constructor are known here, and any other name
        /// throws InvalidValue. A real controller resolves every data type its system declares.
        /// </summary>
        internal static BaseDataType Get(string name)
        {
            if (!Exists(name))
                throw new GeneralException("Unknown data type " + name, (int)ReturnCodeRobAPI.InvalidValue);
            return Table[name];
        }

        private static BaseDataType Atomic(string name, string defaultValue)
        {
            return Table[name] = new BaseDataType(name, SymbolType.FixedValue) { Default = defaultValue };
        }

        private static void Record(string name, params string[] fields)
        {
            Table[name] = new BaseDataType(name, SymbolType.FixedValueBranch)
            {
                Fields = fields.Select(f => f.Split(' '))
                    .Select(f => new KeyValuePair<string, BaseDataType>(f[0], Table[f[1]])).ToArray()
            };
        }
    }

    public class DataTypeInfo
    {
        internal DataTypeInfo(BaseDataType type)
        {
            Name = type.Name;
            Url = "RAPID/" + type.Name;
        }

        public string Name { get; private set; }
        public string Url { get; private set; }
    }

    public class SymbolDefinition { }

    /// <summary>A live value tree of one RAPID data type.</summary>
    public class RapidDataDefinition : SymbolDefinition
    {
        public enum RapidDataFormat { Basic }

        private readonly BaseDataType _type;
        private readonly RapidDataDefinition[] _components;
        private string _atom;

        internal RapidDataDefinition(string name, BaseDataType type)
        {
            Name = name;
            _type = type;
            _atom = type.Default;
            _components = type.Fields.Select(f => new RapidDataDefinition(f.Key, f.Value)).ToArray();
        }

        public string Name { get; private set; }
        public BaseDataType BaseDataType { get { return _type; } }
        public DataTypeInfo[] DataType { get { return new[] { new DataTypeInfo(_type) }; } }
        public RapidDataDefinition[] Components { get { return _components; } }

        /// <summary>
        /// The value as a RAPID literal. A string leaf takes any text in double quotes; anything
        /// else must parse for the type.
        /// </summary>
        public string Value
        {
            get { return ToString(); }
            set
            {
                if (_type.Name == "string")
                {
                    if (value == null || value.Length < 2 || value[0] != '"' || value[value.Length - 1] != '"')
                        throw CouldNotConvert(value);
                    _atom = value;
                }
                else
                {
                    Assign(value);
                }
            }
        }

        /// <summary>Parses a literal into the tree; an empty string keeps the current values.</summary>
        public void FillFromString(string value)
        {
            if (!string.IsNullOrEmpty(value))
                Assign(value);
        }

        public override string ToString() { return Format(null); }

        public string ToString(string format) { return Format(format); }

        public string ToString(RapidDataFormat format) { return Format(null); }

        internal void Assign(string literal)
        {
            Assign(Literal.Parse(literal), literal);
        }

        internal void Assign(Literal parsed, string literal)
        {
            if (parsed == null || !Fits(parsed))
                throw CouldNotConvert(literal);
            Set(parsed);
        }

        /// <summary>The component path of the first string longer than max characters, or null.</summary>
        internal string FindLongString(int max)
        {
            if (_type.Name == "string")
                return _atom.Length - 2 > max ? Name : null;
            foreach (RapidDataDefinition component in _components)
            {
                string path = component.FindLongString(max);
                if (path != null)
                    return string.IsNullOrEmpty(Name) ? path : Name + "." + path;
            }
            return null;
        }

        private bool Fits(Literal literal)
        {
            if (_components.Length > 0)
            {
                return literal.Items != null && literal.Items.Count == _components.Length
                    && _components.Zip(literal.Items, (c, l) => c.Fits(l)).All(ok => ok);
            }
            return literal.Atom != null && Normalize(literal.Atom) != null;
        }

        private void Set(Literal literal)
        {
            if (_components.Length == 0)
                _atom = Normalize(literal.Atom);
            for (int i = 0; i < _components.Length; i++)
                _components[i].Set(literal.Items[i]);
        }

        private string Normalize(string atom)
        {
            double number;
            switch (_type.Name)
            {
                case "num":
                case "dnum":
                    return double.TryParse(atom, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
                        ? number.ToString("R", CultureInfo.InvariantCulture) : null;
                case "bool":
                    string upper = atom.ToUpperInvariant();
                    return upper == "TRUE" || upper == "FALSE" ? upper : null;
                case "string":
                    return atom.Length >= 2 && atom[0] == '"' && atom[atom.Length - 1] == '"' ? atom : null;
                default:
                    return null;
            }
        }

        private string Format(string numberFormat)
        {
            if (_components.Length > 0)
                return "[" + string.Join(",", _components.Select(c => c.Format(numberFormat))) + "]";
            if (numberFormat != null && RapidData.IsNumericRapidData(_type.Name))
                return double.Parse(_atom, CultureInfo.InvariantCulture).ToString(numberFormat, CultureInfo.InvariantCulture);
            return _atom;
        }

        private static GeneralException CouldNotConvert(string value)
        {
            return new GeneralException("Could not convert " + value, (int)ReturnCodeRobAPI.CouldNotConvertData);
        }
    }

    /// <summary>A parsed RAPID literal: an atom, or a bracketed list of literals.</summary>
    internal class Literal
    {
        public string Atom;
        public List<Literal> Items;

        /// <summary>Parses a whole literal; null when it is not one.</summary>
        public static Literal Parse(string text)
        {
            int position = 0;
            text = text ?? string.Empty;
            Literal literal = ParseOne(text, ref position);
            SkipSpace(text, ref position);
            return literal != null && position == text.Length ? literal : null;
        }

        private static Literal ParseOne(string text, ref int position)
        {
            SkipSpace(text, ref position);
            if (position >= text.Length)
                return null;
            if (text[position] == '[')
            {
                position++;
                List<Literal> items = new List<Literal>();
                while (true)
                {
                    Literal item = ParseOne(text, ref position);
                    SkipSpace(text, ref position);
                    if (item == null || position >= text.Length)
                        return null;
                    items.Add(item);
                    if (text[position++] == ']')
                        return new Literal { Items = items };
                    if (text[position - 1] != ',')
                        return null;
                }
            }
            int start = position;
            if (text[position] == '"')
            {
                int end = text.IndexOf('"', position + 1);
                if (end < 0)
                    return null;
                position = end + 1;
            }
            else
            {
                while (position < text.Length && " \t,[]\"".IndexOf(text[position]) < 0)
                    position++;
            }
            return position == start ? null : new Literal { Atom = text.Substring(start, position - start) };
        }

        private static void SkipSpace(string text, ref int position)
        {
            while (position < text.Length && char.IsWhiteSpace(text[position]))
                position++;
        }
    }
}
