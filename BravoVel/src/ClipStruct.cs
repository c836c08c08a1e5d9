using System;
using System.Collections;

namespace BravoVel {
    /// <summary>
    /// Named tree of text values that a tree puts on the clipboard next to the plain text of the
    /// copied rows.
    /// </summary>
    [Serializable]
    public class ClipStruct {
        private readonly string name;
        private readonly ArrayList children = new ArrayList();
        private readonly Hashtable data = new Hashtable();

        public ClipStruct(string name) {
            this.name = name;
        }

        /// <summary>
        /// Adds a child entry with the given name and returns it.
        /// </summary>
        public ClipStruct NewChild(string name) {
            var child = new ClipStruct(name);
            children.Add(child);
            return child;
        }

        /// <summary>
        /// Stores a value under key, replacing an earlier one.
        /// </summary>
        public void SetData(string key, string value) {
            data[key] = value;
        }
    }
}
