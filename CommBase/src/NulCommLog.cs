using System;

namespace CommBase
{
	/// <summary>
	/// Provides an \ref ICommLog "ICommLog" object which does nothing at all.
	/// </summary>
	/// <remarks>
	/// <para id="description">
	/// The \ref NulCommLog class provides an \ref ICommLog "ICommLog" object that
	/// does nothing at all.  It merely counts packages as they are sent and received.
	/// This class is used when no other comm log object is available.
	/// </para>
	/// <para>
	/// The \ref NulCommLog class exists primarily to make other client code simpler.
	/// It allows client code that would otherwise have to perform a null check before
	/// adding a package to the log to simply call the \ref ICommLog object anyway.
	/// </para>
	/// <para>
	/// An object of this class is not thread-safe.  An application must ensure that
	/// only one thread performs an operation at any given moment by using some other
	/// synchronization mechanism.
	/// </para>
	/// <para dependencies>
	/// This class has no external dependencies.
	/// </para>
	/// <para usage>
	/// This class exists for the purpose of providing an \ref ICommLog "ICommLog"
	/// object that does nothing.
	/// </para>
	/// </remarks>
	public class NulCommLog : ICommLog
	{
		/// <summary>
		/// The count of packages that have been added to this object.
		/// </summary>
		private uint count;
		#region Public Properties

		/// <summary>
		/// Get the number of items in this object.
		/// </summary>
		/// 
		/// <value>
		/// The count of the number of items in this object.
		/// </value>
		/// 
		/// <remarks>
		/// <para id="description">
		/// The <code>Count</code> property returns the count of packages
		/// added to this object.  The count is incremented
		/// after a package is added.  The initial value of this
		/// object is 0.
		/// </para>
		/// <para>
		/// No exceptions are expected from this property.
		/// </para>
		/// <para usage>
		/// This property is used to determine the number of packages
		/// that have been added over the life of this object.
		/// </para>
		/// </remarks>
		public uint Count
		{
			get
			{
				// Count is also the ID the next package will get. For example, Sent once and then
				// Received with two packages gives IDs 0, 1 and 2, and Count becomes 3. In the
				// default unchecked context the counter wraps to 0 after UInt32.MaxValue, so IDs
				// can then repeat.
				return count;
			}
		}
		#endregion	//Public Properties
		#region Members

		/// <summary>
		/// Get some packages from this object.
		/// </summary>
		///
		/// <param name="start">The 0-based number of the first package to be requested.</param>
		/// <param name="count">
		/// The number of packages to be requested or <code>Int32.MaxValue</code> (7FFFFFFF hex)
		/// for as many as the specified implementation can provide.
		/// </param>
		/// 
		/// <returns>
		/// Always null, as this object holds no packages.
		/// </returns>
		/// 
		/// <remarks>
		/// <para id="description">
		/// This method always returns null as there are no
		/// packages to return.
		/// </para>
		/// <para>
		/// No exceptions are expected from this method.
		/// </para>
		/// </remarks>
		public ICommPackage[] Get(uint start, int count)
		{
			// Both arguments are ignored, and the result is null rather than an empty array, so
			// callers must check for null before using it.
			return null;
		}
		/// <summary>
		/// Add a single outgoing package to this object.
		/// </summary>
		/// 
		/// <param name="package">
		/// The package which should be added to this object.
		/// </param>
		/// 
		/// <remarks>
		/// <para id="description">
		/// Initializes the ID property of the package passed to this method
		/// with the logical ID that will be assigned to the package.
		/// </para>
		/// <para>
		/// No exceptions are expected from this method.
		/// </para>
		/// </remarks>
		public void Sent(IOutgoingCommPackage package)
		{
			package.ID = count++;
		}
		/// <summary>
		/// Add incoming packages to this object.
		/// </summary>
		/// 
		/// <param name="packages">
		/// The packages which should be added to this object.
		/// </param>
		/// 
		/// <remarks>
		/// <para id="description">
		/// Initializes the ID property of the packages passed to this method
		/// with the logical ID that will be assigned to each package.
		/// </para>
		/// <para>
		/// No exceptions are expected from this method.
		/// </para>
		/// </remarks>
		public void Received(IIncomingCommPackage[] packages)
		{
			// Incoming packages draw IDs from the same counter as Sent, in array order, so
			// outgoing and incoming IDs form one sequence. An empty array leaves the count
			// unchanged; a null array throws before any ID is assigned.
			foreach (IIncomingCommPackage package in packages)
			{
				package.ID = count++;
			}
		}
		#endregion
		#region IDisposable Members

		/// <summary>
		/// Dispose of an instance of a NulCommLog.
		/// </summary>
		/// 
		/// <remarks>
		/// <para id="description">
		/// Dispose of the NulCommLog.
		/// </para>
		/// <para>
		/// No exceptions are expected from this method.
		/// </para>
		/// </remarks>
		public void Dispose()
		{
			// The virtual overload runs first so that a derived class can release its own
			// resources.
			Dispose(true);
			// Finalization is suppressed only after cleanup has run, so a finalizer in a derived
			// class does not repeat it.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Actually dispose of the object.
		/// </summary>
		/// 
		/// <param name="disposing">
		/// true if this method is being called from the Dispose
		/// method or false if this method is being called from
		/// a finalizer.
		/// </param>
		/// 
		/// <remarks>
		/// <para id="description">
		/// Dispose of the object.
		/// </para>
		/// <para>
		/// No exceptions are expected from this method.
		/// </para>
		/// </remarks>
		protected virtual void Dispose(bool disposing)
		{
		}
		#endregion
	}
}
