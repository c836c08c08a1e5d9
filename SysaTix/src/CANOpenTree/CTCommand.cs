/*
 * Shows one CAN command as an editable tree row and keeps the row in step with the command object.
 * The row has columns for the name, the hex CAN-ID, the data and an optional ASCII rendering. The
 * constructor fills these columns, picks a property bag and subscribes to change events on the
 * command and its COB-ID, and Remove detaches them again. Sending either fires the command once or
 * hands it to the tree's cyclic-send list. Color and icon then show whether the row is cyclic,
 * running a send action or idle, and action start or abort notices are posted to the view's thread
 * before the row is recolored.
 */
using ControlsBase;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SysaTix.CANOpenTree
{ // *********************************************
  // *                                           *
  // *             Command Item                  *
  // *                                           *
  // *********************************************
  public class CTCommand : BraveNex.TreeListInplaceEdit.EditableTreeItem, ICTBase, ControlsBase.IHaveProperties
  {
    public CANCommand canCommand;

    /// <summary>
    /// Set by SetColor between an ActionStarted and an ActionAborted notice; SetImage uses it to
    /// choose the running variants of the icon.
    /// </summary>
    bool bExecuting = false;

    /// <summary>
    /// Create the property bag depending on the
    /// type of the CAN command
    /// </summary>
    private ControlsBase.CanPropertyBag propertyBag = null;

    /// <summary>
    /// ASCIIColumn decides whether a fourth column exists; UpdateDataText later detects it by
    /// SubItems.Count &gt; 3 instead of keeping the flag.
    /// </summary>
    public CTCommand(CANCommand p_CANCommand, bool ASCIIColumn)
      : base(p_CANCommand.Name)
    {
      canCommand = p_CANCommand;

      // Lets each subitem keep its own font, so the fixed-width font on the data and ASCII columns
      // takes effect.
      UseItemStyleForSubItems = false;

      // CAN-ID
      SubItems.Add(new CTSubItem());
      // CAN-Data
      SubItems.Add(new CTSubItem());
      // Index 2 is the data column: index 0 is the row's own text and index 1 is the CAN-ID
      // subitem added just above.
      SubItems[2].Font = CommandTree.FixedWidthFont;
      // ASCII
      if (ASCIIColumn)
      {
        SubItems.Add(new CTSubItem());
        SubItems[3].Font = CommandTree.FixedWidthFont;
      }

      UpdateCOBID();
      UpdateDataText();

      propertyBag = PropertyBagFactory.Create(canCommand);

      // Base and node changes only notify property views, while an ID change also rewrites the hex
      // ID column.
      canCommand.cobID.BaseChanged += new COBID.COBIDDelegate(COBID_BaseChanged);
      canCommand.cobID.NodeChanged += new COBID.COBIDDelegate(COBID_NodeChanged);
      canCommand.cobID.IDChanged += new COBID.COBIDDelegate(COBID_IDChanged);

      canCommand.NameChanged += new CANCommand.CANCommandDelegate(canCommand_NameChanged);
      canCommand.DataChanged += new CANCommand.CANCommandDelegate(canCommand_DataChanged);
      canCommand.DLCChanged += new CANCommand.CANCommandDelegate(canCommand_DLCChanged);
      canCommand.CycleTimeChanged += new CANCommand.CANCommandDelegate(canCommand_CycleTimeChanged);
      canCommand.TypeChanged += new CANCommand.CANCommandDelegate(canCommand_TypeChanged);
      canCommand.ShowInBusInfoChanged += new CANCommand.CANCommandDelegate(CanCommand_ShowInBusInfoChanged);
      canCommand.SendActionChanged += new CANCommand.CANCommandDelegate(canCommand_SendActionChanged);
      // The start and abort subscriptions are taken under a lock on the command, so they are
      // serialized with other code locking the same object; Remove detaches them under the same
      // lock.
      lock (canCommand)
      {
        canCommand.ActionAborted += new CANCommand.CANCommandDelegate(canCommand_ActionAborted);
        canCommand.ActionStarted += new CANCommand.CANCommandDelegate(canCommand_ActionStarted);
      }
      SetImage();
    }

    void COBID_BaseChanged(COBID cobID)
    {
      Property.RaisePropertyChanged();
    }

    void COBID_NodeChanged(COBID cobID)
    {
      Property.RaisePropertyChanged();
    }

    void COBID_IDChanged(COBID cobID)
    {
      // Uppercase hex with no prefix, e.g. ID 385 shows as "181".
      SubItems[1].Text = canCommand.cobID.ID.ToString("X");
      Text = Text; //Force OnDraw
      Property.RaisePropertyChanged();
    }

    public override void Remove()
    {
      canCommand.cobID.BaseChanged -= new COBID.COBIDDelegate(COBID_BaseChanged);
      canCommand.cobID.NodeChanged -= new COBID.COBIDDelegate(COBID_NodeChanged);
      canCommand.cobID.IDChanged -= new COBID.COBIDDelegate(COBID_IDChanged);

      canCommand.NameChanged -= new CANCommand.CANCommandDelegate(canCommand_NameChanged);
      canCommand.DataChanged -= new CANCommand.CANCommandDelegate(canCommand_DataChanged);
      canCommand.DLCChanged -= new CANCommand.CANCommandDelegate(canCommand_DLCChanged);
      canCommand.CycleTimeChanged -= new CANCommand.CANCommandDelegate(canCommand_CycleTimeChanged);
      canCommand.TypeChanged -= new CANCommand.CANCommandDelegate(canCommand_TypeChanged);

      // A running cyclic send or send action is stopped before the handlers are detached; a
      // row dropped by collapsing its folder has no row shown any more and leaves it running.
      if (Visible)
        Stop();
      lock (canCommand)
      {
        canCommand.ActionAborted -= new CANCommand.CANCommandDelegate(canCommand_ActionAborted);
        canCommand.ActionStarted -= new CANCommand.CANCommandDelegate(canCommand_ActionStarted);
      }
      base.Remove();
    }

    #region ICTBase Members
    public ICANBase CANBase
    {
      get { return canCommand; }
    }

    public CommandTree ListView
    {
      get { return (CommandTree)base.ListView; }
    }

    public ControlsBase.CanPropertyBag Property
    {
      get { return propertyBag; }
    }

    public TreeListViewItem TreeItem
    { get { return this; } }

    /// <summary>
    /// With a non-zero CycleTime the command goes to the tree's cyclic list instead of being sent
    /// here; with CycleTime 0 it is sent once on canInterface.
    /// </summary>
    public void Send(CanComm.ICanInterface canInterface, bool bWithFolders)
    {
      //Command is to send cyclic
      if (canCommand.CycleTime != 0)
      {
        // A folder-wide send only ever starts cyclic sending, so commands already running stay on;
        // a send of this row alone toggles it on or off.
        if (bWithFolders)
          StartCyclic();
        else
          ToggleCyclic();
      }
      else
        canCommand.Send(canInterface, false);
    }

    /// <summary>
    /// Stops whichever kind of sending is active: it leaves the cyclic list if it is in it, and
    /// otherwise the command's send action is stopped.
    /// </summary>
    public void Stop()
    {
      if (IsCyclicSent)
        StopCyclic();
      else
        canCommand.StopSendAction();
    }

    /// <summary>
    /// The cast methods let holders of an ICTBase test the row kind; for a command row only
    /// castCTCommand returns non-null.
    /// </summary>
    public CTFolder castCTFolder()
    {
      return null;
    }

    public CTCommand castCTCommand()
    {
      return this;
    }

    public CTSymbol castCTSymbol()
    {
      return null;
    }
    #endregion

    #region Event Callbacks
    /// <summary>
    /// The bag is rebuilt only when the new type maps to a different bag class, e.g. Raw to RTR;
    /// types that both map to the Raw bag keep the existing bag.
    /// </summary>
    void canCommand_TypeChanged(CANCommand command)
    {
      ControlsBase.CanPropertyBag newPropertyBag = PropertyBagFactory.Create(canCommand);
      ControlsBase.CanPropertyBag oldPropertyBag = propertyBag;

      if (newPropertyBag.GetType().Equals(oldPropertyBag.GetType()))
        return;

      propertyBag = newPropertyBag;

      // Listeners still holding the old bag are told which bag replaces it.
      oldPropertyBag.RaiseReplaced(newPropertyBag);

      // The data column depends on the type, because an RTR command shows its DLC instead of data
      // bytes.
      UpdateDataText();
    }

    void CanCommand_ShowInBusInfoChanged(CANCommand command)
    {
    }

    void canCommand_NameChanged(CANCommand command)
    {
      Text = canCommand.Name;
    }

    void canCommand_DataChanged(CANCommand command)
    {
      UpdateDataText();
    }

    void canCommand_DLCChanged(CANCommand command)
    {
      UpdateDataText();
    }

    /// <summary>
    /// A non-zero cycle time paints the row red and registers the command with the tree's cyclic
    /// sender; zero paints it black and unregisters it. Without a view only color and icon change.
    /// </summary>
    void canCommand_CycleTimeChanged(CANCommand command)
    {
      if (command.CycleTime == 0)
      {
        ForeColor = System.Drawing.Color.Black;

        if (ListView != null)
          ListView.SendCyclic.UnRegister(canCommand);
      }
      else
      {
        ForeColor = System.Drawing.Color.Red;

        if (ListView != null)
          ListView.SendCyclic.Register(canCommand);
      }

      SetImage();
    }

    void canCommand_SendActionChanged(CANCommand command)
    {
      SetImage();
    }

    /// <summary>
    /// The icon depends on three facts: whether the cycle time is non-zero, whether there is a send
    /// action, and whether the row is running. Example: a cyclic command with a running action but
    /// not in the cyclic list gets 27; idle with a compiled action it gets 22, and uncompiled 26.
    /// </summary>
    private void SetImage()
    {
      int imageIndex;

      if (canCommand.CycleTime != 0)
      {
        if (canCommand.HasSendAction)
          imageIndex = (bExecuting && IsCyclicSent) ? 24 : (bExecuting ? 27 : (IsCyclicSent ? 23 : (IsSendActionOk ? 22 : 26)));
        else
          imageIndex = IsCyclicSent ? 19 : 18;
      }
      else
      {
        if (canCommand.HasSendAction)
          imageIndex = (bExecuting) ? 21 : (IsSendActionOk ? 20 : 26);
        else
          imageIndex = 25;
      }
      // The icon is written and repainted only on a real change.
      if (ImageIndex != imageIndex)
      {
        ImageIndex = imageIndex;
        if (ListView != null)
          ListView.Invalidate(Bounds);
      }
    }

    private bool IsSendActionOk
    {
      get { return canCommand.HasCompiledSendAction; }
    }

    /// <summary>
    /// These notices may come from another thread, so the recolor is posted through BeginInvoke;
    /// with no view the notice is dropped.
    /// </summary>
    void canCommand_ActionStarted(CANCommand command)
    {
      if (ListView != null)
        ListView.BeginInvoke((SetColorFu)SetColor, new object[] { true });
    }

    void canCommand_ActionAborted(CANCommand command)
    {
      if (ListView != null)
        ListView.BeginInvoke((SetColorFu)SetColor, new object[] { false });
    }

    /// <summary>
    /// The row is green while an action runs; afterwards it is red if still sent cyclically, else
    /// black. bExecuting is set before SetImage so the icon shows the new state.
    /// </summary>
    private void SetColor(bool bStarted)
    {
      if (bStarted)
        ForeColor = System.Drawing.Color.Green;
      else
        ForeColor = (canCommand.CycleTime != 0 && IsCyclicSent) ? Color.Red : Color.Black;

      bExecuting = bStarted;
      SetImage();
    }
    #endregion

    #region EditableTreeItem
    /// <summary>
    /// RTR commands show "DLC = n" and a blank ASCII column; other types show the data string and
    /// its bytes as ASCII.
    /// </summary>
    private void UpdateDataText()
    {
      bool bASCII = SubItems.Count > 3;
      if (canCommand.Type == CANCommand.CMDType.RTR)
      {
        SubItems[2].Text = string.Format("DLC = {0}", canCommand.DLC);
        if (bASCII)
          SubItems[3].Text = string.Empty;
      }
      else
      {
        SubItems[2].Text = canCommand.Data;
        if (bASCII)
          SubItems[3].Text = StringToBinary.ToASCII(StringToBinary.ToBinary(canCommand.Data));
      }
      Text = Text; //Force OnDraw
    }

    public void UpdateCOBID()
    {
      SubItems[1].Text = canCommand.cobID.ID.ToString("X");
      Text = Text; //Force OnDraw
    }

    /// <summary>
    /// The ASCII column (3) of an RTR command cannot be edited, since it holds no data there.
    /// </summary>
    public override bool Edit(int column, int caretPos)
    {
      if (canCommand.Type == CANCommand.CMDType.RTR && column == 3)
        return false;
      else
      return base.Edit(column, caretPos);
    }

    /// <summary>
    /// The edited text goes to the property bag for that column, then a change notice refreshes
    /// property views.
    /// </summary>
    public override void OnEndEdit(int column, string text)
    {
      Property.SetColumnValue(column, text);
      Property.RaisePropertyChanged();
    }
    #endregion

    #region CyclicSending
    /// <summary>
    /// Action on a single click
    /// If a command belongs to the SendCyclic list, it will be toggled, otherwise nothing happens
    /// </summary>
    private void ToggleCyclic()
    {
      // Toggle returns whether the command is in the cyclic list afterwards. The row must already
      // be in a view here.
      if (ListView.SendCyclic.Toggle(canCommand))
        ForeColor = System.Drawing.Color.Red;
      else
        ForeColor = System.Drawing.Color.Black;

      SetImage();
    }

    /// <summary>
    /// StartCyclic and StopCyclic toggle only when the state differs, so repeated calls change
    /// nothing.
    /// </summary>
    private void StartCyclic()
    {
      if (!IsCyclicSent)
        ToggleCyclic();
    }

    private void StopCyclic()
    {
      if (IsCyclicSent)
        ToggleCyclic();
    }

    /// <summary>
    /// A row that is not in any view counts as not cyclic.
    /// </summary>
    bool IsCyclicSent
    {
      get
      {
        return ListView != null ? ListView.SendCyclic.Find(canCommand) : false;
      }
    }
    #endregion
    #region CanCyclicSenderItem
    /// <summary>
    /// True while a send action executes, or while the command has a non-zero cycle time and is in
    /// the cyclic list; folders combine this over their children.
    /// </summary>
    public bool IsSended
    {
      get 
      {
        if ((canCommand.HasSendAction && canCommand.IsExecuting) ||
            (canCommand.CycleTime != 0 && IsCyclicSent))
          return true;

        return false;
      }
    }
    public bool IsToSend
    {
      get
      {
        return !IsSended;
      }
    }
    #endregion

    /// <summary>
    /// BeginInvoke takes a Delegate, so SetColor is passed through this delegate type.
    /// </summary>
    delegate void SetColorFu(bool bStarted);
  }
}
