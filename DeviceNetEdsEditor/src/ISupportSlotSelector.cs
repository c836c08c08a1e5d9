namespace DeviceNetEdsEditor
{
    /// <summary>
    /// For property bags whose legal slots are picked with the <see cref="SlotSelector"/>.
    /// </summary>
    public interface ISupportSlotSelector
    {
        /// <summary>
        /// One name per slot of the rack ("value text"), or null when the rack has no slot names.
        /// </summary>
        string[] GetSlotNames();
        /// <summary>
        /// The slots the module may go into, or null when it fits any slot.
        /// </summary>
        ushort[] GetLegalSlots();
    }
}
