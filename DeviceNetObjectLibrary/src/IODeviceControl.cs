using System.Windows.Forms;

namespace DeviceNetObjectLibrary
{
}
