using Tools;

namespace QuanoTia
{
    /// <summary>
    /// Holds only the request codes; 0x0x values act on directories, 0x1x values on files.
    /// </summary>
    public class FileTransfer
    {
        public enum RequestTypeEnum: int
        {
            /// <summary>
            /// Zero is kept as Invalid so a request that was never set is not taken for a real one.
            /// </summary>
            Invalid = 0x00,
            DirRead = 0x01,
            DirWrite = 0x02,
            DirDelete = 0x03,

            GetFileSize = 0x10,
            FileRead = 0x11,
            FileDelete = 0x12,
            FileWrite = 0x13,
            FileWriteOverwrite = 0x14,
            FileWriteWithMD5 = 0x15,  
            FileWriteOverwriteWithMD5 = 0x16,

            //synonymes
            FileReadToDestination = FileRead,
            FileWriteFromSource = FileWrite,
            FileWriteOverwriteFromSource = FileWriteOverwrite,
            FileWriteWithMD5FromSource = FileWriteWithMD5,
            FileWriteOverwriteWithMD5FromSource = FileWriteOverwriteWithMD5,
            FileWriteFromSourceOverwrite = FileWriteOverwrite,
            FileWriteFromSourceWithMd5 = FileWriteWithMD5,
            FileWriteFromSourceWithMd5Overwrite = FileWriteOverwriteWithMD5,
            ReadDirTree = DirRead,
            FileGetSize = GetFileSize,

            // names of the service: a read streams the file, which the service writes to the
            // requested local file; the write variants stream the local file to the device
            FileReadStream = FileRead,
            FileReadStreamWriteLocal = FileRead,
            FileWriteResetPosition = FileWriteOverwrite,
            FileWriteStream = FileWriteWithMD5,
            FileWriteStreamResetPosition = FileWriteOverwriteWithMD5,
        };
    }
}
