/*
 * Object directory for a DCF, adding the commissioning record from the [DeviceComissioning]
 * section to what the base ObjectDirectory holds; DcfReader.CreateObjectDirectory builds it after
 * the sections are read.
 */
using Command;

namespace Eds.ObjDir
{
	/// <summary>
	/// Summary description for DcfObjectDirectory.
	/// </summary>
	public class DcfObjectDirectory : ObjectDirectory
	{
		#region Private member

        private DeviceComissioning deviceComissioning;

		#endregion

		//-------------------------------------------------------------------------------------------
		#region Properties

        public DeviceComissioning DeviceComissioning
        {
            get { return deviceComissioning; }
        }

        /// <summary>
        /// Hides the base FileInfo and casts it, which throws InvalidCastException if the directory
        /// was built with a plain FileInfo rather than a DcfFileInfo.
        /// </summary>
        public DcfFileInfo FileInfo
        {
            get { return (DcfFileInfo) base.FileInfo; }
        }
		#endregion

		// **************************************************************************************

		#region Constructor

        public DcfObjectDirectory(DeviceComissioning deviceComissioning, FileInfo fileInfo, DeviceInfo deviceInfo,
								  DummyUsageInfo dummyUsageInfo, SortedObjectInfoCollection objects,UnknownSectionInfoCollection unknownSections)
            : base(fileInfo, deviceInfo, dummyUsageInfo, objects, unknownSections)
		{
            this.deviceComissioning = deviceComissioning;
		}

		#endregion
    }
}
