/*
 * After the AST has been turned into a DnEds, this links each enum entry to the parameter node
 * that has the same Number. Six passes pair the own, proxy and proxied enum lists, and then their
 * linear variants, with the matching node list. An entry with no matching node is skipped. The
 * linear passes run last, so they overwrite any EnumEntry set earlier for the same number.
 */
namespace Eds.DeviceNet.Reader {
	public class FixAstToEds {
		/// <summary>
		/// Model whose parameter nodes are changed in place.
		/// </summary>
		DnEds eds;

		public FixAstToEds(DnEds eds) {
			this.eds = eds;
		}
		// Assigns speciphic parameter enum entries to parameters
		public void MatchParamEnum() {
			// Match own enums
			foreach (EnumEntry enumEntry in eds.ParamsSection.Enums) {
				foreach (ParamNode paramNode in eds.ParamsSection.ParamNodes)
					if (paramNode.Number == enumEntry.Number) {
						// Linear search: each entry costs up to one full scan of the node list.
						paramNode.EnumEntry = enumEntry;
						// Only the first node with this number gets the entry, so later duplicates
						// stay unlinked.
						break;
					}
			}
			// Match proxy enums
			foreach (EnumEntry enumEntry in eds.ParamsSection.ProxyEnums) {
				foreach (ProxyParamNode paramNode in eds.ParamsSection.ProxyParamNodes)
					if (paramNode.Number == enumEntry.Number) {
						paramNode.EnumEntry = enumEntry;
						break;
					}
			}
			// Match proxied enums
			foreach (EnumEntry enumEntry in eds.ParamsSection.ProxiedEnums) {
				foreach (ProxiedParamNode paramNode in eds.ParamsSection.ProxiedParamNodes)
					if (paramNode.Number == enumEntry.Number) {
						paramNode.EnumEntry = enumEntry;
						break;
					}
			}
			// Match linear own enums
			foreach (EnumEntry enumEntry in eds.ParamsSection.LinearEnums) {
				foreach (ParamNode paramNode in eds.ParamsSection.ParamNodes)
					if (paramNode.Number == enumEntry.Number) {
						paramNode.EnumEntry = enumEntry;
						break;
					}
			}
			// Match linear proxy enums
			foreach (EnumEntry enumEntry in eds.ParamsSection.LinearProxyEnums) {
				foreach (ProxyParamNode paramNode in eds.ParamsSection.ProxyParamNodes)
					if (paramNode.Number == enumEntry.Number) {
						paramNode.EnumEntry = enumEntry;
						break;
					}
			}
			// Match linear proxied enums
			foreach (EnumEntry enumEntry in eds.ParamsSection.LinearProxiedEnums) {
				foreach (ProxiedParamNode paramNode in eds.ParamsSection.ProxiedParamNodes)
					if (paramNode.Number == enumEntry.Number) {
						paramNode.EnumEntry = enumEntry;
						break;
					}
			}
		}
	}
}
