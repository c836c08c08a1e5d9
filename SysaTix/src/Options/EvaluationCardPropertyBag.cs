/*
 * Exposes the fields of an EvaluationCard as seven editable string entries in a property bag. The
 * constructor registers each entry under a display name fetched from RM.GetString, and OnGetValue
 * and OnSetValue find the entry again by comparing the incoming property name with the string
 * fetched for the same key. Reads pass the card's values out, and writes convert the edited text
 * back into the card's string, double or long fields. The one shared state is the EvalCard
 * reference, which both handlers use.
 */
using System;
using System.Linq;
using System.Text;
using SysaTix.LogWindow;
using ControlsBase;

using System.Windows.Forms;

namespace SysaTix.Options
{
    class EvaluationCardPropertyBag : CanPropertyBag
    {
        /// <summary>
        /// The card whose fields every get and set reads or writes.
        /// </summary>
        EvaluationCard EvalCard;

        /// <summary>
        /// Every spec is declared as typeof(string), so the numeric normalisation values are edited
        /// as text and only become numbers when OnSetValue parses them.
        /// </summary>
        public EvaluationCardPropertyBag(EvaluationCard evalCard)
        {
            EvalCard = evalCard;

            // Identification
            Properties.Add(new PropertySpec(RM.GetString("ecpb.properties.identification.name"), typeof(string), RM.GetString("ecpb.properties.identification.category"), RM.GetString("ecpb.properties.identification.description")));

            // Measure units
            Properties.Add(new PropertySpec(RM.GetString("ecpb.properties.unit.name"), typeof(string), RM.GetString("ecpb.properties.unit.category"), RM.GetString("ecpb.properties.unit.description")));

            // Data type
            Properties.Add(new PropertySpec(RM.GetString("ecpb.properties.datatype.name"), typeof(string), RM.GetString("ecpb.properties.datatype.category"), RM.GetString("ecpb.properties.datatype.description")));

            // Normalisation - Physical minimum value
            Properties.Add(new PropertySpec(RM.GetString("ecpb.properties.physvaluemin.name"), typeof(string), RM.GetString("ecpb.properties.physvaluemin.category"), RM.GetString("ecpb.properties.physvaluemin.description")));

            // Normalisation - Physical maximum value
            Properties.Add(new PropertySpec(RM.GetString("ecpb.properties.physvaluemax.name"), typeof(string), RM.GetString("ecpb.properties.physvaluemax.category"), RM.GetString("ecpb.properties.physvaluemax.description")));

            // Normalisation - Digital minimum value
            Properties.Add(new PropertySpec(RM.GetString("ecpb.properties.digivaluemin.name"), typeof(string), RM.GetString("ecpb.properties.digivaluemin.category"), RM.GetString("ecpb.properties.digivaluemin.description")));

            // Normalisation - Digital maximum value
            Properties.Add(new PropertySpec(RM.GetString("ecpb.properties.digivaluemax.name"), typeof(string), RM.GetString("ecpb.properties.digivaluemax.category"), RM.GetString("ecpb.properties.digivaluemax.description")));

        }

        /// <summary>
        /// Get a value from the designated property.
        /// </summary>
        /// <param name="e">Property specification</param>
        protected override void OnGetValue(PropertySpecEventArgs e)
        {
            // Get value
            string name = e.Property.Name;

            // Matching works only because the same key is looked up here as in the constructor. A
            // name that matches no branch leaves e.Value untouched, and if two keys return the
            // same text the first branch wins.
            if (name == RM.GetString("ecpb.properties.identification.name"))
            {
                e.Value = EvalCard.Identification;
            }
            else if (name == RM.GetString("ecpb.properties.unit.name"))
            {
                e.Value = EvalCard.Unit;
            }
            else if (name == RM.GetString("ecpb.properties.physvaluemin.name"))
            {
                e.Value = EvalCard.PhysMinValue;
            }
            else if (name == RM.GetString("ecpb.properties.physvaluemax.name"))
            {
                e.Value = EvalCard.PhysMaxValue;
            }
            else if (name == RM.GetString("ecpb.properties.digivaluemin.name"))
            {
                e.Value = EvalCard.DigiMinValue;
            }
            else if (name == RM.GetString("ecpb.properties.digivaluemax.name"))
            {
                e.Value = EvalCard.DigiMaxValue;
            }
            else if (name == RM.GetString("ecpb.properties.datatype.name"))
            {
                e.Value = EvalCard.DataType;
            }
        }

        /// <summary>
        /// Set the value of the designated property.
        /// </summary>
        /// <param name="e">Property specification</param>
        protected override void OnSetValue(PropertySpecEventArgs e)
        {
            // The name is the display text set in the constructor, not the resource key.
            string name = e.Property.Name;

            // The try covers only the parse calls. An assignment happens only after its parse
            // succeeds, so a rejected entry leaves the card's previous value in place.
            try
            {
                // Set value
                if (name == RM.GetString("ecpb.properties.identification.name"))
                {
                    EvalCard.Identification = (string)e.Value;
                }
                else if (name == RM.GetString("ecpb.properties.unit.name"))
                {
                    EvalCard.Unit = (string)e.Value;
                }
                else if (name == RM.GetString("ecpb.properties.physvaluemin.name"))
                {
                    // double.Parse uses the current culture. For example, "12.5" becomes 12.5
                    // where '.' is the decimal separator, but it throws FormatException where ','
                    // is the separator.
                    EvalCard.PhysMinValue = double.Parse((string)e.Value);
                }
                else if (name == RM.GetString("ecpb.properties.physvaluemax.name"))
                {
                    EvalCard.PhysMaxValue = double.Parse((string)e.Value);
                }
                else if (name == RM.GetString("ecpb.properties.digivaluemin.name"))
                {
                    // The digital limits are whole numbers. "4095" becomes 4095, while "4095.0"
                    // throws FormatException, and a value outside the long range throws
                    // OverflowException.
                    EvalCard.DigiMinValue = long.Parse((string)e.Value);
                }
                else if (name == RM.GetString("ecpb.properties.digivaluemax.name"))
                {
                    EvalCard.DigiMaxValue = long.Parse((string)e.Value);
                }
                else if (name == RM.GetString("ecpb.properties.datatype.name"))
                {
                    EvalCard.DataType = (string)e.Value;
                }
            }
            catch (FormatException)
            {
                // A malformed number ends here and the user sees the localized wrong-input
                // message.
                MessageBox.Show(RM.GetString("ccpb.windows.wronginput.text"), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (OverflowException)
            {
                // A number too large for double or long ends here and gets the same message as a
                // format error, so the user cannot tell the two cases apart.
                MessageBox.Show(RM.GetString("ccpb.windows.wronginput.text"), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
