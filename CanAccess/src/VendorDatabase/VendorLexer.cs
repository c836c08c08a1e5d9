using System.IO;
using System.Text.RegularExpressions;

namespace CanAccess.VendorDatabase
{
	/// <summary>
	/// Splits the vendor list (XML) into vendor records. Each &lt;vendor&gt; element is one record;
	/// its id (hexadecimal), manufacturer and department come from attributes or child elements
	/// of these names. After nextToken has returned a record token the three fields hold the
	/// record's raw texts (entities are left for the caller to replace).
	/// </summary>
	public class VendorLexer : antlr.TokenStream
	{
		public const int EOF = antlr.Token.EOF_TYPE;
		/// <summary>Token type of one complete vendor record.</summary>
		public const int RECORD = 4;

		static readonly Regex recordRegex = new Regex(@"<vendor\b([^>]*?)(?:/>|>(.*?)</vendor\s*>)",
			RegexOptions.Singleline | RegexOptions.IgnoreCase);
		static readonly Regex attributeRegex = new Regex(@"(\w+)\s*=\s*(?:""([^""]*)""|'([^']*)')");
		static readonly Regex elementRegex = new Regex(@"<(\w+)\b[^>]*>(.*?)</\1\s*>",
			RegexOptions.Singleline);

		public string manufacturer = string.Empty;
		public string department = string.Empty;
		public string vendorID = string.Empty;

		Match next;

		public VendorLexer(Stream stream)
		{
			string text = new StreamReader(stream).ReadToEnd();
			next = recordRegex.Match(text);
		}

		public antlr.Token nextToken()
		{
			if (!next.Success)
				return new antlr.Token(EOF);

			manufacturer = department = vendorID = string.Empty;
			foreach (Match m in attributeRegex.Matches(next.Groups[1].Value))
				SetField(m.Groups[1].Value, m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value);
			foreach (Match m in elementRegex.Matches(next.Groups[2].Value))
				SetField(m.Groups[1].Value, m.Groups[2].Value);

			antlr.Token token = new antlr.Token(RECORD, next.Value);
			next = next.NextMatch();
			return token;
		}

		void SetField(string name, string value)
		{
			switch (name.ToLowerInvariant())
			{
				case "id":
					vendorID = value.Trim();
					break;
				case "manufacturer":
					manufacturer = value;
					break;
				case "department":
					department = value;
					break;
			}
		}
	}
}
