namespace Eds.DeviceNet
{
	/// <summary>
	/// Class that we can filter out on format, hence the empty constructor / vars.
	/// </summary>
	public class ProxiedParamNode : ParamNode
	{
		/// <summary>
		/// Calls the base constructor, whose InitRequired call reaches the empty override below.
		/// </summary>
		public ProxiedParamNode(int number) : base(number) { }

		/// <summary>
		/// Fills no defaults, so only fields set explicitly carry values, both at construction and
		/// in Save.
		/// </summary>
		protected override void InitRequired() { }

		/// <summary>
		/// Gives proxied entries their own keywords, so number 3 writes "ProxiedParam3" and its
		/// enum uses "ProxiedEnum".
		/// </summary>
		protected override string EntryPrefix { get { return "ProxiedParam"; } }
		protected override string EnumPrefix { get { return "ProxiedEnum"; } }
	}
}
