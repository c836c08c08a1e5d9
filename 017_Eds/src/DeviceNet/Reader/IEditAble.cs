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
		string[] CanAdd(Eds.DeviceNet.MyAST ast);
		bool CanRemove(Eds.DeviceNet.MyAST ast);
		Eds.DeviceNet.MyAST Add(Eds.DeviceNet.MyAST ast);
		void Remove(Eds.DeviceNet.MyAST ast);
	}
}
