// Stand-in for the NVelocity template engine: a parsed template and its rendering.
// It knows the template language as far as the shipped templates use it: references
// ($name, $!name, ${name}, properties and method calls: $a.B.C($x, "text", 1)), #set, #if / #elseif /
// #else / #end, #foreach ($velocityCount counts from 1), ## and #* *# comments, \$ and \# escapes,
// expressions with == != < > <= >= && || ! + - * / % and parentheses. A line holding nothing but a
// directive leaves no line behind in the output.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using NVelocity.Exception;

namespace NVelocity
{
	/// <summary>
	/// Parses the whole text once, when the template is built, into a tree of text, reference,
	/// #set, #if and #foreach nodes; Merge walks that tree with the context's values, so a syntax
	/// error surfaces from the constructor and never from Merge.
	/// </summary>
	public class Template
	{
		private readonly List<Node> nodes;

		internal Template(string name, string text)
		{
			nodes = new Parser(name, text).ParseAll();
		}

		/// <summary>
		/// Renders the template with the context's values into the writer.
		/// </summary>
		public void Merge(VelocityContext context, TextWriter writer)
		{
			new Renderer(context.Values).Render(nodes, writer);
			writer.Flush();
		}
	}

	#region Syntax tree

	internal abstract class Node
	{
	}

	internal class TextNode : Node
	{
		public string Text;
	}

	internal class RefNode : Node
	{
		public RefExpr Ref;
	}

	internal class SetNode : Node
	{
		public string Name;
		public Expr Value;
	}

	internal class IfNode : Node
	{
		public List<Expr> Conditions = new List<Expr>();
		public List<List<Node>> Bodies = new List<List<Node>>();
		public List<Node> Else;
	}

	internal class ForeachNode : Node
	{
		public string Name;
		public Expr Source;
		public List<Node> Body;
	}

	internal abstract class Expr
	{
	}

	internal class LiteralExpr : Expr
	{
		public object Value;
	}

	internal class StringExpr : Expr
	{
		public List<Node> Parts;
	}

	internal class RefExpr : Expr
	{
		public string Raw;
		public bool Quiet;
		public string Root;
		public List<string> Names = new List<string>();
		public List<List<Expr>> Args = new List<List<Expr>>();
	}

	internal class UnaryExpr : Expr
	{
		public Expr Operand;
	}

	internal class BinaryExpr : Expr
	{
		public string Op;
		public Expr Left, Right;
	}

	#endregion

	#region Parser

	internal class Parser
	{
		private readonly string name;
		private readonly string text;
		private int pos;

		public Parser(string name, string text)
		{
			this.name = name;
			this.text = text.Replace("\r\n", "\n");
		}

		public List<Node> ParseAll()
		{
			string terminator;
			Expr condition;
			List<Node> nodes = ParseBlock(out terminator, out condition);
			if (terminator != null)
				throw Error("#" + terminator + " without #if or #foreach");
			return nodes;
		}

		private ParseErrorException Error(string what)
		{
			int line = 1, column = 1;
			for (int i = 0; i < pos && i < text.Length; i++)
			{
				if (text[i] == '\n') { line++; column = 1; }
				else column++;
			}
			return new ParseErrorException(string.Format("{0} at {1}[line {2}, column {3}]", what, name, line, column));
		}

		private char At(int i)
		{
			return i < text.Length ? text[i] : '\0';
		}

		private static bool IdentStart(char c)
		{
			return char.IsLetter(c) || c == '_';
		}

		private static bool IdentPart(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_';
		}

		private string ReadIdent()
		{
			int start = pos;
			while (IdentPart(At(pos)))
				pos++;
			return text.Substring(start, pos - start);
		}

		private void SkipSpace()
		{
			while (pos < text.Length && char.IsWhiteSpace(text[pos]))
				pos++;
		}

		private void Expect(char c)
		{
			SkipSpace();
			if (At(pos) != c)
				throw Error("'" + c + "' expected");
			pos++;
		}

		/// <summary>
		/// Text, references and directives up to #else, #elseif or #end (returned as terminator) or
		/// the end of the text (terminator null).
		/// </summary>
		private List<Node> ParseBlock(out string terminator, out Expr condition)
		{
			List<Node> nodes = new List<Node>();
			StringBuilder sb = new StringBuilder();
			terminator = null;
			condition = null;
			while (pos < text.Length)
			{
				char c = text[pos];
				if (c == '#' && At(pos + 1) == '#')
				{
					// line comment, with its line end
					while (pos < text.Length && text[pos] != '\n')
						pos++;
					pos++;
					continue;
				}
				if (c == '#' && At(pos + 1) == '*')
				{
					int end = text.IndexOf("*#", pos + 2, StringComparison.Ordinal);
					if (end < 0)
						throw Error("unterminated comment");
					pos = end + 2;
					continue;
				}
				if (c == '\\' && (At(pos + 1) == '$' || At(pos + 1) == '#'))
				{
					// An escaped $ or # always loses its backslash here, even before a reference
					// that is not defined; NVelocity keeps the backslash in that case.
					sb.Append(At(pos + 1));
					pos += 2;
					continue;
				}
				if (c == '#')
				{
					string directive = DirectiveAt(pos);
					if (directive == null)
					{
						sb.Append(c);
						pos++;
						continue;
					}
					int start = pos;
					bool aloneBefore = OnlySpaceBefore(start);
					pos = start + 1 + directive.Length + (At(start + 1) == '{' ? 2 : 0);
					Node node = null;
					Expr expr = null;
					switch (directive)
					{
						case "set":
							node = ParseSet();
							break;
						case "if":
						case "elseif":
							Expect('(');
							expr = ParseExpression();
							Expect(')');
							break;
						case "foreach":
							node = ParseForeachHead();
							break;
					}
					GobbleLine(aloneBefore, sb);
					Flush(sb, nodes);
					switch (directive)
					{
						case "set":
							nodes.Add(node);
							break;
						case "foreach":
							{
								string term;
								Expr cond;
								((ForeachNode)node).Body = ParseBlock(out term, out cond);
								if (term != "end")
									throw Error("#end of #foreach expected");
								nodes.Add(node);
							}
							break;
						case "if":
							nodes.Add(ParseIf(expr));
							break;
						default:
							terminator = directive;
							condition = expr;
							return nodes;
					}
					continue;
				}
				if (c == '$')
				{
					int start = pos;
					RefExpr reference = ParseReference();
					if (reference == null)
					{
						pos = start + 1;
						sb.Append(c);
						continue;
					}
					Flush(sb, nodes);
					nodes.Add(new RefNode { Ref = reference });
					continue;
				}
				sb.Append(c);
				pos++;
			}
			Flush(sb, nodes);
			return nodes;
		}

		private static void Flush(StringBuilder sb, List<Node> nodes)
		{
			if (sb.Length == 0)
				return;
			nodes.Add(new TextNode { Text = sb.ToString() });
			sb.Length = 0;
		}

		/// <summary>
		/// The directive name at a '#' (#name or #{name}), null when it is no directive.
		/// </summary>
		private string DirectiveAt(int at)
		{
			int p = at + 1;
			bool brace = At(p) == '{';
			if (brace)
				p++;
			int start = p;
			while (char.IsLetter(At(p)))
				p++;
			string word = text.Substring(start, p - start);
			if (brace && At(p) != '}')
				return null;
			// Only these six directives are known; #macro, #parse, #include, #stop and the other
			// NVelocity directives are copied to the output as plain text.
			switch (word)
			{
				case "set":
				case "if":
				case "elseif":
				case "else":
				case "end":
				case "foreach":
					return word;
			}
			return null;
		}

		private bool OnlySpaceBefore(int at)
		{
			for (int i = at - 1; i >= 0 && text[i] != '\n'; i--)
				if (text[i] != ' ' && text[i] != '\t')
					return false;
			return true;
		}

		/// <summary>
		/// A directive alone on its line takes the line's leading blanks and its line end along.
		/// </summary>
		private void GobbleLine(bool aloneBefore, StringBuilder sb)
		{
			if (!aloneBefore)
				return;
			int p = pos;
			while (At(p) == ' ' || At(p) == '\t')
				p++;
			if (p < text.Length && text[p] != '\n')
				return;
			while (sb.Length > 0 && (sb[sb.Length - 1] == ' ' || sb[sb.Length - 1] == '\t'))
				sb.Length--;
			pos = p < text.Length ? p + 1 : p;
		}

		private Node ParseSet()
		{
			Expect('(');
			SkipSpace();
			if (At(pos) != '$')
				throw Error("#set needs a $name");
			pos++;
			if (!IdentStart(At(pos)))
				throw Error("#set needs a $name");
			string name = ReadIdent();
			Expect('=');
			Expr value = ParseExpression();
			Expect(')');
			return new SetNode { Name = name, Value = value };
		}

		private Node ParseForeachHead()
		{
			Expect('(');
			SkipSpace();
			if (At(pos) != '$' || !IdentStart(At(pos + 1)))
				throw Error("#foreach needs a $name");
			pos++;
			string name = ReadIdent();
			SkipSpace();
			if (!(At(pos) == 'i' && At(pos + 1) == 'n' && char.IsWhiteSpace(At(pos + 2))))
				throw Error("'in' expected");
			pos += 2;
			Expr source = ParseExpression();
			Expect(')');
			return new ForeachNode { Name = name, Source = source };
		}

		private Node ParseIf(Expr first)
		{
			IfNode node = new IfNode();
			Expr condition = first;
			while (true)
			{
				string term;
				Expr next;
				List<Node> body = ParseBlock(out term, out next);
				node.Conditions.Add(condition);
				node.Bodies.Add(body);
				if (term == "elseif")
				{
					condition = next;
					continue;
				}
				if (term == "else")
				{
					node.Else = ParseBlock(out term, out next);
					if (term != "end")
						throw Error("#end of #if expected");
					return node;
				}
				if (term == "end")
					return node;
				throw Error("#end of #if expected");
			}
		}

		/// <summary>
		/// A reference at '$'; null (position unchanged) when the '$' starts none.
		/// </summary>
		private RefExpr ParseReference()
		{
			int start = pos;
			int p = pos + 1;
			bool quiet = At(p) == '!';
			if (quiet)
				p++;
			bool brace = At(p) == '{';
			if (brace)
				p++;
			if (!IdentStart(At(p)))
				return null;
			pos = p;
			RefExpr reference = new RefExpr { Quiet = quiet, Root = ReadIdent() };
			while (At(pos) == '.' && IdentStart(At(pos + 1)))
			{
				pos++;
				reference.Names.Add(ReadIdent());
				List<Expr> args = null;
				if (At(pos) == '(')
				{
					pos++;
					args = new List<Expr>();
					SkipSpace();
					if (At(pos) == ')')
						pos++;
					else
					{
						while (true)
						{
							args.Add(ParseExpression());
							SkipSpace();
							if (At(pos) == ',') { pos++; continue; }
							if (At(pos) == ')') { pos++; break; }
							throw Error("',' or ')' expected in the arguments of " + text.Substring(start, pos - start));
						}
					}
				}
				reference.Args.Add(args);
			}
			if (brace)
			{
				if (At(pos) != '}')
					throw Error("'}' expected");
				pos++;
			}
			reference.Raw = text.Substring(start, pos - start);
			return reference;
		}

		#region Expressions

		private Expr ParseExpression()
		{
			Expr left = ParseAnd();
			// Besides the symbols, only the words and and or are read; NVelocity's not, eq, ne,
			// lt, gt, le and ge are not, so an expression using them fails to parse.
			while (Operator("||") || Word("or"))
				left = new BinaryExpr { Op = "||", Left = left, Right = ParseAnd() };
			return left;
		}

		private Expr ParseAnd()
		{
			Expr left = ParseNot();
			while (Operator("&&") || Word("and"))
				left = new BinaryExpr { Op = "&&", Left = left, Right = ParseNot() };
			return left;
		}

		private Expr ParseNot()
		{
			SkipSpace();
			if (At(pos) == '!' && At(pos + 1) != '=')
			{
				pos++;
				return new UnaryExpr { Operand = ParseNot() };
			}
			return ParseCompare();
		}

		private Expr ParseCompare()
		{
			Expr left = ParseAdditive();
			foreach (string op in new[] { "==", "!=", "<=", ">=", "<", ">" })
				if (Operator(op))
					return new BinaryExpr { Op = op, Left = left, Right = ParseAdditive() };
			return left;
		}

		private Expr ParseAdditive()
		{
			Expr left = ParseMultiplicative();
			while (true)
			{
				if (Operator("+"))
					left = new BinaryExpr { Op = "+", Left = left, Right = ParseMultiplicative() };
				else if (Operator("-"))
					left = new BinaryExpr { Op = "-", Left = left, Right = ParseMultiplicative() };
				else
					return left;
			}
		}

		private Expr ParseMultiplicative()
		{
			Expr left = ParsePrimary();
			while (true)
			{
				string op = Operator("*") ? "*" : Operator("/") ? "/" : Operator("%") ? "%" : null;
				if (op == null)
					return left;
				left = new BinaryExpr { Op = op, Left = left, Right = ParsePrimary() };
			}
		}

		private bool Operator(string op)
		{
			SkipSpace();
			if (string.CompareOrdinal(text, pos, op, 0, op.Length) != 0)
				return false;
			// "<" is no match for "<=", "!" none for "!=", "=" none for "=="
			if (op.Length == 1 && (At(pos + 1) == '=' && "<>!=".IndexOf(op[0]) >= 0))
				return false;
			pos += op.Length;
			return true;
		}

		private bool Word(string word)
		{
			SkipSpace();
			if (string.CompareOrdinal(text, pos, word, 0, word.Length) != 0 || IdentPart(At(pos + word.Length)))
				return false;
			pos += word.Length;
			return true;
		}

		private Expr ParsePrimary()
		{
			SkipSpace();
			char c = At(pos);
			if (c == '(')
			{
				pos++;
				Expr inner = ParseExpression();
				Expect(')');
				return inner;
			}
			if (c == '$')
			{
				RefExpr reference = ParseReference();
				if (reference == null)
					throw Error("reference expected");
				return reference;
			}
			if (c == '"' || c == '\'')
			{
				int end = text.IndexOf(c, pos + 1);
				if (end < 0)
					throw Error("unterminated string");
				string content = text.Substring(pos + 1, end - pos - 1);
				pos = end + 1;
				if (c == '\'')
					return new LiteralExpr { Value = content };
				return new StringExpr { Parts = new Parser(name, content).ParseAll() };
			}
			if (char.IsDigit(c) || (c == '-' && char.IsDigit(At(pos + 1))))
			{
				int start = pos;
				pos++;
				while (char.IsDigit(At(pos)))
					pos++;
				bool real = At(pos) == '.' && char.IsDigit(At(pos + 1));
				if (real)
				{
					pos++;
					while (char.IsDigit(At(pos)))
						pos++;
				}
				string number = text.Substring(start, pos - start);
				if (real)
					return new LiteralExpr { Value = double.Parse(number, CultureInfo.InvariantCulture) };
				long value = long.Parse(number, CultureInfo.InvariantCulture);
				return new LiteralExpr { Value = value >= int.MinValue && value <= int.MaxValue ? (object)(int)value : value };
			}
			if (Word("true"))
				return new LiteralExpr { Value = true };
			if (Word("false"))
				return new LiteralExpr { Value = false };
			if (Word("null"))
				return new LiteralExpr { Value = null };
			// List literals and ranges such as [1..3], which NVelocity accepts, end here with a
			// parse error.
			throw Error("expression expected");
		}

		#endregion
	}

	#endregion

	#region Rendering

	internal class Renderer
	{
		private readonly Dictionary<string, object> values;

		public Renderer(Dictionary<string, object> values)
		{
			this.values = values;
		}

		public void Render(List<Node> nodes, TextWriter writer)
		{
			foreach (Node node in nodes)
			{
				if (node is TextNode)
					writer.Write(((TextNode)node).Text);
				else if (node is RefNode)
				{
					RefExpr reference = ((RefNode)node).Ref;
					object value = Evaluate(reference);
					if (value != null)
						writer.Write(ToText(value));
					else if (!reference.Quiet)
						writer.Write(reference.Raw);
				}
				else if (node is SetNode)
				{
					SetNode set = (SetNode)node;
					object value = Evaluate(set.Value);
					// a null value leaves the name as it was
					if (value != null)
						values[set.Name] = value;
				}
				else if (node is IfNode)
				{
					IfNode ifNode = (IfNode)node;
					int i = 0;
					while (i < ifNode.Conditions.Count && !IsTrue(Evaluate(ifNode.Conditions[i])))
						i++;
					if (i < ifNode.Conditions.Count)
						Render(ifNode.Bodies[i], writer);
					else if (ifNode.Else != null)
						Render(ifNode.Else, writer);
				}
				else if (node is ForeachNode)
					RenderForeach((ForeachNode)node, writer);
			}
		}

		private void RenderForeach(ForeachNode node, TextWriter writer)
		{
			object source = Evaluate(node.Source);
			IEnumerable items = source is IDictionary ? ((IDictionary)source).Values : source is string ? null : source as IEnumerable;
			if (items == null)
				return;
			object oldItem, oldCount;
			bool hadItem = values.TryGetValue(node.Name, out oldItem);
			bool hadCount = values.TryGetValue("velocityCount", out oldCount);
			int count = 1;
			foreach (object item in items)
			{
				values[node.Name] = item;
				values["velocityCount"] = count++;
				Render(node.Body, writer);
			}
			if (hadItem) values[node.Name] = oldItem; else values.Remove(node.Name);
			if (hadCount) values["velocityCount"] = oldCount; else values.Remove("velocityCount");
		}

		private static string ToText(object value)
		{
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		private static bool IsTrue(object value)
		{
			if (value == null)
				return false;
			if (value is bool)
				return (bool)value;
			return true;
		}

		private object Evaluate(Expr expr)
		{
			if (expr is LiteralExpr)
				return ((LiteralExpr)expr).Value;
			if (expr is StringExpr)
			{
				StringWriter writer = new StringWriter(CultureInfo.InvariantCulture);
				Render(((StringExpr)expr).Parts, writer);
				return writer.ToString();
			}
			if (expr is RefExpr)
				return EvaluateReference((RefExpr)expr);
			if (expr is UnaryExpr)
				return !IsTrue(Evaluate(((UnaryExpr)expr).Operand));
			BinaryExpr binary = (BinaryExpr)expr;
			switch (binary.Op)
			{
				case "&&":
					return IsTrue(Evaluate(binary.Left)) && IsTrue(Evaluate(binary.Right));
				case "||":
					return IsTrue(Evaluate(binary.Left)) || IsTrue(Evaluate(binary.Right));
			}
			object left = Evaluate(binary.Left);
			object right = Evaluate(binary.Right);
			switch (binary.Op)
			{
				case "==":
					return AreEqual(left, right);
				case "!=":
					return !AreEqual(left, right);
				case "<":
				case ">":
				case "<=":
				case ">=":
					{
						if (left == null || right == null)
							return false;
						int c = IsNumber(left) && IsNumber(right)
							? Convert.ToDouble(left, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(right, CultureInfo.InvariantCulture))
							: string.CompareOrdinal(ToText(left), ToText(right));
						return binary.Op == "<" ? c < 0 : binary.Op == ">" ? c > 0 : binary.Op == "<=" ? c <= 0 : c >= 0;
					}
			}
			return Arithmetic(binary.Op, left, right);
		}

		private static bool IsNumber(object value)
		{
			return value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
				|| value is long || value is ulong || value is float || value is double || value is decimal;
		}

		private static bool IsIntegral(object value)
		{
			return IsNumber(value) && !(value is float || value is double || value is decimal);
		}

		private static bool AreEqual(object left, object right)
		{
			if (left == null || right == null)
				return left == right;
			if (IsNumber(left) && IsNumber(right))
				return Convert.ToDecimal(left, CultureInfo.InvariantCulture) == Convert.ToDecimal(right, CultureInfo.InvariantCulture);
			if (left.GetType() == right.GetType())
				return left.Equals(right);
			return ToText(left) == ToText(right);
		}

		/// <summary>
		/// Whole numbers stay whole (int when they fit); null when an operand is no number or a
		/// division is by zero.
		/// </summary>
		private static object Arithmetic(string op, object left, object right)
		{
			if (!IsNumber(left) || !IsNumber(right))
				return null;
			if (IsIntegral(left) && IsIntegral(right))
			{
				long a = Convert.ToInt64(left, CultureInfo.InvariantCulture), b = Convert.ToInt64(right, CultureInfo.InvariantCulture);
				if ((op == "/" || op == "%") && b == 0)
					return null;
				long r = op == "+" ? a + b : op == "-" ? a - b : op == "*" ? a * b : op == "/" ? a / b : a % b;
				return r >= int.MinValue && r <= int.MaxValue ? (object)(int)r : r;
			}
			double x = Convert.ToDouble(left, CultureInfo.InvariantCulture), y = Convert.ToDouble(right, CultureInfo.InvariantCulture);
			if ((op == "/" || op == "%") && y == 0)
				return null;
			return op == "+" ? x + y : op == "-" ? x - y : op == "*" ? x * y : op == "/" ? x / y : x % y;
		}

		/// <summary>
		/// The value of $root.a.b(...): null when a name is unknown or a step gives null.
		/// </summary>
		private object EvaluateReference(RefExpr reference)
		{
			object current;
			if (!values.TryGetValue(reference.Root, out current))
				return null;
			for (int i = 0; i < reference.Names.Count && current != null; i++)
			{
				List<Expr> args = reference.Args[i];
				if (args == null)
					current = GetProperty(current, reference.Names[i]);
				else
				{
					object[] argValues = new object[args.Count];
					for (int j = 0; j < args.Count; j++)
						argValues[j] = Evaluate(args[j]);
					current = Invoke(current, reference.Names[i], argValues);
				}
			}
			return current;
		}

		private static object GetProperty(object target, string name)
		{
			IDictionary dictionary = target as IDictionary;
			if (dictionary != null && dictionary.Contains(name))
				return dictionary[name];
			Type type = target.GetType();
			PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
			if (property == null)
				foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
					if (string.Compare(p.Name, name, StringComparison.OrdinalIgnoreCase) == 0 && p.GetIndexParameters().Length == 0)
					{
						property = p;
						break;
					}
			if (property != null && property.GetIndexParameters().Length == 0)
				return Call(() => property.GetValue(target, null));
			FieldInfo field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
			if (field != null)
				return field.GetValue(target);
			// getName() / isName()
			foreach (string prefix in new[] { "get", "is" })
			{
				object result;
				if (TryInvoke(target, prefix + name, new object[0], out result))
					return result;
			}
			return null;
		}

		private static object Invoke(object target, string name, object[] args)
		{
			object result;
			return TryInvoke(target, name, args, out result) ? result : null;
		}

		private static bool TryInvoke(object target, string name, object[] args, out object result)
		{
			result = null;
			foreach (MethodInfo method in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				if (string.Compare(method.Name, name, StringComparison.OrdinalIgnoreCase) != 0)
					continue;
				ParameterInfo[] parameters = method.GetParameters();
				if (parameters.Length != args.Length)
					continue;
				object[] converted = new object[args.Length];
				bool fits = true;
				for (int i = 0; i < args.Length && fits; i++)
					fits = TryConvert(args[i], parameters[i].ParameterType, out converted[i]);
				if (!fits)
					continue;
				result = Call(() => method.Invoke(target, converted));
				return true;
			}
			return false;
		}

		private static bool TryConvert(object value, Type type, out object converted)
		{
			converted = value;
			if (value == null)
				return !type.IsValueType;
			if (type.IsInstanceOfType(value))
				return true;
			try
			{
				if (type.IsEnum)
					converted = value is string ? Enum.Parse(type, (string)value, true) : Enum.ToObject(type, value);
				else if (value is IConvertible && (type.IsPrimitive || type == typeof(string) || type == typeof(decimal)))
					converted = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
				else
					return false;
				return true;
			}
			catch (System.Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// A member that throws passes on its own exception, not the reflection wrapper.
		/// </summary>
		private static object Call(Func<object> call)
		{
			try
			{
				return call();
			}
			catch (TargetInvocationException e)
			{
				// NVelocity wraps an exception thrown by a called member in a
				// MethodInvocationException; here the member's own exception reaches the caller of
				// Merge.
				throw e.InnerException;
			}
		}
	}

	#endregion
}
