/*
 * Enumeration of the two device kinds: Usb2Can and Sid.
 */
namespace EvraRel
{
	public enum DeviceEnum
	{
		Usb2Can,

		Sid
	}
}
