namespace Eds.DeviceNet
{
	/// <summary>
	/// This interface is required by IMember editors that can contain
	/// sub-members. Provides the necessary commands to manipulate the 
	/// contained members.
	/// </summary>
	public interface IContainMembers
	{
		/// <summary>
		/// Operations an editor uses on the members it contains.
		/// </summary>
		void Add (AssemNode.Member member);
		void Remove (AssemNode.Member member);
		bool ICanMove { get; }
		int Number { get; }
		/// <summary>
		/// The updn flag picks the direction; the result reports whether the move happened.
		/// </summary>
		bool Move (AssemNode.Member member, bool updn);
	}
}
