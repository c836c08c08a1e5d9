/*
 * Exposes one CurveChannel to a property grid as a bag of localized entries. The constructor
 * registers seven specs whose names come from RM, and OnGetValue and OnSetValue pick the channel
 * field by comparing the edited spec's name against the same resource strings. OnSetValue checks
 * the new value, writes it into the channel, resets the channel after decoding fields change, and
 * raises a fresh bag so the grid re-reads everything. Axis and type edits depend on
 * CurveWindow.Instance.AxisCollection, which each UpdateAxisCollection call refills, so the order
 * of those calls decides what Contains sees.
 */
using ControlsBase;
using Curve;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SysaTix.LogWindow
{
    class CurveChannelPropertyBag : CanPropertyBag
    {
        /// <summary>
        /// The bag reads and writes this channel directly, and every replacement bag raised below
        /// wraps the same channel instance.
        /// </summary>
        public CurveChannel Channel;

        /// <summary>
        /// Spec names double as lookup keys, so a resource key changed here must also change in
        /// OnGetValue and OnSetValue.
        /// </summary>
        [Browsable(true)]
        [TypeConverter(typeof(CurveChannelConverter))]
        public CurveChannelPropertyBag(CurveChannel channel)
        {
            this.Channel = channel;
            this.Properties.Add(new PropertySpec(RM.GetString("ccpb.properties.name.name"), typeof(string),
RM.GetString("ccpb.properties.name.category"), RM.GetString("ccpb.properties.name.description")));
            // COBID is exposed as a string so it can be shown and typed as hexadecimal.
            this.Properties.Add(new PropertySpec(RM.GetString("properties.COBID"), typeof(string), RM.GetString("ccpb.properties.cobid.category"),
                RM.GetString("ccpb.properties.cobid.description")));
            this.Properties.Add(new PropertySpec(RM.GetString("ccpb.properties.startbitnumber.name"), typeof(int),
               RM.GetString("ccpb.properties.startbitnumber.category"), RM.GetString("ccpb.properties.startbitnumber.description")));
            this.Properties.Add(new PropertySpec(RM.GetString("ccpb.properties.length.name"), typeof(int),
                RM.GetString("ccpb.properties.length.category"), RM.GetString("ccpb.properties.length.description")));
            var spec = new PropertySpec(RM.GetString("ccpb.properties.axis.name"), typeof(CCAxis), RM.GetString("ccpb.properties.axis.category"),
                RM.GetString("ccpb.properties.axis.description"));
            // The axis and type entries name CurveChannelConverter by assembly-qualified name, so
            // the grid resolves that converter for these two rows.
            spec.ConverterTypeName = typeof(CurveChannelConverter).AssemblyQualifiedName;
            this.Properties.Add(spec);

            spec = new PropertySpec(RM.GetString("ccpb.properties.type.name"), typeof(Type), RM.GetString("ccpb.properties.type.category"),
                RM.GetString("ccpb.properties.type.description"));
            spec.ConverterTypeName = typeof(CurveChannelConverter).AssemblyQualifiedName;
            this.Properties.Add(spec);

            this.Properties.Add(new PropertySpec(RM.GetString("ccpb.properties.gapspan.name"), typeof(TimeSpan), RM.GetString("ccpb.properties.gapspan.category"),
                RM.GetString("ccpb.properties.gapspan.description")));
        }


        /// <summary>
        /// The chain stops at the first matching name, and a name matching no branch leaves e.Value
        /// untouched. COBID is shown as uppercase hex with no prefix, so 421 becomes "1A5".
        /// </summary>
        protected override void OnGetValue(PropertySpecEventArgs e)
        {
            string propName = e.Property.Name;

            if (propName == RM.GetString("ccpb.properties.name.name"))
                e.Value = this.Channel.Name;
            else if (propName == RM.GetString("properties.COBID"))
                e.Value = this.Channel.Cobid.ToString("X");
            else if (propName == RM.GetString("ccpb.properties.startbitnumber.name"))
                e.Value = this.Channel.Startbit;
            else if (propName == RM.GetString("ccpb.properties.length.name"))
                e.Value = this.Channel.Length;
            else if (propName == RM.GetString("ccpb.properties.axis.name"))
                e.Value = this.Channel.Values.Axis.Name;
            else if (propName == RM.GetString("ccpb.properties.type.name"))
                e.Value = this.Channel.EvalCard.Identification;
            else if (propName == RM.GetString("ccpb.properties.gapspan.name"))
                e.Value = this.Channel.Values.Style.GapSpan;
        }

        /// <summary>
        /// Decoding edits (COBID, start bit, length, type) set reset so Channel.Reset runs once
        /// after the try. A FormatException or OverflowException shows an error box, and a
        /// replacement bag is still raised so the grid shows the unchanged values.
        /// </summary>
        protected override void OnSetValue(PropertySpecEventArgs e)
        {
            bool reset = false;
            string propName = e.Property.Name;
            try
            {
                if (propName == RM.GetString("ccpb.properties.name.name"))
                    this.Channel.Text = this.Channel.Name = (string)e.Value;
                else if (propName == RM.GetString("properties.COBID"))
                {
                    // More than three characters is rejected, so "7FF" is accepted and "1000" is
                    // not. Non-hex text makes int.Parse throw FormatException, which is caught
                    // below.
                    if (((string)e.Value).Length > 3)
                        throw new FormatException();
                    this.Channel.Cobid = int.Parse((string)e.Value, System.Globalization.NumberStyles.HexNumber);
                    reset = true;
                }
                else if (propName == RM.GetString("ccpb.properties.startbitnumber.name"))
                {
                    // 0000 XXXX XXXX XXXX | can message with 64 bits, therefor the nulls
                    if ((int)e.Value < 0 || (int)e.Value > 0x3F)
                        throw new FormatException();
                    this.Channel.Startbit = (int)e.Value;
                    reset = true;
                }
                else if (propName == RM.GetString("ccpb.properties.length.name"))
                {
                    // A bool raw data channel keeps its length. This return leaves the method at
                    // once, so neither Reset nor the final RaiseReplaced runs.
                    if (this.Channel.EvalCard.Identification == EvaluationCard.BoolRawData)
                        return;
                    // Length must be 1 to 64 bits, matching the 64-bit message.
                    if ((int)e.Value > 64 || (int)e.Value < 1)
                        throw new FormatException();
                    this.Channel.Length = (int)e.Value;
                    reset = true;
                }
                else if (propName == RM.GetString("ccpb.properties.axis.name"))
                {
                    // The name is first checked against the collection filled with no argument. A
                    // name not found there gets a brand-new CCAxis. A found name is then checked
                    // again after refilling for the channel's card type.
                    CurveWindow.Instance.UpdateAxisCollection();
                    if (CurveWindow.Instance.AxisCollection.Contains((string)e.Value))
                    {
                        CurveWindow.Instance.UpdateAxisCollection(this.Channel.EvalCard.Identification);
                        if (Channel.EvalCard.Identification != EvaluationCard.BoolRawData)
                        {
                            // if the axis exists but that type of channel is not allowed to use it, nothing changes.
                            if (CurveWindow.Instance.AxisCollection.Contains((string)e.Value))
                                this.Channel.RecreateValues(findAxis((string)e.Value));
                        }
                    }
                    else
                        this.Channel.RecreateValues(new CCAxis((string)e.Value));
                }
                else if (propName == RM.GetString("ccpb.properties.type.name"))
                {
                    // Switching to bool raw data forces length 1 before the card is swapped.
                    if ((string)e.Value == EvaluationCard.BoolRawData)
                        this.Channel.Length = 1;
                    // Refilling for the new type first lets the check below test whether the
                    // current axis is allowed for it.
                    CurveWindow.Instance.UpdateAxisCollection((string)e.Value);

                    var ecs = EvaluationCard.LoadList();
                    this.Channel.EvalCard = ecs.Find(ec => ec.Identification == (string)e.Value);
                    // If the new type cannot use the current axis, the channel moves to a new axis
                    // with a numbered name and the same unit. If the old name then no longer
                    // appears in the refilled collection, the channel is given a new axis under
                    // its old name instead.
                    if (!CurveWindow.Instance.AxisCollection.Contains(this.Channel.Values.Axis.Name))
                    {
                        string axis = this.Channel.Values.Axis.Name;

                        CurveWindow.Instance.UpdateAxisCollection();
                        ReadOnlyCollection<string> names = new ReadOnlyCollection<string>(CurveWindow.Instance.AxisCollection);
                        string newName = CurveWindow.CreateNumberedName(RM.GetString("ccpb.properties.axis.name"), names);
                        this.Channel.RecreateValues(new CCAxis(newName, this.Channel.Values.Axis.Style.Unit));
                        CurveWindow.Instance.UpdateAxisCollection();
                        if (!CurveWindow.Instance.AxisCollection.Contains(axis))
                            this.Channel.RecreateValues(new CCAxis(axis, this.Channel.Values.Axis.Style.Unit));
                    }
                    this.RaiseReplaced(new CurveChannelPropertyBag(Channel));
                    reset = true;
                }
                else if (propName == RM.GetString("ccpb.properties.gapspan.name"))
                {
                    Channel.Values.Style.GapSpan = (TimeSpan)e.Value;
                }
            }
            catch (FormatException)
            {
                System.Windows.Forms.MessageBox.Show(RM.GetString("ccpb.windows.wronginput.text"), "Error", System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
            }
            catch (OverflowException)
            {
                System.Windows.Forms.MessageBox.Show(RM.GetString("ccpb.windows.wronginput.text"), "Error", System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
            }
            // Reset runs only when a decoding field was actually stored. A validation failure
            // throws before reset is set.
            if (reset)
                this.Channel.Reset();

            this.RaiseReplaced(new CurveChannelPropertyBag(this.Channel));
        }

        /// <summary>
        /// Scans CurveWindow.Instance.CurveChannels in order and returns the first axis whose name
        /// matches, or null when no channel uses that name.
        /// </summary>
        private CCAxis findAxis(string axisName)
        {
            foreach (var chan in CurveWindow.Instance.CurveChannels)
                if (chan.Values.Axis.Name == axisName)
                    return chan.Values.Axis;
            return null;
        }
    }
}
