using System;

using QuanoTia;

namespace EvraRel
{
    /// <summary>
    /// Defines the actual values of a download or upload action.
    /// </summary>
    public class FileAction
    {
        #region << Enumeration >>
        
        /// <summary>
        /// Defines if it is an up- or a download.
        /// </summary>
        public enum FileActionEnum
        {
            /// <summary>
	        /// File is uploaded to node.
	        /// </summary>
            Download,
            /// <summary>
	        /// File is downloaded from node.
	        /// </summary>
            Upload,
            /// <summary>
	        /// File is downloaded from node and always overwrite existing file.
	        /// </summary>
            UploadWithOverwrite
        }
        
        #endregion

        #region << Properties >>

        /// <summary>
        /// Gets or sets wheater TargetNode is shown in hex.
        /// </summary>
        public bool TargetNodeShowHex
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets wheater TargetIndex is shown in hex.
        /// </summary>
        public bool TargetIndexShowHex
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets wheater TargetSubIndex is shown in hex.
        /// </summary>
        public bool TargetSubIndexShowHex
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the directory.
        /// </summary>
        public string Directory
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the file.
        /// </summary>
        public string File
        { 
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        public FileAction.FileActionEnum Action
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the selected CAN controller.
        /// </summary>
        public CanControllerInfoEnum Controller
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the selected channel.
        /// </summary>
        public SdoChannelEnum Channel
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the target node.
        /// </summary>
        public string TargetNodeText
        {
            get
            {
                // The getter pads to at least two hex digits, so node 5 reads "0x05" and 127 reads
                // "0x7F", but non-negative values above 0xFF keep all their digits.
                if (TargetNodeShowHex == true)
                    return "0x" + TargetNode.ToString("X2");
                else
                    return TargetNode.ToString();
            }
            set
            {
                // The "0x" prefix check is case-sensitive, and a null value throws here. Any other
                // text is parsed as decimal with no hex fallback, so "1A" throws FormatException.
                if (value.StartsWith("0x") == true)
                {
                    // Convert.ToInt32 with base 16 accepts the "0x" prefix itself, so "0x7F"
                    // yields 127.
                    TargetNode = Convert.ToInt32(value, 16);
                    // Setting the text also sets the display mode, so the getter echoes back the
                    // notation that was entered.
                    TargetNodeShowHex = true;
                }
                else
                {
                    TargetNode = Convert.ToInt32(value, 10);
                    TargetNodeShowHex = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the target node.
        /// </summary>
        public int TargetNode
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the target index.
        /// </summary>
        public string TargetIndexText
        {
            get
            {
                // With X2, index 0x1018 reads "0x1018" and 0x12 reads "0x12". The width is a
                // minimum, not a limit.
                if (TargetIndexShowHex == true)
                    return "0x" + TargetIndex.ToString("X2");
                else
                    return TargetIndex.ToString();
            }
            set
            {
                // A null value throws here before any parse is attempted.
                if (value.StartsWith("0x") == true)
                {
                    TargetIndex = Convert.ToInt32(value, 16);
                    TargetIndexShowHex = true;
                }
                else
                {
                    // Plain digits are read as decimal, so "1018" becomes 1018 and not 0x1018.
                    // Prefix the text with "0x" when hex is meant.
                    try
                    {
                        TargetIndex = Convert.ToInt32(value, 10);
                        TargetIndexShowHex = false;
                    }
                    catch
                    {
                        // Unprefixed text that is not valid decimal, such as "1A00", is retried as
                        // hex and switches display to hex. If that also fails, the FormatException
                        // escapes the setter.
                        TargetIndex = Convert.ToInt32(value, 16);
                        TargetIndexShowHex = true;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the target index.
        /// </summary>
        public int TargetIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the target subIndex.
        /// </summary>
        public string TargetSubIndexText
        {
            get
            {
                // Subindex 3 reads "0x03" in hex mode and "3" otherwise.
                if (TargetSubIndexShowHex == true)
                    return "0x" + TargetSubIndex.ToString("X2");
                else
                    return TargetSubIndex.ToString();
            }
            set
            {
                if (value.StartsWith("0x") == true)
                {
                    TargetSubIndex = Convert.ToInt32(value, 16);
                    TargetSubIndexShowHex = true;
                }
                else
                {
                    // This follows the same rules as TargetIndexText: "10" is decimal ten, while
                    // "0A" fails decimal and is read as hex ten.
                    try
                    {
                        TargetSubIndex = Convert.ToInt32(value, 10);
                        TargetSubIndexShowHex = false;
                    }
                    catch
                    {
                        // The hex retry is not guarded, so text valid in neither base throws from
                        // this setter.
                        TargetSubIndex = Convert.ToInt32(value, 16);
                        TargetSubIndexShowHex = true;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the target sufindex.
        /// </summary>
        public int TargetSubIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets wheater file will be transferred with block transfer.
        /// </summary>
        public bool IsBlockTransfer
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the progress.
        /// </summary>
        public int Progress
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the action name.
        /// </summary>
        public string ActionName
        {
            get
            {
                // This returns null when Action holds a value with no named member.
                return System.Enum.GetName(typeof(FileActionEnum), Action);
            }
            set
            {
                try
                {
                    // Parsing is case-sensitive, so "download" fails. A numeric string such as "7"
                    // parses even when no member has that value.
                    Action = (FileAction.FileActionEnum)System.Enum.Parse(typeof(FileAction.FileActionEnum), value);
                }
                catch
                {
                    // Any parse failure, including null or empty text, silently falls back to
                    // Download instead of throwing.
                    Action = FileAction.FileActionEnum.Download;
                }
            }
        }

        /// <summary>
        /// Gets or sets the controller name.
        /// </summary>
        public string ControllerName
        {
            get
            {
                // This returns null if Controller holds an undefined numeric value.
                return System.Enum.GetName(typeof(CanControllerInfoEnum), Controller);
            }
            set
            {
                try
                {
                    Controller = (CanControllerInfoEnum)System.Enum.Parse(typeof(CanControllerInfoEnum), value);
                }
                catch
                {
                    // An unparsable name resets Controller to the value 0 rather than keeping the
                    // previous value.
                    Controller = (CanControllerInfoEnum)0;
                }
            }
        }

        /// <summary>
        /// Gets or sets the channel name.
        /// </summary>
        public string ChannelName
        {
            get
            {
                return System.Enum.GetName(typeof(SdoChannelEnum), Channel);
            }
            set
            {
                try
                {
                    Channel = (SdoChannelEnum)System.Enum.Parse(typeof(SdoChannelEnum), value);
                }
                catch
                {
                    // An unparsable name resets Channel to the value 0 rather than keeping the
                    // previous value.
                    Channel = (SdoChannelEnum)0;
                }
            }
        }
        
        #endregion

        #region << Constructor - FileAction >>
        
        /// <summary>
        /// Initializes a new instance of the FileAction class.
        /// </summary>
        public FileAction()
        {
            Action = FileActionEnum.Download;
            // The default controller is the value 1, which differs from the value 0 used when
            // ControllerName fails to parse.
            Controller = (CanControllerInfoEnum)1;
            // The default channel is the value 1, which differs from the value 0 used when
            // ChannelName fails to parse.
            Channel = (SdoChannelEnum)1;
			// New actions show node, index and subindex in hex until a decimal text is assigned.
			TargetNodeShowHex = true;
            TargetIndexShowHex = true;
            TargetSubIndexShowHex = true;

        }

        /// <summary>
        /// This constructor runs the parameterless one first, so Progress stays 0 and all three
        /// targets display as hex. Directory and file are stored as given, without checks.
        /// </summary>
        public FileAction(string directory, string file, FileActionEnum action, CanControllerInfoEnum controller, SdoChannelEnum channel, int targetNode, int targetIndex, int targetSubIndex, bool isBlockTransfer)
            : this()
        {
            Directory = directory;
            File = file;
            Action = action;
            Controller = controller;
            Channel = channel;
            // Numeric targets are stored without range checks. Their text form only changes once a
            // *Text property is assigned.
            TargetNode = targetNode;
            TargetIndex = targetIndex;
            TargetSubIndex = targetSubIndex;
            TargetNodeShowHex = true;
            TargetIndexShowHex = true;
            TargetSubIndexShowHex = true;
            IsBlockTransfer = isBlockTransfer;
        }
        
        #endregion

    }
}
