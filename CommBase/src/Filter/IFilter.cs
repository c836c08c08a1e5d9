using System;
using System.Collections;
using System.ComponentModel;

namespace CommBase.Filter
{
    /// <summary>
    /// Action that should be performed by the driver on choosen messages.
    /// </summary>
    public enum FilterAction
    {
        /// <summary>
        /// Discard this message.
        /// Used as exlcusive filter for matching messages.
        /// </summary>
        Discard, 
        /// <summary>
        /// Discard all messages.
        /// Used as inclusive filter for unmatching messages.
        /// </summary>
        DiscardAll,
        /// <summary>
        /// Display message.
        /// No further filtering is applied.
        /// </summary>
        Display, 
        /// <summary>
        /// Freeze current log and don't write
        /// anymore messages. Additionally sound an alarm (beep)
        /// </summary>
        FreezeLog, 
        /// <summary>
        /// Dump the current log file into a given place
        /// </summary>
        DumpLogFile, 
        /// <summary>
        /// Dump the log when expected messages are missing.
        /// Used if filter was setup to write debugginog file if timeout is detected.
        /// In this case another filter for DumpLogFile is needed to catch the timeout.
        /// </summary>
        DumpLogWhenMissing, 
        /// <summary>
        /// Sets the color of this message.
        /// </summary>
        ColorPacket, 
        /// <summary>
        /// Log this message to file.
        /// </summary>
        LogMessage, 
        /// <summary>
        /// Stop evaluating further filters; the message is displayed, the hit is not counted.
        /// </summary>
        HaltEvaluation,
        /// <summary>
        /// Sets a colour of the user's own choice.
        /// </summary>
        SetUserColor,
        /// <summary>
        /// Execute a script.
        /// </summary>
        Execute,
        /// <summary>
        /// Send a mail.
        /// </summary>
        Mail,
        /// <summary>
        /// Start the log.
        /// </summary>
        Start,

        // Names the filter manager (CanComm) and the log windows use for the actions above; hidden,
        // so the property editor's action list offers each action once.
        [Browsable(false)] Delete = Discard, [Browsable(false)] Reject = Discard, [Browsable(false)] Hide = Discard, [Browsable(false)] LogHide = Discard,
        [Browsable(false)] Pass = DiscardAll, [Browsable(false)] DoNothing = DiscardAll,
        [Browsable(false)] Show = Display, [Browsable(false)] LogShow = Display, [Browsable(false)] PassThru = Display,
        [Browsable(false)] Stop = FreezeLog, [Browsable(false)] StopLog = FreezeLog,
        [Browsable(false)] IgnoreDeviceNet = DumpLogFile,
        [Browsable(false)] IgnoreCanOpen = DumpLogWhenMissing,
        [Browsable(false)] SetColor = ColorPacket, [Browsable(false)] Highlight = ColorPacket, [Browsable(false)] CanIdColor = ColorPacket,
        [Browsable(false)] Comment = LogMessage, [Browsable(false)] SetComment = LogMessage, [Browsable(false)] LogFilterComment = LogMessage, [Browsable(false)] FilterProtocol = LogMessage,
    }
    /// <summary>
    /// Represents a filter for a control device. Must be added with Add
    /// to Filter Collection. Return true in function Filter for filtering
    /// the packet.
    /// </summary>
    public interface IFilter
    {
        /// <summary>
        /// Name used to identify this filter instance.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Called for each packet. Returns true when the filter matches the packet. userData is a
        /// Hashtable passed in by the caller, so a filter can keep or share state between calls.
        /// Which FilterAction follows a match is decided by the filter manager, not here.
        /// </summary>
        bool Filter(ICommPackage package, System.Collections.Hashtable userData);

        /// <summary>
        /// The parameter object can be any user represenation to filter the packets.
        /// There is no pattern based on this object, because there is none set there.
        /// The result is a reference to the internal object. Changing the object is
        /// passed by reference.
        /// </summary>
        object ParameterObject { get;}
    }

    /// <summary>
    /// This interface can be added if you want to identify the type
    /// of the filter add your own function to add it to the filter list
    /// </summary>
    public interface IAddFilter
    {
        /// <summary>
        /// Creates a filter for the given cobid, so callers can add a filter of their own type to
        /// the filter list for one identifier. The returned filter still has to be added to the
        /// filter collection to take effect.
        /// </summary>
        IFilter AddFilter (int cobid);
    }

    /// <summary>
    /// Represents a factory class to create and parse for filters used by <see cref="IFilterManager"/>
    /// </summary>
    public interface IFilterFactory
    {
        /// <summary>
        /// Gets the implementation names of all known filters.
        /// </summary>
        /// <returns></returns>
        string[] GetNames();
        /// <summary>
        /// Creates a filter by implementation name.
        /// </summary>
        /// <param name="name">Implementation name of the filter. Must be one of the given names by <see cref="GetNames"/>.</param>
        /// <returns></returns>
        IFilter Create(string name);
        /// <summary>
        /// Clear all internal buffer.
        /// </summary>
        void Clear();
        /// <summary>
        /// Gets the xml start token for filter recognition.
        /// This is used to find the correct filter factory.
        /// </summary>
        string XmlStartToken { get; }
    }
    /// <summary>
    /// Provides access to other filter factory methods.
    /// </summary>
    public interface IFilterFactoryCustomFiles
    {
        /// <summary>
        /// Serialization binder for the additional loaded assemblies.
        /// </summary>
        System.Runtime.Serialization.SerializationBinder FilterBinder { get;}
        /// <summary>
        /// Gets the <see cref="Type"/> for a filter class.
        /// </summary>
        /// <param name="name">Name of the filter implementation</param>
        /// <returns></returns>
        Type GetFilterType(string name);
        /// <summary>
        /// Load filter classes from an external source.
        /// </summary>
        /// <param name="assemblies">An array of assemblies stores as <see cref="ArrayList"/>.</param>
        void LoadFilterClasses(ArrayList assemblies);
    }

    /// <summary>
    /// Represents the default filter function of the driver. To contribute to this
    /// filter it uses standard filters derived from ISubFilter. Every time a packet arrives
    /// Filter is called. You can then return how to handle this packet so
    /// Discard it delete it 
    /// Display display it 
    /// FreezeLog output log file 
    /// DumpLogFile saves log file to given location 
    /// DumpLogWhenMissing creates a new log file and saves it
    /// </summary>
    public interface IFilterManager
    {
        /// <summary>
        /// Get the name of the filter manager used for identification purposes.
        /// </summary>
        string Name { get;}     

        /// <summary>
	    /// This function should be called when a new packet arrives.
	    /// The function is not guaranteed to be Thread safe.
        /// Also note that behavior when called in different threads isn't defined either!
        /// </summary>
        /// <param name="package">The received message.</param>
        /// <param name="bDefault">Always set to false. Process any default actions when true is returned.</param>
        /// <param name="additionalData">
        /// Some additional data this methods provides. For example
        /// there may be a open file dialog o debugging purposes requested. Other interfaces
        /// must implement this itself.
        /// Possible additional data contain these types:
        /// string: if OFD was requested the file name where the log should be stored.
        /// </param>
        /// <returns>What to do with that packet as defined in <see cref="FilterAction"/>.</returns>
        FilterAction Filter(ICommPackage package, ref bool bDefault, out Object additionalData);

        /// <summary>
        /// Get the <see cref="IFilterFactory"/> this filter manager uses.
        /// </summary>
        IFilterFactory FilterFactory { get; }

        /// <summary>
        /// Creates an xml snippet storing all set filters.
        /// </summary>
        /// <returns></returns>
        string Save();

        /// <summary>
        /// Restore the XML snippet created by <see cref="Save"/>.
        /// </summary>
        /// <param name="filter">An xml string.</param>
        void Load(string filter);

        /// <summary>
        /// Indicates if there are any active filters.
        /// </summary>
        bool HasActiveFilters { get; }

        /// <summary>
        /// Indicates if there are any deactivated filters.
        /// </summary>
        bool HasDeactiveFilters { get; }

        /// <summary>
        /// Deactivates all filters.
        /// </summary>
        void DeactivateAll();

        /// <summary>
        /// Activates all filters.
        /// </summary>
        void ActivateAll();

        /// <summary>
        /// Resets counters for debugging purposes.
        /// </summary>
        void ResetCounters();
    }

    /// <summary>
    /// Represents a window that can filter as usual
    /// </summary>
    public interface IFilterWindow
    {
        /// <summary>
        /// Get/Set a specific filter
        /// </summary>
        IFilterManager FilterManager { get; set;}
    }
}
