/*
 * Models one user-defined CAN message in the CAN-open tree: its name, COB-ID, data text, type (raw
 * or RTR), DLC, cycle time and bus-info flag, plus an optional C# send action that is compiled at
 * runtime. Property setters raise a change event only when the value really changes, and the
 * nested Set*Command classes wrap those setters so edits made through the Do* methods pass through
 * the command processor and can be undone. Send either hands a CanOutgoing frame to the interface
 * or runs the compiled action on its own STA thread through SendActionThread. SetSendAction
 * compiles into the pending "new" fields, and ExecuteSendAction promotes them to the active fields
 * just before a run starts. State persists as XML attributes and through ISerializable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Runtime.Serialization;
using Can;
using CanComm;
using CanComm.Filter;
using ControlsBase;
using System.CodeDom.Compiler;
using System.IO;
using System.Text;
using log4net;

namespace SysaTix.CANOpenTree
{
    /// <summary>
    /// Implements ICANBase so tree code can tell commands, folders and symbols apart through the
    /// cast* methods; only castCANCommand returns a non-null value here.
    /// </summary>
    [Serializable()]
    public class CANCommand : ICANBase, ICloneable, ISerializable
    {
        public delegate void CANCommandDelegate(CANCommand command);
        /// <summary>
        /// Raw frames carry the bytes parsed from Data; RTR frames carry only the DLC (see Send).
        /// Both XML reading and writing use the enum name text.
        /// </summary>
        public enum CMDType { Raw = 0, RTR = 1 }
      
        /// <summary>
        /// Parent folder; Remove dereferences it, and Clone leaves it null on the copy.
        /// </summary>
        CANFolder owner = null;
        /// <summary>
        /// Command processor used by every Do* method; set by the public constructors or later by
        /// PostSerialize.
        /// </summary>
        Command.ICommandProcessor cp =null;
        /// <summary>
        /// Handed to COBID and reused by Clone; the deserializing constructor does not set it, so
        /// PostSerialize must be called afterwards.
        /// </summary>
        CanOpenProtocol.IUseCanInterface useCanInterface;

        /// <summary>
        /// Each IDChanged of this object is forwarded as CobIdChanged through cobID_IDChanged until
        /// Clean detaches the handler.
        /// </summary>
        public COBID cobID;
        public Command.ICommandProcessor CP{get{return cp;}}
        /// <summary>
        /// A cycle time equal to this value means no cyclic sending, and Serialize then leaves out
        /// the "cycle" attribute.
        /// </summary>
        public const int DontCycle = 0;
        string name;
        /// <summary>
        /// Text form of the payload; Send turns it into bytes with StringToBinary.ToBinary on every
        /// call.
        /// </summary>
        string data;
        
        bool showInBusInfo;
        
        CMDType type = CMDType.Raw;
        int cycleTime;
        /// <summary>
        /// Defaults to 8; it is used only for RTR frames and written to XML only when Type is RTR.
        /// </summary>
        byte dlc = 8;
       
        /// <summary>
        /// Full send-action text as stored and saved, including any encoded usings and references;
        /// an empty string means there is no action.
        /// </summary>
        string sendAction = string.Empty;
        /// <summary>
        /// Set to false only when loading the action text failed to compile; HasCompiledSendAction
        /// reports it.
        /// </summary>
        bool bNoCompilerError = true ; // new send action not set (or set) already compiled

        /// <summary>
        /// Active compiled action (type, instance, method) used by the next thread start; not part
        /// of binary serialization, so the deserializing constructor recompiles from the text.
        /// </summary>
        [NonSerialized]
        Type sendActionType;

        [NonSerialized]
        object sendActionObject;

        [NonSerialized]
        MethodInfo sendActionMethod;

        /// <summary>
        /// Pending compiled action written by SetSendAction; ExecuteSendAction moves it into the
        /// active fields only when all three are non-null.
        /// </summary>
        [NonSerialized]
        Type newSendActionType;

        [NonSerialized]
        object newSendActionObject;

        [NonSerialized]
        MethodInfo newSendActionMethod;

        /// <summary>
        /// Worker thread of the current or last run; IsExecuting checks it, and StopSendAction and
        /// Clean reset it to null.
        /// </summary>
        [NonSerialized]
        Thread actionThread;


        /// <summary>
        /// The IDChanged handler is attached before the ID is assigned, so the forwarding chain is
        /// in place from the start. Setting CycleTime through the property raises CycleTimeChanged
        /// only when the value differs from 0, and no handlers are attached yet at that point.
        /// </summary>
        public CANCommand(Command.ICommandProcessor cp,CanOpenProtocol.IUseCanInterface useCanInterface, string p_name, int p_cobID, string p_data, int cycleTime, CMDType type)
        {
            this.useCanInterface = useCanInterface;
            cobID = new COBID(useCanInterface);
            cobID.IDChanged += new COBID.COBIDDelegate(cobID_IDChanged);
            this.cp = cp;
            name = p_name;
            cobID.ID = p_cobID;
            data = p_data;
            CycleTime = cycleTime;
            this.type = type;
        }

        /// <summary>
        /// Serialize(reader) reads attributes through the reader indexer, so the reader must be
        /// positioned on the "command" element when this constructor runs.
        /// </summary>
        public CANCommand(Command.ICommandProcessor cp, CanOpenProtocol.IUseCanInterface useCanInterface, XmlReader reader)
        {
            this.useCanInterface = useCanInterface;
            cobID = new COBID(useCanInterface);
            cobID.IDChanged += new COBID.COBIDDelegate(cobID_IDChanged);
            this.cp=cp;
            Serialize(reader);
        }


        /// <summary>
        /// Raises DataChanged only when the new string differs from the old one by ordinal
        /// comparison; setting the same text again stays silent.
        /// </summary>
        public string Data
        {
            get { return data; }
            set 
            {
                string oldData = data;
                data = value;
                if (oldData != data)
                    RaiseDataChanged();
            }
        }

        /// <summary>
        /// Same change-only notification as Data; the setter does not touch DLC or Data.
        /// </summary>
        public CMDType Type
        {
            get { return type; }
            set 
            {
                CMDType oldType = type;
                type = value;
                if (oldType != type)
                    RaiseTypeChanged();
            }
        }

        /// <summary>
        /// Compares before assigning, so reapplying the current value raises no event.
        /// </summary>
        public bool ShowInBusInfo
        {
            get { return showInBusInfo; }
            set {
                if (showInBusInfo != value)
                {
                    showInBusInfo = value;
                    RaiseShowInBusInfoChanged();
                }
            }
        }

        /// <summary>
        /// No range check is made: any int is stored, and 0 (DontCycle) stands for no cycling.
        /// </summary>
        public int CycleTime
        {
            get { return cycleTime; }
            set 
            {
                int old = cycleTime;
                cycleTime = value;
                if (old != cycleTime)
                    RaiseCycleTimeChanged();
            }
        }

        /// <summary>
        /// Stored as given without clamping to the CAN maximum of 8.
        /// </summary>
        public byte DLC
        {
            get { return dlc; }
            set
            {
                byte oldDlc = dlc;
                dlc = value;
                if (oldDlc != dlc)
                    RaiseDLCChanged();
            }
        }

        /// <summary>
        /// Read-only; it changes only through SetSendAction (via DoSetSendActionCommand or while
        /// loading) or through the fallbacks in the loaders that keep uncompilable text.
        /// </summary>
        public string SendAction
        {
            get { return sendAction; }
        }

        /// <summary>
        /// Compiles the action text into an in-memory assembly. It strips embedded usings from the
        /// code, prepends a fixed set of usings plus the extracted ones, wraps the code in a
        /// SendAction class and compiles it. On success it stores the text, clears the error flag,
        /// publishes the result to the pending fields and raises SendActionChanged. A compile error
        /// throws CompileFailedException before any field changes, so the previous action stays in
        /// effect.
        /// </summary>
        private void SetSendAction(string value)
        {
            // This local CompilerParameters shadows the cp field that holds the command processor.
            CompilerParameters cp = new CompilerParameters();

            // remove usings from generated code
            string code = SendActionTools.DeserializeCode(value.Trim());

            // set needed usings
            List<string> usings = new List<string>();
            // These four usings are always present; usings encoded in the value are appended after
            // them.
            usings.Add("using System;");
            usings.Add("using System.Collections;");
            usings.Add("using Can;");
            usings.Add("using CanComm;");
            
            usings.AddRange(SendActionTools.DeserializeUsingsAsEnumerable(value));

            string oldSendAction = sendAction;

            // Returns without recompiling when the stored text equals the extracted code and an
            // active compiled action already exists.
            if (oldSendAction == code && HasValidSendAction)
                return;

            Object obj = null;
            MethodInfo mi = null;
            Type myTypeInstance = null;
      
            // For empty code nothing is compiled, and the pending fields are set to null;
            // ExecuteSendAction ignores an incomplete pending set and keeps the previous active
            // action.
            if (code.Length > 0)
            {
                // Directory of the running assembly; the private DLLs and any relative extra
                // references are resolved against it.
                string dllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                // collect paths to dlls already loaded by this AppDomain
                List<string> loadedAssemblyLocations =
                    AppDomain.CurrentDomain.GetAssemblies()
                           .Where(assembly => !assembly.IsDynamic)
                           .Select(assembly => assembly.Location)
                           .ToList();

 
                // File names in their exact case (the compiler looks them up on a case-sensitive
                // file system); System.Core holds the Linq types.
                cp.ReferencedAssemblies.Add("System.dll");
                // Framework assemblies are named by file name only, while the application DLLs are
                // given as full paths in the application directory.
                cp.ReferencedAssemblies.Add("System.Windows.Forms.dll");
                cp.ReferencedAssemblies.Add("System.Drawing.dll");
                cp.ReferencedAssemblies.Add("System.Data.dll");
                cp.ReferencedAssemblies.Add("System.Core.dll");
                cp.ReferencedAssemblies.Add("System.Xml.dll");
                cp.ReferencedAssemblies.Add(Path.Combine(dllPath, "CommBase.dll"));
                cp.ReferencedAssemblies.Add(Path.Combine(dllPath, "CanComm.dll"));
                // References this very assembly, so action code can use
                // SysaTix.CANOpenTree.CANCommand through the CanCommand property.
                cp.ReferencedAssemblies.Add(Assembly.GetExecutingAssembly().Location);
                cp.ReferencedAssemblies.Add(Path.Combine(dllPath, "DeviceNetHelper.dll"));

                // Produces a DLL kept in memory, with debug information and an x86 target.
                cp.GenerateExecutable = false;
                cp.GenerateInMemory = true;
                cp.IncludeDebugInformation = true;
                cp.CompilerOptions += " /PLATFORM:x86";
            
                // Extra references come from the action text. A relative name such as "MyLib.dll"
                // becomes dllPath joined with "MyLib.dll", while a rooted path is used as it is.
                foreach (string referenceName in SendActionTools.DeserializeReferencesAsEnumerable(value))
                {

                    string cpReferenceName = referenceName;
                    if (!System.IO.Path.IsPathRooted(referenceName))
                    {
                        cpReferenceName = System.IO.Path.Combine(dllPath, cpReferenceName);
                    }
                    
                    cp.ReferencedAssemblies.Add(cpReferenceName);
                }

               

                string action = String.Join("\r\n",usings) + "\r\n\r\nclass SendAction {\n ICanInterface can;\n SysaTix.CANOpenTree.CANCommand canCommand;\n public ICanInterface Can { get { return can; } set { can = value; } }\n public SysaTix.CANOpenTree.CANCommand CanCommand { get { return canCommand; } set { canCommand = value; } }\n#line 1 \"SendAction\"\n"
                                + String.Join("\n", new string[] { code }) + "}\n";

                CodeDomProvider provider = CodeDomProvider.CreateProvider("C#");

                CompilerResults res = provider.CompileAssemblyFromSource(cp, new string[] { action });

                // Carries the command name and the compiler results so the caller can report the
                // errors.
                if (res.Errors.HasErrors)
                    throw new FilterLoader.CompileFailedException(name, res);

                Assembly asm = res.CompiledAssembly;
                // The class has no namespace, so it is looked up by its bare name; it uses the
                // implicit parameterless constructor.
                obj = asm.CreateInstance("SendAction");
                myTypeInstance = asm.GetType("SendAction");

                // GetMethod returns null when there is no public method named Action; the pending
                // set is then incomplete and is never promoted.
                mi = myTypeInstance.GetMethod("Action");

            }
            // The raw value, not the stripped code, is stored, so encoded usings and references
            // survive saving.
            sendAction = value;
            bNoCompilerError = true;

            // The three pending fields are written together under the same lock on sendAction that
            // ExecuteSendAction takes before promoting them.
            lock (sendAction)
            {
                newSendActionMethod = mi;
                newSendActionObject = obj;
                newSendActionType = myTypeInstance; 
            }
            
            // Raised after the new action is published, so handlers that run the command already
            // see the pending result.
            RaiseSendActionChanged();
        }
        
       
        
        /// <summary>
        /// True for any non-empty text, including whitespace only; in that case Send takes the
        /// action path instead of sending a frame.
        /// </summary>
        public bool HasSendAction
        {
            get
            {
                return SendAction != null && SendAction != string.Empty;
            }
        }

        /// <summary>
        /// True only when the active triple is complete; the pending triple is not considered here.
        /// </summary>
        private bool HasValidSendAction
        {
            get
            {
                return sendActionObject != null && sendActionMethod != null && sendActionType != null;
            }
        }

        /// <summary>
        /// Combines the presence of action text with the outcome of the last load-time compilation.
        /// </summary>
        public bool HasCompiledSendAction
        {
            get
            {
                return HasSendAction && bNoCompilerError;
            }
        }

        /// <summary>
        /// Reports a thread that is still alive; a finished or never-started thread counts as not
        /// executing.
        /// </summary>
        public bool IsExecuting
        {
            get { return actionThread != null && actionThread.IsAlive; }
        }

        /// <summary>
        /// Takes over another instance's worker thread, so this instance reports IsExecuting and
        /// can abort that run with StopSendAction.
        /// </summary>
        public void SetActionThread(CANCommand other)
        {
            lock (other)
            {
                actionThread = other.actionThread;
            }
        }

        /// <summary>
        /// Toggles the action. If a run is alive, a manual call stops it, while a cyclic call does
        /// nothing, so the cyclic sender never stacks or restarts runs. Otherwise the method
        /// promotes a complete pending compilation, returns when no valid action exists, injects
        /// the interface and this command into the SendAction instance, and starts a new STA
        /// thread.
        /// </summary>
        private void ExecuteSendAction(CanComm.ICanInterface canInterface, ref int cobid, byte [] data, bool cyclic, Hashtable userData)
        {
            if (IsExecuting)
            {
                if (!cyclic)
                    StopSendAction();
            }
            else
            {
                lock (sendAction)
                {
                    // All three pending fields are moved at once and then cleared, so a compiled
                    // result is promoted only once.
                    if (newSendActionMethod != null && newSendActionObject != null && newSendActionType != null)
                    {
                        sendActionMethod = newSendActionMethod;
                        sendActionObject = newSendActionObject;
                        sendActionType = newSendActionType;
                        newSendActionMethod = null;
                        newSendActionObject = null;
                        newSendActionType = null;
                    }
                }
                if (!HasValidSendAction)
                    return;

                // The same SendAction instance is reused for every run, so fields declared in user
                // code keep their values between runs.
                sendActionType.GetProperty("Can").SetValue(sendActionObject, canInterface, null);
                sendActionType.GetProperty("CanCommand").SetValue(sendActionObject, this, null);

                // cobid is copied into SendActionThread, so changes the action makes to its
                // argument do not reach the caller's variable.
                SendActionThread sat = new SendActionThread(sendActionObject, sendActionMethod, cobid, data, cyclic, userData);
                actionThread = new Thread(new ThreadStart(sat.Execute));
                // STA apartment lets action code use Windows Forms objects that require a
                // single-threaded apartment.
                actionThread.SetApartmentState(ApartmentState.STA);
                // Registers the thread with CanAccess.ThreadAbortOnExit; Execute calls Exited on
                // it once the run ends.
                sat.AbortOnAppExit(actionThread);
                // BeginEnd becomes ActionStarted or ActionAborted, and CleanCommand calls Clean,
                // which detaches handlers when the run finishes.
                sat.BeginEnd +=new SendActionThread.ActionBeginEnd(sat_BeginEnd);
                sat.CleanCommand +=new SendActionThread.CleanDelegate(Sat_CleanCommand);
                    // Started only after all handlers are attached, so the start notification of
                    // the run is not missed.
                    actionThread.Start();
            }
        }

        /// <summary>
        /// Aborts a live run only when action text exists, and clears the thread reference in every
        /// case. It holds the same lock on this as sat_BeginEnd and Copy.
        /// </summary>
        public void StopSendAction()
        {
            lock (this)
            {
                if (HasSendAction && IsExecuting)
                    actionThread.Abort();
                actionThread = null;
            }
        }

        /// <summary>
        /// Holds the arguments of one run; Execute is the thread body and reports start, end and
        /// cleanup through its two events.
        /// </summary>
        class SendActionThread
        {
            public delegate void ActionBeginEnd(bool bStart);
            public delegate void CleanDelegate();

            object sendActionObject;
            MethodInfo sendActionMethod;
            int cobid;
            byte[] data;
            bool cyclic;
            Hashtable userData;
            CanAccess.ThreadAbortOnExit threadAbortOnExit;
            
            public event ActionBeginEnd BeginEnd;
            public event CleanDelegate CleanCommand;

            void RaiseBeginEnd(bool bStart)
            {
                if (BeginEnd != null)
                    BeginEnd(bStart);
            }

            void RaiseClean()
            {
                if (CleanCommand != null)
                    CleanCommand();
            }

            public SendActionThread(object sendActionObject, MethodInfo sendActionMethod, int cobid, byte[] data, bool cyclic, Hashtable userData)
            {
                this.sendActionMethod = sendActionMethod;
                this.sendActionObject = sendActionObject;
                this.cobid = cobid;
                this.data = data;
                this.cyclic = cyclic;
                this.userData = userData;
            }

            /// <summary>
            /// Raises BeginEnd(true), invokes Action with cobid, data, cyclic and userData, and in
            /// finally always reports Exited, then BeginEnd(false), then the clean-up request,
            /// whether the run ended normally, failed or was aborted.
            /// </summary>
            public void Execute()
            {
                try
                {
                    RaiseBeginEnd(true);
                    sendActionMethod.Invoke(sendActionObject, new object[] { cobid, data, cyclic, userData });
                }
                catch (Exception e)
                {
                    // Reflection wraps exceptions thrown inside Action in
                    // TargetInvocationException; one whose inner exception is a
                    // ThreadAbortException comes from StopSendAction and is not shown.
                    if (!(e is TargetInvocationException) || !(((TargetInvocationException)e).InnerException is ThreadAbortException))
                    {
                        // For wrapped exceptions the inner message is shown, so the user sees the
                        // error from their own code rather than the reflection wrapper.
                        string message = ((e is TargetInvocationException) ? ((TargetInvocationException)e).InnerException : e).Message;

                        ControlsBase.MessageWindowInvoker mwi = new ControlsBase.MessageWindowInvoker(CommonWindows.Instance.MessageWindow);
                        mwi.Print(RM.GetString("properties.sendAction"), -1, -1, message);
                    }
                }
                finally
                {
                    if (threadAbortOnExit != null)
                        threadAbortOnExit.Exited();
                    RaiseBeginEnd(false);
                    RaiseClean();
                }
            }

            /// <summary>
            /// Must be called before the thread starts, or Execute finds threadAbortOnExit null and
            /// skips Exited.
            /// </summary>
            public void AbortOnAppExit(Thread thread)
            {
                threadAbortOnExit = new CanAccess.ThreadAbortOnExit(thread); 
            }
        }

        /// <summary>
        /// Writes the command as a "command" element to the writer.
        /// </summary>
        /// <param name="writer">The XML-write object with serialize writes the data to.</param>
        public void Serialize(XmlWriter writer)
        {
            // For example Base 0x180, a fixed node 5, Raw type, empty data and no cycling produce
            // name, cobid="180", nodenr="5", type="Raw", ShowInBusInfo and data attributes. Hex
            // values are written in lowercase without a prefix.
            writer.WriteStartElement("command");

            // attribute name
            writer.WriteAttributeString("name", Name);

            // attribute cobid hex format
            writer.WriteAttributeString("cobid", Convert.ToString(cobID.Base, 16));

            // attribute nodenr, Auto if auto else hex format
            if (cobID.IsNodeAuto)
                writer.WriteAttributeString("nodenr", "Auto");
            else
                writer.WriteAttributeString("nodenr", Convert.ToString(cobID.Node, 16));

            // attribute type
            writer.WriteAttributeString("type", Type.ToString());

            // attribute dlc, only written if type is RTR
            if (Type == CMDType.RTR)
                writer.WriteAttributeString("dlc", DLC.ToString());

            // Boolean.ToString writes "True" or "False", which matches the Boolean.TrueString
            // check used when reading.
            writer.WriteAttributeString("ShowInBusInfo", ShowInBusInfo.ToString());

            // attribute data
            writer.WriteAttributeString("data", data);

            // attribute cycle only written if needed
            if (cycleTime != DontCycle)
                writer.WriteAttributeString("cycle", Convert.ToString(cycleTime, 10));

            // attribute send action, only written if needed
            if (SendAction != string.Empty)
                writer.WriteAttributeString("sendaction", SendAction);

            // Only attributes are written, so the element has no child content.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Retrieves command data from an XML reader.
        /// </summary>
        /// <param name="reader">The XML-read object with CANCommand data.</param>
        public void Serialize(XmlReader reader)
        {
            // Setting Name through the property raises NameChanged. A missing cobid attribute
            // gives Convert.ToInt32(null, 16) = 0.
            Name = reader["name"];
            cobID.Base = Convert.ToInt32(reader["cobid"], 16);

            // "Auto" is stored as node -1; any other text is parsed as hex, and a missing
            // attribute gives 0.
            string reader_nodeid = reader["nodenr"];
            if (reader_nodeid == "Auto")
                cobID.Node = -1;
            else
                cobID.Node = Convert.ToInt32(reader_nodeid, 16);

            // A missing or unknown type falls back to Raw. The dlc attribute is applied only for
            // RTR, and DLC keeps its current value when the attribute is absent.
            string reader_type = reader["type"];
            string reader_dlc = reader["dlc"];
            if (reader_type == CMDType.Raw.ToString())
                type = CMDType.Raw;

            else if (reader_type == CMDType.RTR.ToString())
            {
                type = CMDType.RTR;
                if (reader_dlc != null)
                    DLC = Convert.ToByte(reader_dlc);
            }
            else
            {
                type = CMDType.Raw;
            }

            // Only the exact text "True" changes the flag; any other value leaves it as it was,
            // which is false for a newly constructed command.
            if (reader["ShowInBusInfo"] == Boolean.TrueString)
                ShowInBusInfo = true;
            // Round-trips the data through StringToBinary to store it in canonical text form; text
            // that cannot be parsed is kept exactly as read.
            data = reader["data"];
            try
            {
                byte[] bytes = StringToBinary.ToBinary(data);
                data = StringToBinary.ToString(bytes);
            }
            catch (Exception)
            {
                data = reader["data"];
            }
            // The cycle attribute is parsed as decimal and written to the field directly, so no
            // CycleTimeChanged is raised; an unparsable value leaves cycleTime unchanged.
            string reader_cycletime = reader["cycle"];
            if (reader_cycletime != null)
            {
                try
                {
                    cycleTime = System.Int32.Parse(reader["cycle"]);
                }
                catch
                {
                }
            }
            // Any failure while compiling keeps the text and marks it as not compiled, so it is
            // saved again unchanged and HasCompiledSendAction reports false.
            if (reader["sendaction"] != null)
            {
                try
                {
                    SetSendAction(reader["sendaction"]);
                }
                catch
                {
                    bNoCompilerError = false;
                    sendAction = reader["sendaction"];
                }
            }
        }

        /// <summary>
        /// Builds the copy through the main constructor, which gives it a new COBID set from the
        /// combined ID. It then shares the compiled and pending action objects and the worker
        /// thread reference with the original. Event handlers are not copied (see Copy), and Owner
        /// is left null.
        /// </summary>
        public object Clone()
        {
            CANCommand clone = new CANCommand(CP,useCanInterface, Name, cobID.ID, data, CycleTime, Type);

            // copy the undocumented stuff
            clone.sendAction = sendAction;
            clone.sendActionType = sendActionType;
            clone.sendActionObject = sendActionObject;
            clone.sendActionMethod = sendActionMethod;
            clone.newSendActionType = newSendActionType;
            clone.newSendActionObject = newSendActionObject;
            clone.newSendActionMethod = newSendActionMethod;
            clone.actionThread = actionThread;



            // Assigned through the property while the clone has no handlers yet, so no
            // notification leaves the clone.
            clone.ShowInBusInfo = ShowInBusInfo;
            clone.dlc = dlc;
            // The copy belongs to no folder until a caller assigns Owner, so Remove would fail on
            // it before then.
            clone.Owner = null;

            return clone;
        }

        public event CANCommandDelegate NameChanged;
        public event CANCommandDelegate DataChanged;
        public event CANCommandDelegate TypeChanged;
        public event CANCommandDelegate ShowInBusInfoChanged;
        public event CANCommandDelegate CycleTimeChanged;
        public event CANCommandDelegate DLCChanged;
        public event CANCommandDelegate SendActionChanged;
        public event CANCommandDelegate CobIdChanged;


        void RaiseNameChanged()
        {
            if (NameChanged != null)
                NameChanged(this);
        }

        void RaiseDataChanged()
        {
            if (DataChanged != null)
                DataChanged(this);
        }

        void RaiseTypeChanged()
        {
            if (TypeChanged != null)
                TypeChanged(this);
        }

        void RaiseShowInBusInfoChanged()
        {
            if (ShowInBusInfoChanged != null)
                ShowInBusInfoChanged(this);
        }

        void RaiseCycleTimeChanged()
        {
            if (CycleTimeChanged != null)
                CycleTimeChanged(this);
        }

        void RaiseDLCChanged()
        {
            if (DLCChanged != null)
                DLCChanged(this);
        }

        void RaiseSendActionChanged()
        {
            if (SendActionChanged != null)
                SendActionChanged(this);
        }

        void RaiseCobIdChanged()
        {
            if (CobIdChanged != null)
                CobIdChanged(this);
        }

        public event CANCommandDelegate ActionAborted;
        void RaiseActionAborted()
        {
            if (ActionAborted != null)
                ActionAborted(this);
        }

        public event CANCommandDelegate ActionStarted;
        void RaiseActionStarted()
        {
            if (ActionStarted != null)
                ActionStarted(this);
        }

        public string Name
        {
            get { return name; }
            set 
            {
                string old = name;
                name = value;
                if (name != old)
                    RaiseNameChanged();
            }
        }

        public CANFolder Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        

        /// <summary>
        /// Requires Owner to be set; the owning folder's Items list then drops this instance.
        /// </summary>
        public void Remove()
        {
            Owner.Items.Remove(this);
        }

        public CANCommand castCANCommand()
        {
            return this;
        }

        public CANFolder castCANFolder()
        {
            return null;
        }

        public Symbol castSymbol()
        {
            return null;
        }

        /// <summary>
        /// Clone plus copies of the ActionAborted and ActionStarted invocation lists, so a run
        /// started from the copy notifies the same handlers. The lists are read under the same lock
        /// used when those events are raised.
        /// </summary>
        public CANCommand Copy()
        {
            CANCommand clone = (CANCommand)Clone();

            if (ActionAborted != null)
            {
                lock (this)
                {
                    clone.ActionAborted = (CANCommandDelegate)(ActionAborted.Clone());
                }
            }

            if (ActionStarted != null)
            {
                lock (this)
                {
                    clone.ActionStarted = (CANCommandDelegate)(ActionStarted.Clone());
                }
            }
            return clone;
        }

        /// <summary>
        /// Runs on the worker thread at the end of every run. It clears the thread reference, drops
        /// all ActionStarted, ActionAborted and CobIdChanged handlers, and detaches the COBID
        /// handler. Removing through a new delegate works because delegates compare by target and
        /// method. From then on, COB-ID changes no longer raise CobIdChanged on this instance.
        /// </summary>
        public void Clean()
        {
            actionThread = null;
            ActionStarted = null;
            ActionAborted = null;
            CobIdChanged = null;
            cobID.IDChanged -= new COBID.COBIDDelegate(cobID_IDChanged);
        }

        /// <summary>
        /// Saves eight values; owner, command processor, CAN interface, compiled action and thread
        /// are not included.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("cobID", cobID);
            info.AddValue("name", name);
            info.AddValue("data", data);
            info.AddValue("type", type);
            info.AddValue("ShowInBusInfo", ShowInBusInfo);
            info.AddValue("cycleTime", cycleTime);
            info.AddValue("dlc", dlc);
            info.AddValue("sendAction", sendAction);
        }

        /// <summary>
        /// Restores the saved values and recompiles the action text. cp and useCanInterface stay
        /// null until PostSerialize runs. A compile failure keeps the text and clears
        /// bNoCompilerError, as the XML loader does.
        /// </summary>
        protected CANCommand(SerializationInfo info, StreamingContext context)
        {
            cobID = (COBID)info.GetValue("cobID", typeof(COBID));
            cobID.IDChanged +=new COBID.COBIDDelegate(cobID_IDChanged);
            name = info.GetString("name");
            data = info.GetString("data");
            type = (CMDType)info.GetValue("type", typeof(CMDType));
            ShowInBusInfo = (bool)info.GetValue("ShowInBusInfo",typeof(bool));
            cycleTime = info.GetInt32("cycleTime");
            dlc = info.GetByte("dlc");
            try
            {
                SetSendAction(info.GetString("sendAction"));
            }
            catch
            {
                bNoCompilerError = false;
                sendAction = info.GetString("sendAction");
            }
        }

        /// <summary>
        /// Supplies the references that binary deserialization cannot restore; it must run before
        /// any Do* method or Clone on a deserialized command.
        /// </summary>
        public void PostSerialize(Command.ICommandProcessor cp, CanOpenProtocol.IUseCanInterface useCanInterface)
        {
            this.useCanInterface = useCanInterface;
            this.cp = cp;
        }

        /// <summary>
        /// Each Do* method wraps the change in an undoable command and runs it through CP, which
        /// must be non-null.
        /// </summary>
        public void DoSetNameCommand(string name)
        {
            CP.Do(new SetNameCommand(this, name));
        }

        public void DoSetCOBIDCommand(int cobID)
        {
            CP.Do(new SetCOBIDCommand(this, cobID));
        }

        public void DoSetBaseIDCommand(int baseID)
        {
            CP.Do(new SetBaseIDCommand(this, baseID));
        }

        public void DoSetNodeNrCommand(int nodeNr)
        {
            CP.Do(new SetNodeNrCommand(this, nodeNr));
        }

        public void DoSetCycleTimeCommand(int cycleTime)
        {
            CP.Do(new SetCycleTimeCommand(this, cycleTime));
        }

        public void DoSetDataCommand(string data)
        {
            CP.Do(new SetDataCommand(this, data));
        }

        public void DoSetTypeCommand(CMDType type)
        {
            CP.Do(new SetTypeCommand(this, type));
        }

        public void DoSetShowInBusInfoCommand(bool show)
        {
            CP.Do(new SetShowInBusInfoCommand(this, show));
        }

        public void DoSetDLCCommand(byte dlc)
        {
            CP.Do(new SetDLCCommand(this, dlc));
        }

        public void DoSetSendActionCommand(string sendAction)
        {
            CP.Do(new SetSendActionCommand(this, sendAction));
        }

        void cobID_IDChanged(COBID cobID)
        {
            RaiseCobIdChanged();
        }

        /// <summary>
        /// Called on the worker thread; the events are raised under the lock on this that
        /// StopSendAction and Copy also use.
        /// </summary>
        void sat_BeginEnd(bool bStart)
        {
            lock (this)
            {
                if (bStart)
                    RaiseActionStarted();
                else
                    RaiseActionAborted();
            }
        }

        /// <summary>
        /// Invoked at the end of every run through SendActionThread.CleanCommand.
        /// </summary>
        void Sat_CleanCommand()
        {
            Clean();
        }

        /// <summary>
        /// Do saves the current value before assigning the new one, and Undo writes the saved value
        /// back. The nested commands below all follow this pattern, and their SelectCommand lets
        /// the tree select the edited command.
        /// </summary>
        class SetNameCommand : Command.ICommand, ICANOpenTreeCommand
        {
            CANCommand canCommand;
            string Name = string.Empty;
            string OldName = string.Empty;

            public SetNameCommand(CANCommand canCommand, string name)
            {
                this.canCommand = canCommand;
                Name = name;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                // The undo history text is the localized prefix followed by the new name.
                get { return RM.GetString("command.setName") + Name; }
            }

            public bool Do()
            {
                OldName = canCommand.Name;
                canCommand.Name = Name;
                return true;
            }

            public bool Undo()
            {
                canCommand.Name = OldName;
                return true;
            }

         
            #region ICANOpenTreeCommand Members

            public CANCommand SelectCommand
            {
                get { return canCommand; }
            }

            public CANFolder SelectFolder
            {
                get { return null; }
            }

            #endregion
        }

        /// <summary>
        /// Works on the combined COB-ID, so the base and the node part are saved and restored
        /// together.
        /// </summary>
        class SetCOBIDCommand : Command.ICommand, ICANOpenTreeCommand
        {
            CANCommand canCommand;
            int oldID;
            int newID;

            public SetCOBIDCommand(CANCommand canCommand, int newID)
            {
                this.canCommand = canCommand;
                this.newID = newID;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                get { return RM.GetString("command.setCOBID") + newID.ToString(); }
            }

            public bool Do()
            {
                oldID = canCommand.cobID.ID;
                canCommand.cobID.ID = newID;
                return true;
            }

            public bool Undo()
            {
                canCommand.cobID.ID = oldID;
                return true;
            }


            #region ICANOpenTreeCommand Members

            public CANCommand SelectCommand
            {
                get { return canCommand; }
            }

            public CANFolder SelectFolder
            {
                get { return null; }
            }

            #endregion
        }

        /// <summary>
        /// Changes only the base part of the COB-ID; the node part is left untouched.
        /// </summary>
        class SetBaseIDCommand : Command.ICommand, ICANOpenTreeCommand
        {
            CANCommand canCommand;
            int oldID;
            int newID;

            public SetBaseIDCommand(CANCommand canCommand, int newID)
            {
                this.canCommand = canCommand;
                this.newID = newID;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                get { return RM.GetString("command.setBaseID") + newID.ToString(); }
            }

            public bool Do()
            {
                oldID = canCommand.cobID.Base;
                canCommand.cobID.Base = newID;
                return true;
            }

            public bool Undo()
            {
                canCommand.cobID.Base = oldID;
                return true;
            }


            #region ICANOpenTreeCommand Members

            public CANCommand SelectCommand
            {
                get { return canCommand; }
            }

            public CANFolder SelectFolder
            {
                get { return null; }
            }

            #endregion
        }

        /// <summary>
        /// Changes only the node part; the XML reader represents "Auto" as -1 in this field.
        /// </summary>
        class SetNodeNrCommand : Command.ICommand, ICANOpenTreeCommand
        {
            CANCommand canCommand;
            int oldID;
            int newID;

            public SetNodeNrCommand(CANCommand canCommand, int newID)
            {
                this.canCommand = canCommand;
                this.newID = newID;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                get { return RM.GetString("command.setNodeNr") + newID.ToString(); }
            }

            public bool Do()
            {
                oldID = canCommand.cobID.Node;
                canCommand.cobID.Node = newID;
                return true;
            }

            public bool Undo()
            {
                canCommand.cobID.Node = oldID;
                return true;
            }


            #region ICANOpenTreeCommand Members

            public CANCommand SelectCommand
            {
                get { return canCommand; }
            }

            public CANFolder SelectFolder
            {
                get { return null; }
            }

            #endregion
        }

        /// <summary>
        /// Setting 0 (DontCycle) turns cyclic sending off; Undo restores the earlier period.
        /// </summary>
        class SetCycleTimeCommand : Command.ICommand, ICANOpenTreeCommand
        {
            CANCommand canCommand;
            int oldTime;
            int newTime;

            public SetCycleTimeCommand(CANCommand canCommand, int newTime)
            {
                this.canCommand = canCommand;
                this.newTime = newTime;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                get { return RM.GetString("command.setCycleTime") + newTime.ToString(); }
            }

            public bool Do()
            {
                oldTime = canCommand.CycleTime;
                canCommand.CycleTime = newTime;
                return true;
            }

            public bool Undo()
            {
                canCommand.CycleTime = oldTime;
                return true;
            }


            #region ICANOpenTreeCommand Members

            public CANCommand SelectCommand
            {
                get { return canCommand; }
            }

            public CANFolder SelectFolder
            {
                get { return null; }
            }

            #endregion
        }

        /// <summary>
        /// The history text contains the new data string as entered.
        /// </summary>
        class SetDataCommand : Command.ICommand, ICANOpenTreeCommand
        {
            CANCommand canCommand;
            string oldData;
            string newData;

            public SetDataCommand(CANCommand canCommand, string newData)
            {
                this.canCommand = canCommand;
                this.newData = newData;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                get { return RM.GetString("command.setData") + newData; }
            }

            public bool Do()
            {
                oldData = canCommand.Data;
                canCommand.Data = newData;
                return true;
            }

            public bool Undo()
            {
                canCommand.Data = oldData;
                return true;
            }


            #region ICANOpenTreeCommand Members

            public CANCommand SelectCommand
            {
                get { return canCommand; }
            }

            public CANFolder SelectFolder
            {
                get { return null; }
            }

            #endregion
        }

        /// <summary>
        /// Changing the type does not change DLC or Data; both keep their values for a later switch
        /// back.
        /// </summary>
        class SetTypeCommand : Command.ICommand, ICANOpenTreeCommand
        {
            CANCommand canCommand;
            CMDType oldType;
            CMDType newType;

            public SetTypeCommand(CANCommand canCommand, CMDType newType)
            {
                this.canCommand = canCommand;
                this.newType = newType;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                get { return RM.GetString("command.setType") + newType.ToString(); }
            }

            public bool Do()
            {
                oldType = canCommand.Type;
                canCommand.Type = newType;
                return true;
            }

            public bool Undo()
            {
                canCommand.Type = oldType;
                return true;
            }


            #region ICANOpenTreeCommand Members

            public CANCommand SelectCommand
            {
                get { return canCommand; }
            }

            public CANFolder SelectFolder
            {
                get { return null; }
            }

            #endregion
        }

        /// <summary>
        /// Stores the new flag in the constructor; the old flag is captured only when Do runs.
        /// </summary>
        class SetShowInBusInfoCommand : Command.ICommand, ICANOpenTreeCommand
        {
            CANCommand canCommand;
            bool oldShow;
            bool newShow;

            public SetShowInBusInfoCommand(CANCommand canCommand, bool show)
            {
                this.canCommand = canCommand;
                newShow = show;
            }

            public bool Reversible
            {
                get { return true; }
            }

           string Command.ICommand.Name
            {
                get { return RM.GetString("command.setShowInBusInfo") + newShow.ToString(); }
            }

            public bool Do()
            {
                oldShow = canCommand.ShowInBusInfo;
                canCommand.ShowInBusInfo = newShow;
                return true;
            }

            public bool Undo()
            {
                canCommand.ShowInBusInfo = oldShow;
                return true;
            }


            #region ICANOpenTreeCommand Members

            public CANCommand SelectCommand
            {
                get { return canCommand; }
            }

            public CANFolder SelectFolder
            {
                get { return null; }
            }

            #endregion
        }

        /// <summary>
        /// The value is not checked against the CAN limit; it is stored as given.
        /// </summary>
        class SetDLCCommand : Command.ICommand, ICANOpenTreeCommand
        {
            CANCommand canCommand;
            byte oldDLC;
            byte newDLC;

            public SetDLCCommand(CANCommand canCommand, byte newDLC)
            {
                this.canCommand = canCommand;
                this.newDLC = newDLC;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                get { return RM.GetString("command.setDLC") + newDLC.ToString(); }
            }

            public bool Do()
            {
                oldDLC = canCommand.DLC;
                canCommand.DLC = newDLC;
                return true;
            }

            public bool Undo()
            {
                canCommand.DLC = oldDLC;
                return true;
            }


            #region ICANOpenTreeCommand Members

            public CANCommand SelectCommand
            {
                get { return canCommand; }
            }

            public CANFolder SelectFolder
            {
                get { return null; }
            }

            #endregion
        }

        /// <summary>
        /// Do reports false when the stored text is unchanged after the call, for example when the
        /// same text is set again. A compile error in SetSendAction propagates out of Do before
        /// anything changes.
        /// </summary>
        class SetSendActionCommand : Command.ICommand, ICANOpenTreeCommand
        {
            CANCommand canCommand;
            string oldSendAction = string.Empty;
            string newSendAction = string.Empty;

            public SetSendActionCommand(CANCommand canCommand, string sendAction)
            {
                this.canCommand = canCommand;
                newSendAction = sendAction;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                // Unlike the other commands, the history text does not include the new value.
                get { return RM.GetString("command.setSendAction"); }
            }

            public bool Do()
            {
                oldSendAction = canCommand.SendAction;
                canCommand.SetSendAction(newSendAction);
                if (canCommand.SendAction == oldSendAction)
                    return false;
                else
                    return true;
            }

            /// <summary>
            /// Undo ignores a CompileFailedException, so it reports success even when the earlier
            /// text no longer compiles and the current action stays in place.
            /// </summary>
            public bool Undo()
            {
                try
                {
                    canCommand.SetSendAction(oldSendAction);
                }
                catch (FilterLoader.CompileFailedException)
                {
                }
                return true;
            }


            #region ICANOpenTreeCommand Members

            public CANCommand SelectCommand
            {
                get { return canCommand; }
            }

            public CANFolder SelectFolder
            {
                get { return null; }
            }

            #endregion
        }

        /// <summary>
        /// Send the data of this command by using the given interface
        /// </summary>
        /// <param name="canInterface">The interface the data is sent with.</param>
        /// <param name="isCyclicCalled">True if called by the cyclic sender.</param>
        public void Send(CanComm.ICanInterface canInterface,bool isCyclicCalled)
        {
            // The full COB-ID and the parsed bytes are computed first; ToBinary runs outside any
            // try, so invalid data text throws to the caller.
            int cobid = cobID.ID;

            byte[] bytes = StringToBinary.ToBinary(Data);

            

            // With action text present, nothing is sent directly: the action receives the cob ID,
            // the bytes, the cyclic flag and FilterManager.UserData, and sends frames itself
            // through its Can property.
            if (HasSendAction)
                // user defined send function 
               ExecuteSendAction(canInterface, ref cobid, bytes,isCyclicCalled,FilterManager.UserData);
                
            else
            {
                // the default send function sends the data directly to the interface

                CanComm.CanOutgoing c = null;

                // For example, an RTR command with DLC 8 becomes CanOutgoing(Name, cobid, 8) and
                // its data bytes are ignored, while a Raw command carries the bytes parsed from
                // Data.
                if (Type == CMDType.RTR)
                    c = new CanOutgoing(Name, cobid, DLC);
                else
                    c = new CanOutgoing(Name, cobid, bytes);

                // Any exception from the interface's Send is caught and ignored, so a failed send
                // is not reported to the caller.
                try{
                canInterface.Send(c);
                }catch(Exception)
                {
                }
            }
        }

        

       
    }
}
