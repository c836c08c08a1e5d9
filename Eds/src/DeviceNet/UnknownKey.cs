/*
 * Keeps a key the reader does not model, so it can be written back out. GetValues turns a sibling
 * chain of AST nodes into a nested ArrayList: leaf nodes become OptAny wrappers, and nodes with
 * children become sub-lists. Save passes the first value to KeywordC, then walks every value,
 * bracketing sub-lists with OpenCurly and CloseCurly.
 */
using System;
using System.Collections;
using Eds.DeviceNet.Reader;
using antlr.collections;
using Eds.DeviceNet.OptionalTypes;

namespace Eds.DeviceNet
{
	public class UnknownKey
	{
		private string Name = string.Empty;
		private ArrayList values = new ArrayList();

		public UnknownKey(AST name)
		{
			Name = name.getText();
		}

		public void AddValue(AST vals)
		{
			// This replaces the list rather than adding to it, so only the last call's values are
			// kept.
			values = GetValues(vals);
		}

		private ArrayList GetValues(AST vals)
		{
			ArrayList vals2 = new ArrayList();
			while(vals != null)
			{
				AST child = vals.getFirstChild();
				if (child != null)
					vals2.Add(GetValues(child));
				else
				{
					OptAny v = new OptAny(vals);
					vals2.Add(v);
				}
				vals = vals.getNextSibling();
			}
			return vals2;
		}

		#region OptAny class

		private class OptAny : AstHandle, IAmOptional
		{
			private const int TokenNone = 47;
			private const int TokenString = 28;
			private const int TokenCharacter = 29;

			private bool valid;
			private int type;
			private string text;

			public OptAny() { text = string.Empty; }
			public OptAny(AST ast) 
			{
				// A TokenNone node gives an invalid value, and ToString then returns an empty
				// string.
				valid = (ast.Type != TokenNone);
				AssignAst(ast);
				type = ast.Type;
				text = ast.getText();
			}

			#region IAmOptional Members

			public bool Valid
			{
				get { return valid; }
			}

			#endregion

			public override string ToString()
			{
				if (!valid)
					return string.Empty;
				switch (type)
				{
					case TokenString:
					case TokenCharacter:
						// String and character tokens are wrapped in double quotes, and every
						// other type prints its raw text.
						return "\"" + text + "\"";
					default:
						return text;
				}
			}
		}

		#endregion


		internal void Save(EdsFormatter formatter)
		{
			if (values == null || values.Count < 1)
				return;
			// When the first value is a nested list, an empty OptAny goes to KeywordC instead; it
			// is invalid, so it prints as empty.
			OptAny v1 = values[0] is OptAny ? (OptAny)values[0] : new OptAny();
			formatter.KeywordC(Name, v1);
			Save(formatter, values);
		}

		private void Save(EdsFormatter formatter, ArrayList vals)
		{
			if (vals == null)
				return;
			foreach (object o in vals)
				if (o is OptAny)
					formatter.EntryC((OptAny)o);
				else
				{
					formatter.OpenCurly();
					Save(formatter, (ArrayList)o);
					formatter.CloseCurly();
				}
		}
	}
}
