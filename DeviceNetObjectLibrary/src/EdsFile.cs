namespace DeviceNetObjectLibrary
{
}
