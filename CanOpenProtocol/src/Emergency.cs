/*
 * Decodes a CANopen emergency (EMCY) frame for display. Check recognises one by comparing its
 * COB-ID with the device's Emcy value. Make wraps it and marks frames whose data isn't exactly 8
 * bytes as invalid, with one error. The two-byte error code, the error register byte and the
 * manufacturer-specific bytes are read from the frame on each access and turned into fields and a
 * text description.
 */
using System;
using System.Text;
using CanUserFilter;
using CommBase;
using CommBase.Protocol;
using CanComm;
using Can;
using CanOpenProtocol;


namespace CanOpenProtocol
{
	/// <summary>
	/// Summary description for Emergency.
	/// </summary>
	public class Emergency : ICanOpenPackage
	{
		private ICanPackage package;
		private IDeviceInfo deviceInfo;
		private Emergency(ICanPackage package, IDeviceInfo deviceInfo)
		{
			this.package = package;
			this.deviceInfo = deviceInfo;
		}
		public static IPackage Make(ICanPackage canPackage, IDeviceInfo deviceInfo, out IError[] error)
		{
			// error stays null unless the length check below fails.
			error = null;
			IPackage package = new Emergency(canPackage, deviceInfo);

			if(canPackage.Data.Length != 8)
			{
				package = InvalidPackage.Make(package);
				error = new IError[]{new ErrorPackage(CommBase.Protocol.ErrorLevel.Error, RM.GetString("cao.analyze.error.emcy.length"), package, null, string.Empty)};
			}
			return package;
		}
		public static bool Check(ICanPackage canPackage, IDeviceInfo deviceInfo)
		{
			return canPackage.COBID == deviceInfo.Emcy;
		}

		#region IPackage Members

		public IStream Stream
		{
			get { return null; }
		}

		public ICommPackage CommPackage
		{
			get { return this.package; }
		}

		public int Node
		{
			get { return this.deviceInfo.Node; }
		}

		public string Object
		{
			get { return "EMCY"; }
		}

		public string Description
		{
			get 
			{
				// Frames too short to hold an error code get a fixed invalid-code text.
				return IsErrorCodeValid ?
					GetErrorDescription(this.ErrorCode) :
					RM.GetString("err.invalidErrorCode");
			}
		}

		public IField[] GetFields()
		{
			// calculate manufacturer error field
			ulong manError = 0;
			// Bytes 3 onward are packed little-endian, with byte 3 in the lowest 8 bits: Data[3] =
			// 0x12 and Data[4] = 0x34 give 0x3412. An 8-byte frame contributes 5 bytes, and a
			// frame of 3 bytes or fewer gives 0.
			for(int i = 3; i < this.package.Data.Length; i ++)
			{
				ulong value = (ulong)this.package.Data[i] << ((i-3) * 8);
				manError |= value; 
			}

					
			// The masks cover frame bytes 0-1, 2 and 3-7 when byte 0 is read as the highest-order
			// byte of a 64-bit value. An invalid code or register shows a placeholder text instead
			// of a value.
			return new IField[]{
				new Field(0xFFFF000000000000, RM.GetString("errorCode"), 
					IsErrorCodeValid ? this.ErrorCode.ToString("X", System.Globalization.CultureInfo.CurrentUICulture) : RM.GetString("invalid"), 
					RM.GetString("typeOfEmergency")),
				new Field(0xFFFF000000000000, RM.GetString("errorText"), 
					IsErrorCodeValid ? this.GetErrorDescription(this.ErrorCode) : RM.GetString("invalid"), 
					RM.GetString("typeOfEmergency")),
				new Field(0xFF0000000000, RM.GetString("errorRegister(hex)"), 
					IsErrorRegValid ? this.ErrorRegister.ToString("X", System.Globalization.CultureInfo.CurrentUICulture) : RM.GetString("invalid"), 
					RM.GetString("errorRegister")),
				new Field(0xFFFFFFFFFF, RM.GetString("manErrorField"), 
					manError.ToString("X", System.Globalization.CultureInfo.CurrentUICulture),
					RM.GetString("manufacturerspecificErrorField"))};
		}

		public object Properties
		{
			// A new property bag is built on each read.
			get { return new PackagePropertyBag(this); }
		}

		#endregion

		#region ICanOpenPackage Members

		public CanUserFilter.CanOpenInfo.KindOf KindOf
		{
			get { return CanUserFilter.CanOpenInfo.KindOf.Emergency; }
		}

		#endregion

		#region Private functions

		private bool IsErrorCodeValid
		{
			get { return this.package.Data.Length >= 2; }
		}

		private ushort ErrorCode
		{
			// The code is little-endian, so bytes 0x10, 0x81 give 0x8110. Fewer than two bytes
			// give 0.
			get	{ return IsErrorCodeValid ?
						(ushort)(this.package.Data[0] | this.package.Data[1] << 8) :
						(ushort)0; }
		}

		private bool IsErrorRegValid
		{
			get { return this.package.Data.Length >= 3; }
		}

		private byte ErrorRegister
		{
			get { return IsErrorRegValid ? this.package.Data[2] : (byte)0; }
		}

		/// <summary>
		/// Full codes that have their own text are matched first. Any other code is described by
		/// its high byte alone: 0x8130 gets its own text, 0x8111 falls back to the 0x8100
		/// communication text, and 0x2310 to 0x2300. A high byte that isn't listed, as in 0x5100,
		/// gives the unknown-error text.
		/// </summary>
		private string GetErrorDescription(ushort errorCode)
		{
			// first check for complete status codes
			switch (errorCode)
			{
				case 0x8110:
					return RM.GetString("err.canOverrun");
				case 0x8120:
					return RM.GetString("err.ErrorPassiveMode");
				case 0x8130:
					return RM.GetString("err.lifeGuardErrororHeartbeatError");
				case 0x8140:
					return RM.GetString("err.recoveredFromBusoff");
				case 0x8150:
					return RM.GetString("err.transmitCOBIDcollision");
				case 0x8210:
					return RM.GetString("err.pdoNotProcessed");
				case 0x8220:
					return RM.GetString("err.pdoLengthExceeded");
			}

			// then only evaluate the main code
			switch ((ushort)(errorCode & 0xFF00))
			{
				case 0x0000:
					return RM.GetString("err.errorResetorNoError");
				case 0x1000:
					return RM.GetString("err.genericError");
				case 0x2000:
					return RM.GetString("err.current");
				case 0x2100:
					return RM.GetString("err.currentDeviceInputSide");
				case 0x2200:
					return RM.GetString("err.currentInsideTheDevice");
				case 0x2300:
					return RM.GetString("err.currentDeviceOutputSide");
				case 0x3000:
					return RM.GetString("err.voltage");
				case 0x3100:
					return RM.GetString("err.mainsVoltage");
				case 0x3200:
					return RM.GetString("err.voltageInsideTheDevice");
				case 0x3300:
					return RM.GetString("err.outputVoltage");
				case 0x4000:
					return RM.GetString("err.temperature");
				case 0x4100:
					return RM.GetString("err.ambientTemperature");
				case 0x4200:
					return RM.GetString("err.deviceTemeperature");
				case 0x5000:
					return RM.GetString("err.deviceHardware");
				case 0x6000:
					return RM.GetString("err.deviceSoftware");
				case 0x6100:
					return RM.GetString("err.internalSoftware");
				case 0x6200:
					return RM.GetString("err.userSoftware");
				case 0x6300:
					return RM.GetString("err.dataSet");
				case 0x7000:
					return RM.GetString("err.additionalModules");
				case 0x8000:
					return RM.GetString("err.monitoring");
				case 0x8100:
					return RM.GetString("err.communication");
				case 0x8200:
					return RM.GetString("err.protocolError");
				case 0x9000:
					return RM.GetString("err.externalError");
				case 0xF000:
					return RM.GetString("err.additionalFunctions");
				case 0xFF00:
					return RM.GetString("err.deviceSpecific");
			}

			return RM.GetString("err.unknownError");
		}
		#endregion

	}
}
