namespace Eds.DeviceNet
{
	/// <summary>
	/// This interface provides a connection to the AST of the storage class.
	/// </summary>
	public interface IHaveAst
	{
		/// <summary>
		/// Binds the node to its parsed ANTLR tree.
		/// </summary>
		void AssignAst (antlr.collections.AST _t);

		/// <summary>
		/// Comment text kept with the node, with keys for comments before and after it.
		/// </summary>
		string Comment { get; set; }
		string CommentEditKey { get; set; }
		string CommentBeforeKey { get; }
		string CommentAfterKey { get; }
		bool ParentExists { get; }
		string Text { get; }
	}
}
