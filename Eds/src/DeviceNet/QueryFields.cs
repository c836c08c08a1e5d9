using System;

namespace Eds.DeviceNet
{
    /// <summary>
    /// The query of a [Modular] section: the path and service that read a module's identity,
    /// the length of the answer and the expected (default) value.
    /// </summary>
    public class QueryFields : AstHandle
    {
        internal AstString path = new AstString();
        internal AstUShort service = new AstUShort();
        internal AstUShort length = new AstUShort();
        internal AstString def = new AstString();

        public QueryFields()
        {
        }

        public string Path { get { return path.Value; } }
        public ushort Service { get { return service.Value; } }
        public ushort Length { get { return length.Value; } }
        public string Default { get { return def.Value; } }

        /// <summary>
        /// Note the order: the expected value comes first, the path last.
        /// </summary>
        public void Init(string def, ushort service, ushort length, string path)
        {
            this.def.Value = def;
            this.service.Value = service;
            this.length.Value = length;
            this.path.Value = path;
        }

        internal void Save(EdsFormatter formatter)
        {
            formatter.KeywordC("Query", path);
            formatter.EntryC(path).EntryC(service).EntryC(length).EntryC(def);
        }
    }
}
