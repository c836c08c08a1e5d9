/*
 * Watches TextBox controls on a form and flags any whose text does not parse as an integer of a
 * chosen width, using an ErrorProvider. Each enabled control gets a Properties record in a
 * dictionary and a TextChanged subscription. Setting Enabled, ErrorText or ByteWidth on a control
 * registers it if needed. On every text change the handler parses the text with the configured
 * format provider. It then sets or clears both the ErrorProvider message and the record's error
 * flag, which ContainsErrors scans.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

#endregion

namespace SelveRel.Visuals
{
    /// <summary>
    /// Mit dieser Klasse kann man Textboxen auf Genauigkeit der Eingabe überwachen.
    /// </summary>
    [ProvideProperty("Enabled", typeof(Control))]
    [ProvideProperty("ErrorText", typeof(Control))]
    [ProvideProperty("ByteWidth", typeof(Control))]
    [ToolboxBitmap(typeof(OnlyNumberFormatter), "SelveRel_icon.ico")]
    [DesignTimeVisible(true)]
    [Description("Eine Erweiterung, die auf Eingabefehler hinweist")]
    public class OnlyNumberFormatter : Component, IExtenderProvider
    {
        #region Inner Types

        /// <summary>
        /// Per-control state: whether the last text check failed, the message to show, and the
        /// integer type to parse with. New records start error-free with Int32.
        /// </summary>
        class Properties
        {
            public bool hasError = false;
            public string errorText = string.Empty;
            public ByteWidth width = ByteWidth.Int32;
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// A control counts as enabled exactly while it has an entry here. Entries are added and
        /// removed only by SetEnabled, together with the TextChanged subscription.
        /// </summary>
        Dictionary<Control, Properties> controls = new Dictionary<Control, Properties>();
        ErrorProvider error = new ErrorProvider();
        /// <summary>
        /// Passed to every Convert call; when it is null, Convert parses with the current culture.
        /// </summary>
        private IFormatProvider formatProvider;

        #endregion

        #region Constructors

        /// <summary>Standardkonstruktor für die OnlyNumberFormatter Komponente</summary>
        public OnlyNumberFormatter()
            : base()
        { }

        /// <summary>Konstruktor für die OnlyNumberFormatter Komponente</summary>
        /// <param name="container">Container, in den man die Komponente packt</param>
        public OnlyNumberFormatter(IContainer container)
        {
            // Adding the component to the container means it is disposed along with that
            // container.
            container.Add(this);
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// This handler is only attached to controls that have a dictionary entry, so the lookups
        /// below find a record.
        /// </summary>
        void control_TextChanged(object sender, EventArgs e)
        {
            Control sourceControl = sender as Control;
            if (sourceControl != null)
            {
                try
                {
                    // Empty text skips parsing and counts as valid, clearing any earlier error.
                    if (sourceControl.Text.Length > 0)
                    {
                        // The parsed value is discarded; only whether Convert throws matters. A
                        // format error and an out-of-range value both land in the catch. For
                        // example, "40000" passes as Int32 but overflows Int16 (max 32767), and
                        // "-1" fails every unsigned width.
                        switch (controls[sourceControl].width)
                        {
                            case ByteWidth.Int16:
                                Convert.ToInt16(sourceControl.Text, formatProvider);
                                break;
                            case ByteWidth.Int32:
                                Convert.ToInt32(sourceControl.Text, formatProvider);
                                break;
                            case ByteWidth.Int64:
                                Convert.ToInt64(sourceControl.Text, formatProvider);
                                break;
                            case ByteWidth.UInt16:
                                Convert.ToUInt16(sourceControl.Text, formatProvider);
                                break;
                            case ByteWidth.UInt32:
                                Convert.ToUInt32(sourceControl.Text, formatProvider);
                                break;
                            case ByteWidth.UInt64:
                                Convert.ToUInt64(sourceControl.Text, formatProvider);
                                break;
                        }
                    }
                    // Passing null removes the error indication for this control.
                    error.SetError(sourceControl, null);
                    controls[sourceControl].hasError = false;
                }
                catch
                {
                    // Shows this control's own ErrorText and marks the record so ContainsErrors
                    // reports true.
                    error.SetError(sourceControl, controls[sourceControl].errorText);
                    controls[sourceControl].hasError = true;
                }
            }
        }

        #endregion

        #region IExtenderProvider properties

        /// <summary>
        /// Gibt an, ob ein Objekt von dieser Komponente unterstützt werden kann.
        /// </summary>
        public bool CanExtend(object extendee)
        {
            // Only TextBox and its subclasses get the extender properties, even though
            // ProvideProperty names Control.
            if (extendee is TextBox)
                return true;
            return false;
        }
        /// <summary>
        /// Enabled is derived rather than stored: it reports whether the control currently has a
        /// record.
        /// </summary>
        [ExtenderProvidedProperty]
        [Category("OnlyNumberFormatter")]
        [DefaultValue(false)]
        [Description("Beschreibt, ob das Control auf nur Ziffern geprüft werden soll")]
        public bool GetEnabled(Control control)
        {
            return controls.ContainsKey(control);
        }
        
        /// <summary>
        /// Setzt, ob ein Control von dieser Komponente für Eingaben überwacht werden soll.
        /// </summary>
        /// <param name="control">Control, dass man enthalten will</param>
        /// <param name="value">Soll es enthalten sein?</param>
        [ExtenderProvidedProperty]
        public void SetEnabled(Control control, bool value)
        {
            // Enabling a control twice, or disabling one that is not tracked, does nothing. This
            // keeps the handler from being attached twice.
            if (value)
            {
                if (!controls.ContainsKey(control))
                {
                    controls.Add(control, new Properties());
                    control.TextChanged += control_TextChanged;
                }
            }
            else
            {
                if (controls.ContainsKey(control))
                {
                    controls.Remove(control);
                    // Dropping the record also drops its error flag, so ContainsErrors stops
                    // counting this control.
                    control.TextChanged -= control_TextChanged;
                }
            }
        }

        /// <summary>
        /// Untracked controls report an empty string instead of failing the lookup.
        /// </summary>
        [ExtenderProvidedProperty]
        [Category("OnlyNumberFormatter")]
        [DefaultValue("")]
        [Description("Gibt den Text an, der im Fehlerfall angezeigt wird")]
        public string GetErrorText(Control control)
        {
            if (controls.ContainsKey(control))
                return controls[control].errorText;
            return string.Empty;
        }
        /// <summary>
        /// Setting a message on an untracked control first enables checking for it, so the record
        /// exists when the text is stored.
        /// </summary>
        [ExtenderProvidedProperty]
        public void SetErrorText(Control control, string text)
        {
            if (!controls.ContainsKey(control))
                SetEnabled(control, true);
            if (controls.ContainsKey(control))
                controls[control].errorText = text;
        }

        /// <summary>
        /// Untracked controls report Int32, which matches the default of a new record.
        /// </summary>
        [ExtenderProvidedProperty]
        [Category("OnlyNumberFormatter")]
        [DefaultValue(ByteWidth.Int32)]
        [Description("Gibt die Anzahl der Bytes an, die die Nummer nutzen darf")]
        public ByteWidth GetByteWidth(Control control)
        {
            if (controls.ContainsKey(control))
                return controls[control].width;
            return ByteWidth.Int32;
        }
        /// <summary>
        /// Like SetErrorText, choosing a width implicitly enables the control. The new width is
        /// checked from the next text change on, not against the current text.
        /// </summary>
        [ExtenderProvidedProperty]
        public void SetByteWidth(Control control, ByteWidth width)
        {
            if (!controls.ContainsKey(control))
                SetEnabled(control, true);
            if (controls.ContainsKey(control))
                controls[control].width = width;
        }

        #endregion

        #region Public Properties

        /// <summary>Gibt an, ob die überwachten Steuerelemente Fehler haben</summary>
        public bool ContainsErrors
        {
            // True if any tracked control failed its last check; false when no controls are
            // tracked.
            get
            {
                foreach (KeyValuePair<Control, Properties> cntrl in controls)
                {
                    if (cntrl.Value.hasError)
                        return true;
                }
                return false;
            }
        }

        /// <summary>Gibt eine Instanz der IFormatProvider zurück, die die Komponente verwendet. Ist kein Formatprovider gesetzt, wird die aktuelle Culture / Kultur verwendet</summary>
        public IFormatProvider FormatProvider
        {
            get { return formatProvider; }
            set { formatProvider = value; }
        }
        
        #endregion
    }
}
