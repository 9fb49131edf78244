// Stands in for the NCache server's object query (OQL) evaluation behind Cache.SearchEntries:
// SELECT <type full name> [WHERE <conditions>], conditions being this.<member> compared (=, ==, !=,
// <>, <, >, <=, >=) with ?, a number or a 'string', joined by and / or / not and parentheses.
// Each ? takes the value named by the member on its other side; an ArrayList gives one value per ?
// in the order they appear.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Alachisoft.NCache.Web.Caching
{
    /// <summary>
    /// The constructor splits the query into tokens with one regular expression, and Parse reads
    /// them by recursive descent, with or binding loosest, then and, then not and parentheses, into
    /// a tree of Logic and Compare nodes; each ? gets its value while parsing, so the values
    /// dictionary is read only then. Matches needs the object's type full name to equal the
    /// selected name exactly, so derived types never match, then evaluates the tree. A comparison
    /// naming a member the object lacks is false; with a null side only = (both null) or != (one
    /// null) can hold; otherwise values compare as numbers, then dates, then text, ignoring case
    /// only for bool or Guid.
    /// </summary>
    internal class ObjectQuery
    {
        private abstract class Node { public abstract bool Eval(object o); }

        private class Logic : Node
        {
            public string Op; public Node L, R;
            public override bool Eval(object o)
            {
                if (Op == "not") return !L.Eval(o);
                return Op == "and" ? L.Eval(o) && R.Eval(o) : L.Eval(o) || R.Eval(o);
            }
        }

        private class Operand
        {
            public string Member; public object Value;
            public object Get(object o)
            {
                if (Member == null) return Value;
                var p = o.GetType().GetProperty(Member);
                if (p != null) return p.GetValue(o, null);
                var f = o.GetType().GetField(Member);
                if (f != null) return f.GetValue(o);
                throw new MissingMemberException(o.GetType().FullName, Member);
            }
        }

        private class Compare : Node
        {
            public Operand L, R; public string Op;
            public override bool Eval(object o)
            {
                object a, b;
                try { a = L.Get(o); b = R.Get(o); }
                catch (MissingMemberException) { return false; }
                if (a == null || b == null)
                {
                    bool same = a == null && b == null;
                    return Op == "=" ? same : Op == "!=" ? !same : false;
                }
                int c = Cmp(a, b);
                switch (Op)
                {
                    case "=": return c == 0;
                    case "!=": return c != 0;
                    case "<": return c < 0;
                    case ">": return c > 0;
                    case "<=": return c <= 0;
                    default: return c >= 0;
                }
            }

            private static int Cmp(object a, object b)
            {
                decimal x, y;
                if ((IsNum(a) || IsNum(b)) && Dec(a, out x) && Dec(b, out y)) return x.CompareTo(y);
                DateTime d1, d2;
                if ((a is DateTime || b is DateTime) && Date(a, out d1) && Date(b, out d2)) return d1.CompareTo(d2);
                if (a is bool || b is bool || a is Guid || b is Guid)
                    return string.Compare(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
                return string.CompareOrdinal(a.ToString(), b.ToString());
            }

            private static bool IsNum(object v)
            {
                return v is int || v is long || v is short || v is byte || v is decimal || v is double || v is float;
            }

            private static bool Dec(object v, out decimal d)
            {
                if (IsNum(v)) { d = Convert.ToDecimal(v, CultureInfo.InvariantCulture); return true; }
                return decimal.TryParse(v.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
            }

            private static bool Date(object v, out DateTime d)
            {
                if (v is DateTime) { d = (DateTime)v; return true; }
                return DateTime.TryParse(v.ToString(), out d);
            }
        }

        private readonly List<string> tokens = new List<string>();
        private int pos;
        private readonly IDictionary values;
        private readonly Dictionary<string, int> used = new Dictionary<string, int>();
        private string typeName;
        private Node where;

        private ObjectQuery(string query, IDictionary values)
        {
            this.values = values;
            foreach (Match m in Regex.Matches(query, @"\s*('(?:[^']|'')*'|-?\d+(?:\.\d+)?|[A-Za-z_][\w.]*|==|!=|<>|<=|>=|[=<>()?,])"))
                tokens.Add(m.Groups[1].Value);
        }

        public static ObjectQuery Parse(string query, IDictionary values)
        {
            var q = new ObjectQuery(query, values);
            if (!q.Accept("select")) throw new ArgumentException("query must start with SELECT: " + query);
            q.typeName = q.Next();
            if (q.Accept("where")) q.where = q.Or();
            if (q.pos != q.tokens.Count) throw new ArgumentException("cannot read query at '" + q.tokens[q.pos] + "': " + query);
            return q;
        }

        public bool Matches(object o)
        {
            return o != null && o.GetType().FullName == typeName && (where == null || where.Eval(o));
        }

        private string Peek() { return pos < tokens.Count ? tokens[pos] : null; }
        private string Next()
        {
            if (pos >= tokens.Count) throw new ArgumentException("query ends too early");
            return tokens[pos++];
        }
        private bool Accept(string t)
        {
            if (Peek() != null && string.Equals(Peek(), t, StringComparison.OrdinalIgnoreCase)) { pos++; return true; }
            return false;
        }

        private Node Or()
        {
            var n = And();
            while (Accept("or")) n = new Logic { Op = "or", L = n, R = And() };
            return n;
        }

        private Node And()
        {
            var n = Unary();
            while (Accept("and")) n = new Logic { Op = "and", L = n, R = Unary() };
            return n;
        }

        private Node Unary()
        {
            if (Accept("not")) return new Logic { Op = "not", L = Unary() };
            if (Accept("("))
            {
                var n = Or();
                if (!Accept(")")) throw new ArgumentException("missing )");
                return n;
            }
            string l = Next(), op = Next(), r = Next();
            if (op == "==") op = "=";
            if (op == "<>") op = "!=";
            var c = new Compare { Op = op, L = Read(l, r), R = Read(r, l) };
            return c;
        }

        private Operand Read(string t, string other)
        {
            if (t.StartsWith("this.", StringComparison.OrdinalIgnoreCase)) return new Operand { Member = t.Substring(5) };
            if (t == "?")
            {
                string name = other.StartsWith("this.", StringComparison.OrdinalIgnoreCase) ? other.Substring(5) : other;
                object v = values == null ? null : values[name];
                var list = v as ArrayList;
                if (list != null)
                {
                    int k;
                    used.TryGetValue(name, out k);
                    used[name] = k + 1;
                    v = list[k];
                }
                return new Operand { Value = v };
            }
            if (t.StartsWith("'")) return new Operand { Value = t.Substring(1, t.Length - 2).Replace("''", "'") };
            if (string.Equals(t, "null", StringComparison.OrdinalIgnoreCase)) return new Operand();
            if (string.Equals(t, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(t, "false", StringComparison.OrdinalIgnoreCase))
                return new Operand { Value = bool.Parse(t) };
            return new Operand { Value = decimal.Parse(t, CultureInfo.InvariantCulture) };
        }
    }
}
