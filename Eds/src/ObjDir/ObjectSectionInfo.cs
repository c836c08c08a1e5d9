
/*
 * Describes one section of the object directory: which Section kind it is, its display name, a
 * free comment, the objects it holds and the declaration key/value pairs set internally.
 */
namespace Eds.ObjDir
{
    public class ObjectSectionInfo : ObjDirInfo
    {
        public enum Section
        {
            Mandatory,
            Optional,
            Manufacturer,
            Count,
        }
        /// <summary>
        /// Holds three names in Section order. Section.Count has none, so a section built with
        /// Count makes Name throw IndexOutOfRangeException.
        /// </summary>
        static string[] Names = new string[] { RM.GetString("mandatoryObjects"), RM.GetString("optionalObjects"), RM.GetString("manufacturerObjects") };
        public string Name { get { return Names[(int)section]; } }
        public string Comment = string.Empty;
        public ObjectInfoCollection Objects = new ObjectInfoCollection();
        public KeyValue[] GetObjectDeclarations() { return objectDeclarations; }
        internal void SetObjectDeclarations(KeyValue[] objectDeclarations) { this.objectDeclarations = objectDeclarations; }
        KeyValue[] objectDeclarations = new KeyValue[0];
        Section section;

        public ObjectSectionInfo(Section section)
        {
            this.section = section;
        }
    }

}
