/*
 * Declares a CAN adapter: sending, with events for sent, failed and unfiltered received packages,
 * plus status, bit rate selection and detection, and frame-format switches. The WarningLevel
 * aliases share values, so Fatal equals Error and None equals OK.
 */
using System;

using CommBase;

namespace CanComm
{
	public enum WarningLevel { OK, Warning, Error, No = OK, None = OK, Normal = OK, Minor = Warning, Important = Error, Fatal = Error };

	public interface ICanInterface : ICommInterface, IDisposable , System.ICloneable {

		#region Communication
		bool Send(Can.ICanOutgoing package);
    event Can.Delegates.CanOutgoing PackageSent;
    event Can.Delegates.CanOutgoingError PackageSendError;
		event Can.Delegates.CanIncoming PackageReceivedUnfiltered;
		#endregion Communication

		#region Control
		CanStatus[] GetStatus();
		WarningLevel GetWarningLevel(out string warning);

		void Reset();
		IBaudRate[] SupportedBaudRates {get;}
		IBaudRate BaudRate {get; set;}
		bool Passive {get; set;}
		bool TxEcho {get; set;}
    bool CAN20B {get;}
		bool CAN20AoB { get;}
		bool CAN20AuB { get; }
    bool CAN20Aactive {get; set;}
    bool CAN20Bactive {get; set;}
    IBaudRate DetectBaudrate(int timeout);
    bool BaudrateDetectionCapable();
		#endregion Control
	}
}
