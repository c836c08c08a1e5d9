/*
 * Holds the [Assembly] section of an EDS file: an optional revision, three collections of assembly
 * nodes, and keys that were not recognised. The numbering properties give the next free number for
 * each kind of node. Save writes the section back through EdsFormatter in a fixed order.
 */
using System;
using Eds.DeviceNet.Collections;
using Eds.DeviceNet.OptionalTypes;

namespace Eds.DeviceNet
{
    /// <summary>
    /// The [Assembly] section: an optional revision and the assemblies, proxy assemblies and
    /// proxied assemblies.
    /// </summary>
    public class AssemblySection : AstHandle, IHaveUnknownKeys
    {
        #region Data
        /// <summary>
        /// Kept as an OptInt, so Save can tell an unset revision from a set one through Valid.
        /// </summary>
        internal OptInt revision = new OptInt();
        public AssemNodeCollection AssemNodes = new AssemNodeCollection();
        public ProxyAssemNodeCollection ProxyAssemNodes = new ProxyAssemNodeCollection();
        public ProxiedAssemNodeCollection ProxiedAssemNodes = new ProxiedAssemNodeCollection();
        /// <summary>
        /// Starts as an empty array rather than null, so Save and GetUnknownKeys need no null
        /// check.
        /// </summary>
        private UnknownKey[] unknownKeys = new UnknownKey[0];
        #endregion

        public AssemblySection()
        {
        }

        public int Revision
        {
            get { return revision.Value; }
            set { revision.SetProp(value); }
        }

        #region Numbering
        /// <summary>
        /// The largest Number in the collection plus one, so gaps are never reused. For example,
        /// numbers 1 and 4 give 5, and an empty collection gives 1. The two properties below work
        /// the same way.
        /// </summary>
        public int NextAssem
        {
            get
            {
                int max = 0;
                foreach (AssemNode a in AssemNodes)
                    if (a.Number > max) max = a.Number;
                return max + 1;
            }
        }
        public int NextProxyAssem
        {
            get
            {
                int max = 0;
                foreach (ProxyAssemNode a in ProxyAssemNodes)
                    if (a.Number > max) max = a.Number;
                return max + 1;
            }
        }
        public int NextProxiedAssem
        {
            get
            {
                int max = 0;
                foreach (ProxiedAssemNode a in ProxiedAssemNodes)
                    if (a.Number > max) max = a.Number;
                return max + 1;
            }
        }
        #endregion

        #region IHaveUnknownKeys
        /// <summary>
        /// Copies the keys into an array one longer and puts the new key last, so keys keep the
        /// order they were added in and Save writes them in that order.
        /// </summary>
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
        /// Writes nothing when there is neither a revision, an assembly nor an unknown key.
        /// </summary>
        internal void Save(EdsFormatter formatter)
        {
            if (!revision.Valid && AssemNodes.Count == 0 && ProxyAssemNodes.Count == 0 &&
                ProxiedAssemNodes.Count == 0 && unknownKeys.Length == 0)
                return;
            // Writes the header, then the revision, the assemblies, the proxy assemblies, the
            // proxied assemblies, and finally the unknown keys.
            formatter.Section("Assembly", Comment);
            formatter.KeywordOptS("Revision", revision);
            foreach (AssemNode a in AssemNodes)
                a.Save(formatter);
            foreach (ProxyAssemNode a in ProxyAssemNodes)
                a.Save(formatter);
            foreach (ProxiedAssemNode a in ProxiedAssemNodes)
                a.Save(formatter);
            foreach (UnknownKey uk in unknownKeys)
                uk.Save(formatter);
        }
        #endregion
    }
}
