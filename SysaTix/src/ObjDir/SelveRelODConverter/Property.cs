/*
 * Carries nine text values for one entry. The constructor fills all of them, and each is exposed
 * through a read-write property that does no checks or conversion. Values are kept exactly as
 * passed, so null, empty strings and numbers in any notation stay as text, and any parsing is left
 * to whoever reads them. The type is internal, so only this assembly can use it.
 */
namespace SysaTix.ObjDir.SelveRelODConverter
{
    internal class Property
    {
        private string idxStart;
        private string idxEnd;
        private string sidxStart;
        private string sidxEnd;
        private string attribut;
        private string length;
        private string pvdata;
        private string pfCallback;
        private string datatype;

        /// <summary>
        /// Start and end are independent strings; setting one never adjusts the other, and nothing
        /// here compares them.
        /// </summary>
        public string IdxStart
        {
        get
        {
            return this.idxStart;
        }
        set
        {
            this.idxStart=value;
        }
        }

        public string IdxEnd
        {
        get
        {
            return this.idxEnd;
        }
        set
        {
            this.idxEnd=value;
        }
   }

        /// <summary>
        /// Get/Set
        /// </summary>
        public string SidxStart
        {
        get
        {
            return this.sidxStart;
        }
        set
        {
            this.sidxStart=value;
        }
        }

        /// <summary>
        /// Get/Set
        /// </summary>
        public string SidxEnd
        {
        get
        {
            return this.sidxEnd;
        }
        set
        {
            this.sidxEnd=value;
        }
        }

        /// <summary>
        /// Get/Set
        /// </summary>
        public string Attribut
        {
        get
        {
            return this.attribut;
        }
        set
        {
            this.attribut=value;
        }
        }

        /// <summary>
        /// Get/Set
        /// </summary>
        public string Length
        {
        // Length is held as text like the rest, and no numeric form is kept beside it.
        get
        {
            return this.length;
        }
        set
        {
            this.length=value;
        }
        }

        /// <summary>
        /// Get/Set
        /// </summary>
        public string Pvdata
        {
        get
        {
            return this.pvdata;
        }
        set
        {
            this.pvdata=value;
        }
        }

        /// <summary>
        /// Get/Set
        /// </summary>
        public string PfCallback
        {
        get
        {
            return this.pfCallback;
        }
        set
        {
            this.pfCallback=value;
        }
        }

        /// <summary>
        /// Get/Set
        /// </summary>
        public string Datatype
        {
        get
        {
            return this.datatype;
        }
        set
        {
            this.datatype=value;
        }
        }

        /// <summary>
        /// The parameters map one-to-one onto the fields in the same order; because all nine are
        /// strings, swapped arguments compile without error and end up in the wrong property.
        /// </summary>
        public Property(string idxStart,
                    string idxEnd,
            string sidxStart,
            string sidxEnd,
            string attribut,
            string length,
            string pvdata,
            string pfCallback,
            string datatype)
        {
            // The fields are assigned directly rather than through the setters, which gives the
            // same result here because the setters only store the value.
            this.idxStart=idxStart;
            this.idxEnd=idxEnd;
            this.sidxStart=sidxStart;
            this.sidxEnd=sidxEnd;
            this.attribut=attribut;
            this.length=length;
            this.pvdata=pvdata;
            this.pfCallback=pfCallback;
            this.datatype=datatype;
        }
    }
}
