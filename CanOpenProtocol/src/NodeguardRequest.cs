/*
 * Represents a node-guarding request on COB-ID 0x701..0x77F as a stream that waits for one
 * response. The stream starts in Waiting, with lastPackageTime set at construction. Each later
 * frame passes through StreamSegment, which hands a frame from the same node to NodeguardResponse
 * and moves the status to Received. Otherwise, once more than Timeout milliseconds have passed, it
 * moves the status to Timeouted. GetPackages and PackageCount expose the single response.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using CanUserFilter;
using CommBase.Protocol;

namespace CanOpenProtocol {
	class NodeguardRequest : ICanOpenPackage, IStream {
		/// <summary>
		/// Timeout is in milliseconds and is compared against the time since construction.
		/// </summary>
		const int Timeout = 1000;
		CanComm.ICanPackage canPackage;
		IPackage response;
		Status status = Status.Waiting;
		/// <summary>
		/// This is set only at construction, so the timeout counts from when the request was seen,
		/// not from the last frame.
		/// </summary>
		DateTime lastPackageTime = DateTime.Now;


		public static bool Check( CanComm.ICanPackage canPackage ) {
			return ( canPackage.COBID >= 0x700 + 1 ) && ( canPackage.COBID <= 0x77f );
		}

		private NodeguardRequest( CanComm.ICanPackage canPackage ) {
			this.canPackage = canPackage;

		}

		public static NodeguardRequest Make( CanComm.ICanPackage canPackage, out IError[] error ) {
			NodeguardRequest p = new NodeguardRequest( canPackage );
			error = null;
			return p;
		}

		public IStream Stream {
			get { return null; }
		}

		public int Node {
			get { return canPackage.COBID - 0x700; }
		}

		public CommBase.ICommPackage CommPackage {
			get { return canPackage; }
		}

		public string Object {
			get { return "Nodeguard request"; }
		}

		public string Description {
			get { return string.Format(RM.GetString( "nodeNo" ), Node); }
		}

		public IField[] GetFields() {
			return null;
		}

		public object Properties {
			get {
				return new PackagePropertyBag( this );
			}
		}

		public CanOpenInfo.KindOf KindOf {
			get { return CanOpenInfo.KindOf.NodeguardRequest; }
		}

		public IPackage StreamSegment(CommBase.ICommPackage canPackage, out IError[] error) {
			error = null;

			// The match is tested before the timeout, so a frame from the node still becomes the
			// response even after the status has turned Timeouted.
			if (NodeguardResponse.Check(this, (CanComm.ICanPackage)canPackage)) {
				IPackage response = NodeguardResponse.Make(this, (CanComm.ICanPackage)canPackage, out error);
				this.response = response;
				status = Status.Received;
				return this.response;
			}
			// The timeout is detected only when a non-matching frame arrives; the status does not
			// change on its own.
			if (DateTime.Now - lastPackageTime > new TimeSpan(0, 0, 0, 0, Timeout))
				status = Status.Timeouted;

			return null;
		}

		public IPackage[] GetPackages() {
			if (response == null)
				return new IPackage[0];
			return new IPackage[] { response };
		}

		public int PackageCount {
			get { return ( response == null ) ? 0 : 1; }
		}

		public CommBase.Protocol.Status Status {
			get { return status; }
		}

		string IStream.Description {
			get {
				string text = string.Empty;
				switch ( status ) {
					case Status.Waiting:
						text = RM.GetString( "desc.waitingForResponse" );
						break;
					case Status.Received:
						// For Received, the text is the response's decoded state. Any other
						// package type yields the invalid-response text.
						text = ( response is NodeguardResponse ) ? ( response as NodeguardResponse ).Status : RM.GetString( "nodeguard.response.invalid" );
						break;
					case Status.Timeouted:
						text = RM.GetString( "desc.timedOut" );
						break;
					case Status.Aborted:
						text = RM.GetString( "desc.aborted" );
						break;
				}
				return string.Format( RM.GetString( "desc.nodeguardRequestNode" ), Node, text );
			}
		}
	}
}
