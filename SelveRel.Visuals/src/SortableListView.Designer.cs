namespace SelveRel.Visuals
{
    partial class SortableListView
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.ImageList headerImages;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SortableListView));
            this.headerImages = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // headerImages
            // 
            this.headerImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("headerImages.ImageStream")));
            this.headerImages.TransparentColor = System.Drawing.Color.Transparent;
            this.headerImages.Images.SetKeyName(0, "arrUp.png");
            this.headerImages.Images.SetKeyName(1, "arrDn.png");
            this.ResumeLayout(false);
        }

        #endregion
    }
}
