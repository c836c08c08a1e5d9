/*
 * Hosts one PDOMappingList that fills the control and stretches with it through its anchors; Init
 * passes the mapping arrays to that list and Value reads its text back, so the editor holds no
 * mapping data itself.
 */
using System.Windows.Forms;

namespace CanOpenProtocol.Controls {
  public class PDOMappingEditor : System.Windows.Forms.UserControl {
    private PDOMappingList listBox1;
    private System.ComponentModel.Container components = null;

    // ------------------------------------------------------------------
    public PDOMappingEditor() {
      // Creates listBox1, which Init and Value then use without a null check.
      InitializeComponent();
    }
 
    // ------------------------------------------------------------------
    protected override void Dispose( bool disposing ) {
      if( disposing ) {
        if(components != null) {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    private void InitializeComponent() {
      this.Name = "PDOMappingEditor";
      this.listBox1 = new PDOMappingList();
      this.SuspendLayout();
      // 
      // listBox1
      // 
      this.listBox1.AllowDrop = true;
      this.listBox1.Anchor = (( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
        | System.Windows.Forms.AnchorStyles.Left )
        | System.Windows.Forms.AnchorStyles.Right;
      this.listBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.listBox1.ExpandMethod = System.Windows.Forms.TreeListViewExpandMethod.NeverVisible;
      this.listBox1.FullRowSelect = true;
      this.listBox1.GridLines = true;
      this.listBox1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
      this.listBox1.HideSelection = false;
      this.listBox1.Location = new System.Drawing.Point( 0, 0 );
      this.listBox1.Name = "listBox1";
      this.listBox1.Size = new System.Drawing.Size( 186, 186 );
      this.listBox1.TabIndex = 1;
      // 
      // PDOMappingEditor
      // 
      this.Controls.Add( this.listBox1 );
      this.Size = new System.Drawing.Size( 184, 184 );
      this.ResumeLayout( false );

    }

    /// <summary>
    /// The three arrays are passed through unchanged and are read together, one index per mapping
    /// row.
    /// </summary>
    public void Init(int[] idx, int[] subIdx, int[] bits) {
      this.listBox1.Init(idx, subIdx, bits);
    }

    public string Value {
      get {
        // The text is produced by the list control, not kept in this editor.
        return this.listBox1.Value;
      }
    }
  }
}
