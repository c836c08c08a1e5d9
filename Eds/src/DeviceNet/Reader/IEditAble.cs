namespace Eds.DeviceNet.Reader
{
	/// <summary>
	/// This interface holds that actions that can be taken on a AST node.
	/// </summary>
	public interface IEditAble : IStandard
	{
		/// <summary>
		/// Returns the names of items that can be added under the given node.
		/// </summary>
		string[] CanAdd(Eds.DeviceNet.Reader.MyAST ast);
		bool CanRemove(Eds.DeviceNet.Reader.MyAST ast);
		Eds.DeviceNet.Reader.MyAST Add(Eds.DeviceNet.Reader.MyAST ast);
		void Remove(Eds.DeviceNet.Reader.MyAST ast);
	}
}
