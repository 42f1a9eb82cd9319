// Stand-in for the ExpressionSolver library: parses a qualification expression (variables, numbers, 'strings',
// true/false/null, + - * / %, == != = < <= > >=, && || ! and/or/not, parentheses) and evaluates it against a dictionary.
using System;
using System.Collections.Generic;
using System.Globalization;

public class ExpressionSolver
{
	delegate object Node(Dictionary<string, object> vars);

	class SolverException : Exception
	{
		public SolverException(string message) : base(message) { }
	}

	readonly List<string> m_Tokens = new List<string>();
	readonly HashSet<string> m_Keys = new HashSet<string>();
	readonly Node m_Root;
	int m_nPos;

	public string buildError { get; private set; }
	public List<string> runtimeErrors { get; private set; }

	public ExpressionSolver(string expression)
	{
		runtimeErrors = new List<string>();
		try
		{
			Tokenize(expression ?? string.Empty);
			m_Root = ParseOr();
			if (m_nPos < m_Tokens.Count)
				throw new SolverException("unexpected '" + m_Tokens[m_nPos] + "'");
		}
		catch (SolverException e)
		{
			buildError = e.Message;
			m_Root = null;
		}
	}

	public bool ContainsKey(string key)
	{
		return m_Keys.Contains(key.ToLowerInvariant());
	}

	public bool Evaluate(Dictionary<string, object> vars)
	{
		runtimeErrors.Clear();
		if (m_Root == null)
			return false;
		try
		{
			return Truthy(m_Root(vars));
		}
		catch (SolverException e)
		{
			runtimeErrors.Add(e.Message);
			return false;
		}
	}

	void Tokenize(string s)
	{
		int i = 0;
		while (i < s.Length)
		{
			char c = s[i];
			if (char.IsWhiteSpace(c)) { i++; continue; }
			int start = i;
			if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
			{
				while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
			}
			else if (char.IsLetter(c) || c == '_')
			{
				while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '.')) i++;
			}
			else if (c == '\'' || c == '"')
			{
				i = s.IndexOf(c, i + 1);
				if (i < 0)
					throw new SolverException("unterminated string");
				i++;
			}
			else if (i + 1 < s.Length && Array.IndexOf(new[] { "==", "!=", "<=", ">=", "&&", "||", "<>" }, s.Substring(i, 2)) >= 0)
			{
				i += 2;
			}
			else if ("()!=<>+-*/%&|".IndexOf(c) >= 0)
			{
				i++;
			}
			else
			{
				throw new SolverException("unexpected character '" + c + "'");
			}
			m_Tokens.Add(s.Substring(start, i - start));
		}
	}

	bool Accept(params string[] ops)
	{
		if (m_nPos < m_Tokens.Count && Array.IndexOf(ops, m_Tokens[m_nPos].ToLowerInvariant()) >= 0)
		{
			m_nPos++;
			return true;
		}
		return false;
	}

	Node ParseOr()
	{
		Node left = ParseAnd();
		while (Accept("||", "|", "or"))
		{
			Node l = left, r = ParseAnd();
			left = v => Truthy(l(v)) || Truthy(r(v));
		}
		return left;
	}

	Node ParseAnd()
	{
		Node left = ParseComparison();
		while (Accept("&&", "&", "and"))
		{
			Node l = left, r = ParseComparison();
			left = v => Truthy(l(v)) && Truthy(r(v));
		}
		return left;
	}

	Node ParseComparison()
	{
		Node left = ParseSum();
		while (m_nPos < m_Tokens.Count)
		{
			string op = m_Tokens[m_nPos];
			if (!Accept("==", "=", "!=", "<>", "<", "<=", ">", ">="))
				break;
			Node l = left, r = ParseSum();
			switch (op)
			{
				case "==": case "=": left = v => AreEqual(l(v), r(v)); break;
				case "!=": case "<>": left = v => !AreEqual(l(v), r(v)); break;
				case "<": left = v => Order(l(v), r(v), n => n < 0); break;
				case "<=": left = v => Order(l(v), r(v), n => n <= 0); break;
				case ">": left = v => Order(l(v), r(v), n => n > 0); break;
				default: left = v => Order(l(v), r(v), n => n >= 0); break;
			}
		}
		return left;
	}

	Node ParseSum()
	{
		Node left = ParseProduct();
		while (m_nPos < m_Tokens.Count)
		{
			string op = m_Tokens[m_nPos];
			if (!Accept("+", "-"))
				break;
			Node l = left, r = ParseProduct();
			if (op == "+")
				left = v => Add(l(v), r(v));
			else
				left = v => Number(l(v)) - Number(r(v));
		}
		return left;
	}

	Node ParseProduct()
	{
		Node left = ParseUnary();
		while (m_nPos < m_Tokens.Count)
		{
			string op = m_Tokens[m_nPos];
			if (!Accept("*", "/", "%"))
				break;
			Node l = left, r = ParseUnary();
			if (op == "*")
				left = v => Number(l(v)) * Number(r(v));
			else if (op == "/")
				left = v => Number(l(v)) / Number(r(v));
			else
				left = v => Number(l(v)) % Number(r(v));
		}
		return left;
	}

	Node ParseUnary()
	{
		if (Accept("!", "not"))
		{
			Node n = ParseUnary();
			return v => !Truthy(n(v));
		}
		if (Accept("-"))
		{
			Node n = ParseUnary();
			return v => -Number(n(v));
		}
		return ParsePrimary();
	}

	Node ParsePrimary()
	{
		if (m_nPos >= m_Tokens.Count)
			throw new SolverException("unexpected end of expression");
		string t = m_Tokens[m_nPos++];
		if (t == "(")
		{
			Node inner = ParseOr();
			if (!Accept(")"))
				throw new SolverException("missing ')'");
			return inner;
		}
		if (t[0] == '\'' || t[0] == '"')
		{
			string text = t.Substring(1, t.Length - 2);
			return v => text;
		}
		if (char.IsDigit(t[0]) || t[0] == '.')
		{
			double d;
			if (!double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				throw new SolverException("bad number '" + t + "'");
			return v => d;
		}
		if (char.IsLetter(t[0]) || t[0] == '_')
		{
			string key = t.ToLowerInvariant();
			if (key == "true") return v => true;
			if (key == "false") return v => false;
			if (key == "null") return v => null;
			m_Keys.Add(key);
			return v =>
			{
				object value;
				return TryGetVar(v, key, out value) ? value : null;
			};
		}
		throw new SolverException("unexpected '" + t + "'");
	}

	static bool TryGetVar(Dictionary<string, object> vars, string key, out object value)
	{
		value = null;
		return vars != null && vars.TryGetValue(key, out value);
	}

	static bool IsNumber(object o)
	{
		return o is double || o is float || o is int || o is long || o is short || o is byte || o is decimal || o is uint || o is ulong;
	}

	static bool TryNumber(object o, out double d)
	{
		d = 0;
		if (IsNumber(o)) { d = Convert.ToDouble(o, CultureInfo.InvariantCulture); return true; }
		return o is string && double.TryParse((string)o, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
	}

	static double Number(object o)
	{
		double d;
		if (o is bool)
			return (bool)o ? 1 : 0;
		if (!TryNumber(o, out d))
			throw new SolverException("not a number: " + (o ?? "null"));
		return d;
	}

	static object Add(object a, object b)
	{
		if (a is string || b is string)
			return string.Concat(a, b);
		return Number(a) + Number(b);
	}

	static bool Truthy(object o)
	{
		if (o == null) return false;
		if (o is bool) return (bool)o;
		if (IsNumber(o)) return Convert.ToDouble(o, CultureInfo.InvariantCulture) != 0;
		if (o is string) return ((string)o).Length > 0;
		return true;
	}

	static bool AreEqual(object a, object b)
	{
		if (a == null || b == null || a is bool || b is bool)
			return (a == null && b == null) || ((a is bool || b is bool) && Truthy(a) == Truthy(b));
		double x, y;
		if ((IsNumber(a) || IsNumber(b)) && TryNumber(a, out x) && TryNumber(b, out y))
			return x == y;
		if (a is string && b is string)
			return string.Equals((string)a, (string)b, StringComparison.OrdinalIgnoreCase);
		return a.Equals(b) || string.Equals(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
	}

	static bool Order(object a, object b, Func<int, bool> test)
	{
		if (a == null || b == null)
			return false;
		double x, y;
		if (TryNumber(a, out x) && TryNumber(b, out y) && (IsNumber(a) || IsNumber(b) || (a is string && b is string)))
			return test(x.CompareTo(y));
		DateTime da, db;
		if (TryDate(a, out da) && TryDate(b, out db))
			return test(da.CompareTo(db));
		if (a is string && b is string)
			return test(string.Compare((string)a, (string)b, StringComparison.OrdinalIgnoreCase));
		throw new SolverException("cannot compare " + a + " with " + b);
	}

	static bool TryDate(object o, out DateTime d)
	{
		if (o is DateTime) { d = (DateTime)o; return true; }
		return DateTime.TryParse(o as string, CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
	}
}
