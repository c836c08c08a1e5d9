using CanComm;

namespace CanUserFilter {
	/// <summary>
	/// Lets a filter supply its display name in place of its type name.
	/// </summary>
	public interface IFilterName {
		string Name { get; }
	}


	/// <summary>
	/// Lets a filter hide all of its items depending on values seen in CANopen messages.
	/// </summary>
	public interface IFilterCanSuppressAll {
		/// <summary>
		/// Called to check if all filter items shall be suppressed. As this filter is based on
		/// the value of some variables  in CANOpen messages, this is the only way of handling
		/// this kind of selective filtering.
		/// </summary>
		/// <returns>True to suppress item, otherwise false.</returns>
		bool IsSuppressAllActive();
	}


	/// <summary>
	/// Lets a double-click stop an item from moving to the top each time it is received.
	/// </summary>
	public interface IFilterCanSuppressRising {
		/// <summary>
		/// Called to inform about double-click action on this item. This action may be used
		/// to prevent this item from rising to the top of all of these items everytime this
		/// item is received.
		/// </summary>
		/// <param name="suppress">True to suppress item for next message, otherwise false.</param>
		void SuppressRising(bool suppress);
	}

	/// <summary>
	/// Supplies the initial action mask for the filter's menu item.
	/// </summary>
	public interface IFilterMultiActions {
		/// <summary>
		/// Called to initialize the action mask for the MenuItem
		/// </summary>
		/// <returns>Initial value for the MenuItems action mask and type</returns>
		int GetActionIndex();
	}
}
