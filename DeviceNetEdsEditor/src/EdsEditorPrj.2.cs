using Eds.DeviceNet;
using DeviceNetEdsEditor.Items;
using Eds.DeviceNet.Collections;

namespace DeviceNetEdsEditor
{
}
