using System;
using System.IO;
using System.Reflection;
using ControlsBase;
using CanOpenProtocol;

namespace CanAccess
{
	public class MatchBusInfoEds
	{
		private MatchBusInfoEds() { }


        /// <summary>
        /// Both names are resolved against the executable's folder, with "\.\" collapsed and
        /// compared case-insensitively. The device file matches either the .eds or .edd form of
        /// fileName, so "dev.edd" matches a device using "dev.eds". An empty fileName never
        /// matches.
        /// </summary>
        public static bool IsEdsUsedByDevice(string fileName, BusInfo.Device device)
		{
			if (fileName.Length == 0)
				return false;
			string executingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string filePath = Path.Combine(executingPath, fileName).Replace("\\.\\", "\\");
			string edsPath = Path.ChangeExtension(filePath, ".eds");
			string eddPath = Path.ChangeExtension(filePath, ".edd");
			string deviceEds = Path.Combine(executingPath, device.EdsFileName).Replace("\\.\\", "\\");
			return (string.Compare(deviceEds, edsPath, true) == 0 ||
				string.Compare(deviceEds, eddPath, true) == 0);
		}

		/// <summary>
		/// matches old assumption that device and eds go together
		/// </summary>
		/// <param name="fileName">name of eds</param>
		/// <param name="busInfo">list of devices</param>
		/// <param name="checkFirst">device of interest</param>
		public static BusInfo.Device FindDeviceUsingEds(string fileName, BusInfo busInfo, BusInfo.Device checkFirst)
		{
			// checkFirst wins over any other device using the same file. Otherwise the first match
			// in Devices order is returned.
			if (checkFirst != null)
				if (IsEdsUsedByDevice(fileName, checkFirst))
					return checkFirst;

			foreach (BusInfo.Device device in busInfo.Devices)
			{
				if (IsEdsUsedByDevice(fileName, device))
					return device;
			}
			return null;
		}

		/// <summary>
		/// matches a loaded eds file to a device from CCD.
		/// If more than one eds is loaded, function will prefer the one 
		/// that is active.
		/// </summary>
		public static IDocument FindEdsDocument(BusInfo.Device device, IDocumentContainer documents)
		{
			if (device == null || string.IsNullOrEmpty(device.EdsFileName))
				return null;

			// The active document is preferred only if it is an EDS document.
			if (documents.Active != null && documents.Active.Type == DocumentType.EdsFile)
			{
				if (IsEdsUsedByDevice(documents.Active.FileName, device))
					return documents.Active;
			}

			string executingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string filePath = Path.Combine(executingPath, device.EdsFileName).Replace("\\.\\", "\\");
			string edsPath = Path.ChangeExtension(filePath, ".eds");
			string eddPath = Path.ChangeExtension(filePath, ".edd");

			IDocument document;

			// An .edd document takes precedence over an .eds document of the same name.
			if ((document = documents.GetDocument(eddPath)) != null)
				return document;
			if ((document = documents.GetDocument(edsPath)) != null)
				return document;
			return null;
		}




	}
}
