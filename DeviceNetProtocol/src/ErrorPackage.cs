/*
 * Holds an error report as an IError: a level, a name, a description, and the CAN package and
 * stream the error relates to. The constructor sets every value once, and the getters only read
 * them back.
 */
namespace DeviceNetProtocol
{
    using CommBase.Protocol;

    internal class ErrorPackage : IError
    {
        private CommBase.Protocol.IPackage canPackage;
        private IStream stream;
        private string description;
        private string name;
        private ErrorLevel level;

        /// <summary>
        /// The package and stream are stored as references, so later changes to those objects show
        /// through Package and Stream.
        /// </summary>
        public ErrorPackage(ErrorLevel level, string name, string description, CommBase.Protocol.IPackage canPackage, IStream stream)
        {
            this.level = level;
            this.name = name;
            this.description = description;
            this.canPackage = canPackage;
            this.stream = stream;
        }
        public CommBase.Protocol.IPackage Package
        {
            get { return this.canPackage; }
        }

        public IStream Stream
        {
            get { return this.stream; }
        }

        public string Description
        {

            get { return this.description; }
        }

        public string Name
        {

            get { return this.name; }
        }

        public ErrorLevel Level
        {

            get { return this.level; }
        }
    }
}
