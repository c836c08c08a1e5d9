/*
 * Shows a symbol-table entry as a tree row with a fixed icon and two empty extra columns. The row
 * updates its text only when the symbol reports a change to its Name. It implements the tree's
 * common row interface but sends nothing: Send and Stop do nothing, and it never counts as sending
 * or ready to send.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace SysaTix.CANOpenTree
{
  public class CTSymbol : BraveNex.TreeListInplaceEdit.EditableTreeItem, ICTBase, ControlsBase.IHaveProperties
  {
    public Symbol symbol;
    private ControlsBase.CanPropertyBag propertyBag;
    /// <summary>
    /// Uses the same column layout as a command row, with the fixed-width font on column 2 so
    /// symbol rows line up with commands; no ASCII column is added.
    /// </summary>
    public CTSymbol(Symbol symbol) : base(symbol.Name)
    {
      this.symbol = symbol;

      UseItemStyleForSubItems = false;

      // CAN-ID
      SubItems.Add(new CTSubItem());
      // CAN-Data
      SubItems.Add(new CTSubItem());
      SubItems[2].Font = CommandTree.FixedWidthFont;

      this.symbol.PropertyChanged += Symbol_PropertyChanged;

      UpdateCOBID();
      UpdateDataText();

      propertyBag = PropertyBagFactory.Create(this.symbol);

      SetImage();
    }

    void Symbol_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      Symbol s = sender as Symbol;
      // Only Name changes raised by a Symbol sender matter; every other property name is ignored.
      if (s == null || e.PropertyName != "Name")
        return;

      Text = symbol.Name;
    }

    public override void Remove()
    {
      // Detaches the constructor's handler so the symbol stops updating a row that has been
      // removed.
      symbol.PropertyChanged -= Symbol_PropertyChanged;
      base.Remove();
    }

    #region ICTBase Members
    public ICANBase CANBase
    {
      get { return symbol; }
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

    public void Send(CanComm.ICanInterface canInterface, bool bWithFolders)
    {
    }

    public void Stop()
    {
    }

    public CTFolder castCTFolder()
    {
      return null;
    }

    public CTCommand castCTCommand()
    {
      return null;
    }

    public CTSymbol castCTSymbol()
    {
      return this;
    }
    #endregion

    #region Drawing gedoens
    private void SetImage()
    {
      int imageIndex;

      // The icon is fixed; it is written on the first call and repainted only once the row is in a
      // view.
      imageIndex = 40;

      if (ImageIndex != imageIndex)
      {
        ImageIndex = imageIndex;
        if (ListView != null)
          ListView.Invalidate(Bounds);
      }
    }
    #endregion

    #region EditableTreeItem
    /// <summary>
    /// Symbols have no ID or data text, so these methods only force a redraw.
    /// </summary>
    private void UpdateDataText()
    {
      Text = Text; //Force OnDraw
    }

    public void UpdateCOBID()
    {
      Text = Text; //Force OnDraw
    }

    public override bool Edit(int column, int caretPos)
    {
      return base.Edit(column, caretPos);
    }

    public override void OnEndEdit(int column, string text)
    {
      Property.SetColumnValue(column, text);
      Property.RaisePropertyChanged();
    }
    #endregion

    #region CanCyclicSenderItem
    /// <summary>
    /// Both are false, so a folder holding only symbols reports neither sending nor ready to send.
    /// </summary>
    public bool IsSended
    {
      get {return false; }
    }
    public bool IsToSend
    {
      get { return false; }
    }
    #endregion
  }
}
