using System;
using System.Windows.Forms;

namespace ControlsBase
{
    /// <summary>
    /// Kind of an open document. ObjectDirectory is the CANopen EDS/DCF document (also named Eds,
    /// EdsFile, CanOpenDocument); CanCommands the CAN command document (CAN, CanDocument);
    /// NotAssigned a document of no particular kind.
    /// </summary>
    public enum DocumentType { ObjectDirectory, CanCommands, DeviceNetObjectLibrary, DeviceNetIOConnection, 
    EdsConfiguration, DeviceNetEdsEditor, DeviceNetEdsTextEditor, EthernetCommands, NotAssigned,
    Eds = ObjectDirectory, EdsFile = ObjectDirectory, CanOpenDocument = ObjectDirectory,
    CAN = CanCommands, CanDocument = CanCommands, IOConnection = DeviceNetIOConnection }    
    /// <summary>
    /// An open editor document that the document container tracks, shows errors for, and routes
    /// edit commands to.
    /// </summary>
    public interface IDocument
    {
        event System.EventHandler ModifiedChanged;

        /// <summary>
        /// The document's fileName
        /// </summary>
        string FileName { get; }
        /// <summary>
        /// The save filter string for use by the SaveFileDialog
        /// </summary>
        string SaveFilter { get; }

        /// <summary>
        /// Changes are expected to raise ModifiedChanged.
        /// </summary>
        bool Modified
        {
            get;
            set;
        }

        /// <summary>
        /// Returns false when loading or saving fails.
        /// </summary>
        bool Load(string fileName);
        bool Save(string fileName);

        void ShowError(int line, int column, string message);
        /// <summary>
        /// Asks for the state of a named UI element, so the host can enable or check its menus.
        /// </summary>
        UI.Status UpdateUI(string UIElement);
        void EditCut();
        void EditCopy();
        void EditPaste();

        bool Focused
        {
            get;
        }

        void UpdatePropertyEditor();

        DocumentType Type { get; }
    }

}
