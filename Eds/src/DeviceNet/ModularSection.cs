using System;
using antlr.collections;
using Eds.DeviceNet.Collections;
using Eds.DeviceNet.OptionalTypes;

namespace Eds.DeviceNet
{
    /// <summary>
    /// The [Modular] section. A rack defines its slots (DefineSlotsInRack); a module lists the
    /// racks it fits in. An EDS without this section is a linear one.
    /// </summary>
    public class ModularSection : AstHandle, IHaveUnknownKeys
    {
        /// <summary>
        /// A Yes/No value (YES or NO token), written without quotes.
        /// </summary>
        internal class ExactMatch : OptString
        {
            public ExactMatch()
            {
                Quotes = false;
            }

            public ExactMatch(AST ast) : base(ast)
            {
                Quotes = false;
            }

            public override object Clone()
            {
                ExactMatch clone = new ExactMatch();
                Clone(clone);
                return clone;
            }
        }

        #region Data
        internal OptUShort slots = new OptUShort();
        internal OptString rule = new OptString();
        internal OptUShort width = new OptUShort();
        internal OptString externalID = new OptString();
        internal OptString genericID = new OptString();
        internal ExactMatch externalIDExactMatch = new ExactMatch();
        private RackFieldsCollection racks = new RackFieldsCollection();
        /// <summary>
        /// Null until the file gives a query; a module without one offers no query to edit.
        /// </summary>
        public QueryFields Query = null;
        private UnknownKey[] unknownKeys = new UnknownKey[0];
        #endregion

        public ModularSection()
        {
        }

        #region Props
        public RackFieldsCollection Racks
        {
            get { return racks; }
        }

        /// <summary>
        /// A rack defines its slots; setting Slots (even to 0) makes the EDS a rack.
        /// </summary>
        public bool SlotsValid
        {
            get { return slots.Valid; }
        }

        public ushort Slots
        {
            get { return slots.Value; }
            set { slots.SetProp(value); }
        }

        /// <summary>
        /// The parameter (e.g. "Param3") whose enumeration names the slots; empty when none.
        /// </summary>
        public string Rule
        {
            get { return rule.GetProp(); }
            set { rule.SetProp(value); }
        }

        public ushort Width
        {
            get { return width.Value; }
            set { width.SetProp(value); }
        }

        public bool IsQueryPossible
        {
            get { return Query != null; }
        }
        #endregion

        #region IHaveUnknownKeys
        public void AddUnknownKey(UnknownKey key)
        {
            UnknownKey[] tmp = new UnknownKey[unknownKeys.Length + 1];
            unknownKeys.CopyTo(tmp, 0);
            tmp[tmp.Length - 1] = key;
            unknownKeys = tmp;
        }

        public UnknownKey[] GetUnknownKeys()
        {
            return unknownKeys;
        }
        #endregion

        #region Save
        /// <summary>
        /// Racks are numbered Rack1, Rack2 ... in list order.
        /// </summary>
        internal void Save(EdsFormatter formatter)
        {
            formatter.Section("Modular", Comment);
            formatter.KeywordOptS("DefineSlotsInRack", slots);
            // The rule names a parameter (PARAM_N), which is written without quotes.
            rule.Quotes = false;
            formatter.KeywordOptS("SlotDisplayRule", rule);
            formatter.KeywordOptS("Width", width);
            for (int i = 0; i < racks.Count; i++)
                racks[i].Save(formatter, "Rack" + (i + 1).ToString());
            if (Query != null)
                Query.Save(formatter);
            formatter.KeywordOptS("ExternalID", externalID);
            formatter.KeywordOptS("GenericID", genericID);
            formatter.KeywordOptS("ExternalIDExactMatch", externalIDExactMatch);
            foreach (UnknownKey uk in unknownKeys)
                uk.Save(formatter);
        }
        #endregion
    }
}
