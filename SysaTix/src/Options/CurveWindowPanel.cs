/*
 * Keeps an editable list of evaluation cards and a curve refresh interval for the options dialog.
 * The constructor loads the cards from their file and fills the list view. Selecting items hands
 * property bags for them to the property editor, and the Create and Delete buttons change the
 * in-memory list and rebuild the view. Init must run before Apply, because Apply writes through
 * the settings object that Init stores. Apply saves the card list, stores the interval in the
 * settings and passes it straight to the running curve window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using ControlsBase;

using SelveRel.Visuals;
using SysaTix.LogWindow;
using ApplicationSettings;
using ApplicationSettings.Options;
using System.IO;

namespace SysaTix.Options
{

    /// <summary>
    /// configuration panel for correction values of CurveWindow
    /// </summary>
    public class CurveWindowPanel : UserControl, IOptionsDlgPanel
    {
        /// <summary>
        /// Set by Init and read by Apply, so Apply needs a prior Init.
        /// </summary>
        private ApplicationSettings.Settings settings;
        private static string standardFile = Path.Combine(Application.UserAppDataPath, "channels.xml");
        /// <summary>
        /// Working list of cards. Edits, additions and deletions stay in this list until Apply
        /// saves it, and the list view is rebuilt from it after each change.
        /// </summary>
        private List<EvaluationCard> EvalCards;
        private List<string> evalCardNames = new List<string>();
        /// <summary>
        /// Last accepted interval. Init and Tb_TextChanged write it, and Apply reads it.
        /// </summary>
        private int RefreshInterval;
        
        private System.Windows.Forms.ListView lvTypes;
        private System.Windows.Forms.GroupBox gbxValueTypes;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.SplitContainer splcContainer;
        private PropertyEditorControl PEditor;
        private System.Windows.Forms.GroupBox gbxGeneralProperties;
        private System.Windows.Forms.Label label1;
        private SelveRel.Visuals.NumberTextBox tbRefreshInterval;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public CurveWindowPanel()
            : base()
        {
            
            // This must come first, since the following lines use the list view it creates.
            InitializeComponent();

            // Details view with one column shows each card as a row under the column header.
            lvTypes.View = View.Details;
            lvTypes.Columns.Add("Valuetypes");
            // The column width is set once here from the designer width (153 gives 149) and does
            // not follow later resizing of the docked list.
            lvTypes.Columns[0].Width = lvTypes.Width - 4;

            //Lädt Einstellungen
            EvalCards = EvaluationCard.LoadList(EvaluationCard.EvalCardsFile); ;
            UpdateLVTypes();
        }

        /// <summary>
        /// Rebuilds the list view from EvalCards. BeginUpdate and EndUpdate hold back redrawing
        /// while all items are replaced.
        /// </summary>
        private void UpdateLVTypes()
        {
            lvTypes.BeginUpdate();
            lvTypes.Items.Clear();
            foreach (EvaluationCard card in EvalCards)
            {
                // The list holds the card objects themselves, so the selection and delete handlers
                // can cast each item back to EvaluationCard.
                lvTypes.Items.Add(card);
            }
            lvTypes.EndUpdate();
        }

        /// <summary>
        /// Appends one card to the end of EvalCards and rebuilds the view, so the new card appears
        /// as the last row.
        /// </summary>
        private void createEvalCard()
        {
            // A new value type starts with placeholder text and all numeric fields at zero, and is
            // only persisted on Apply.
            EvaluationCard evalCard = new EvaluationCard("new Valuetype", "", 0, 0, 0, 0, "");
            EvalCards.Add(evalCard);
            UpdateLVTypes();
        }

        #region Part of IOptionsDlgPanel

        public void Init(Settings settings)
        {
            this.settings = settings;
            // The value is read into the field first so the lower bound can be applied before it
            // is shown.
            RefreshInterval = settings.CurveRefreshInterval;
            // Stored values below 10 are raised to 10 to match the text box minimum. For example,
            // a stored 0 is shown and applied as 10.
            if (RefreshInterval < 10) RefreshInterval = 10;
            // Setting Text raises Tb_TextChanged, which parses it back into RefreshInterval.
            tbRefreshInterval.Text = RefreshInterval.ToString();
        }

        /// <summary>
        /// The steps run in a fixed order: save the cards, write the setting, then push the
        /// interval to the window.
        /// </summary>
        public void Apply()
        {
            // Save receives a read-only wrapper over the live list rather than a copy, so
            // additions and deletions made since Init are included.
            ReadOnlyCollection<EvaluationCard> tempList = new ReadOnlyCollection<EvaluationCard>(EvalCards);
            EvaluationCard.Save(tempList);

            // The setting takes the value last parsed from the text box, which may differ from the
            // one Init loaded.
            settings.CurveRefreshInterval = RefreshInterval;

            // The running curve window takes the new interval immediately, not only through the
            // stored settings.
            CurveWindow.Instance.RefreshInterval = RefreshInterval;

        }

        #endregion

        private void lvTypes_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // The editor is rebuilt from the whole current selection on every change. An empty
            // selection yields an empty array.
            CanPropertyBag[] PBs = new CanPropertyBag[lvTypes.SelectedItems.Count];
            int i = 0;
            foreach (ListViewItem item in lvTypes.SelectedItems) //festlegen der Anzuzeigenden Werte
            {
                // Each selected card is wrapped in a new property bag, so selecting three cards
                // passes an array of three bags.
                PBs[i] = new EvaluationCardPropertyBag((EvaluationCard)item);
                i++;
            }
            PEditor.SelectProperties(PBs);
        }



        private void btnAdd_Click(object sender, System.EventArgs e)
        {
            createEvalCard();
        }

        /// <summary>
        /// Removes every selected card from EvalCards. Nothing reaches the file until Apply.
        /// </summary>
        private void btnDelete_Click(object sender, System.EventArgs e)
        {
            foreach (ListViewItem item in lvTypes.SelectedItems)
            {
                // Only EvalCards changes inside the loop. Refreshing the list view afterwards
                // keeps SelectedItems stable while it is enumerated.
                EvalCards.Remove((EvaluationCard)item); 
            }
            UpdateLVTypes();
        }

        /// <summary>
        /// handler for value changes of tbnumber
        /// </summary>
        private void Tb_TextChanged(object sender, System.EventArgs e)
        {
            string text = ((TextBox)sender).Text;
            try
            {
                // Empty or non-numeric text throws FormatException and is ignored, so
                // RefreshInterval keeps its last parsed value.
                int num = int.Parse(text);
                // Only the refresh interval box is handled. A number parsed from any other sender
                // is dropped.
                if (sender == tbRefreshInterval)
                {
                    RefreshInterval = num;
                }
            }
            catch (System.OverflowException)
            {
                // A number outside Int32 range, such as 3000000000, shows an error and puts the
                // last accepted value back into the box.
                MessageBox.Show(RM.GetString("cwp.windows.wronginput.text"),
                                "Error",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                // Writing Text here raises TextChanged again. The restored value parses, so the
                // handler does not come back to this branch.
                if (sender == tbRefreshInterval)
                {
                    ((TextBox)sender).Text = RefreshInterval.ToString();
                }
            }
            catch (System.FormatException)
            {
            }
        }

        /// <summary>
        /// remove resources
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only when disposing is true and the container exists.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Component-Designer generated code
        /// <summary>
        /// Required method for Designer support
        /// </summary>
        private void InitializeComponent()
        {
            this.lvTypes = new System.Windows.Forms.ListView();
            this.gbxValueTypes = new System.Windows.Forms.GroupBox();
            this.splcContainer = new System.Windows.Forms.SplitContainer();
            this.PEditor = new PropertyEditorControl();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.gbxGeneralProperties = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tbRefreshInterval = new SelveRel.Visuals.NumberTextBox();
            this.gbxValueTypes.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splcContainer)).BeginInit();
            this.splcContainer.Panel1.SuspendLayout();
            this.splcContainer.Panel2.SuspendLayout();
            this.splcContainer.SuspendLayout();
            this.gbxGeneralProperties.SuspendLayout();
            this.SuspendLayout();
            // 
            // lvTypes
            // 
            this.lvTypes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvTypes.Location = new System.Drawing.Point(0, 0);
            this.lvTypes.Name = "lvTypes";
            this.lvTypes.Size = new System.Drawing.Size(153, 167);
            this.lvTypes.TabIndex = 0;
            this.lvTypes.UseCompatibleStateImageBehavior = false;
            this.lvTypes.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.lvTypes_ItemSelectionChanged);
            // 
            // gbxValueTypes
            // 
            this.gbxValueTypes.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbxValueTypes.Controls.Add(this.splcContainer);
            this.gbxValueTypes.Controls.Add(this.btnAdd);
            this.gbxValueTypes.Controls.Add(this.btnDelete);
            this.gbxValueTypes.Location = new System.Drawing.Point(3, 76);
            this.gbxValueTypes.Name = "gbxValueTypes";
            this.gbxValueTypes.Size = new System.Drawing.Size(426, 220);
            this.gbxValueTypes.TabIndex = 4;
            this.gbxValueTypes.TabStop = false;
            this.gbxValueTypes.Text = "Valuetypes";
            // 
            // splcContainer
            // 
            this.splcContainer.Location = new System.Drawing.Point(6, 19);
            this.splcContainer.Name = "splcContainer";
            // 
            // splcContainer.Panel1
            // 
            this.splcContainer.Panel1.Controls.Add(this.lvTypes);
            // 
            // splcContainer.Panel2
            // 
            this.splcContainer.Panel2.Controls.Add(this.PEditor);
            this.splcContainer.Size = new System.Drawing.Size(414, 167);
            this.splcContainer.SplitterDistance = 153;
            this.splcContainer.TabIndex = 11;
            // 
            // PEditor
            // 
            this.PEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PEditor.Location = new System.Drawing.Point(0, 0);
            this.PEditor.Name = "PEditor";
            this.PEditor.ShowComments = false;
            this.PEditor.Size = new System.Drawing.Size(257, 167);
            this.PEditor.TabIndex = 0;

            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnAdd.Location = new System.Drawing.Point(6, 191);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(70, 23);
            this.btnAdd.TabIndex = 8;
            this.btnAdd.Text = "Create";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnDelete.Location = new System.Drawing.Point(82, 191);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(70, 23);
            this.btnDelete.TabIndex = 9;
            this.btnDelete.Text = "Delete";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // gbxGeneralProperties
            // 
            this.gbxGeneralProperties.Controls.Add(this.label1);
            this.gbxGeneralProperties.Controls.Add(this.tbRefreshInterval);
            this.gbxGeneralProperties.Location = new System.Drawing.Point(3, 3);
            this.gbxGeneralProperties.Name = "gbxGeneralProperties";
            this.gbxGeneralProperties.Size = new System.Drawing.Size(426, 70);
            this.gbxGeneralProperties.TabIndex = 5;
            this.gbxGeneralProperties.TabStop = false;
            this.gbxGeneralProperties.Text = "General Properties";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(82, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Refresh Interval";
            // 
            // tbRefreshInterval
            // 
            this.tbRefreshInterval.FormatProvider = null;
            this.tbRefreshInterval.Location = new System.Drawing.Point(103, 19);
            this.tbRefreshInterval.MaxValue = 10000;
            this.tbRefreshInterval.MinMaxEnabled = true;
            this.tbRefreshInterval.MinValue = 10;
            this.tbRefreshInterval.Name = "tbRefreshInterval";
            this.tbRefreshInterval.Size = new System.Drawing.Size(126, 20);
            this.tbRefreshInterval.TabIndex = 1;
            this.tbRefreshInterval.TextChanged += new System.EventHandler(this.Tb_TextChanged);
            // 
            // CurveWindowPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gbxGeneralProperties);
            this.Controls.Add(this.gbxValueTypes);
            this.Name = "CurveWindowPanel";
            this.Size = new System.Drawing.Size(432, 299);
            this.gbxValueTypes.ResumeLayout(false);
            this.splcContainer.Panel1.ResumeLayout(false);
            this.splcContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splcContainer)).EndInit();
            this.splcContainer.ResumeLayout(false);
            this.gbxGeneralProperties.ResumeLayout(false);
            this.gbxGeneralProperties.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
