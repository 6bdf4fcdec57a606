namespace diagnostics
{
    partial class DiagsFrm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiagsFrm));
            this.SelectAllButton = new System.Windows.Forms.Button();
            this.ClearAllButton = new System.Windows.Forms.Button();
            this.RunButton = new System.Windows.Forms.Button();
            this.instrumentsComboBox = new System.Windows.Forms.ComboBox();
            this.checkForNewTestsButton = new System.Windows.Forms.Button();
            this.AddTestsFromFileButton = new System.Windows.Forms.Button();
            this.languageLabel = new System.Windows.Forms.Label();
            this.languagesComboBox = new System.Windows.Forms.ComboBox();
            this.testsDataGrid = new System.Windows.Forms.DataGridView();
            this.testTypeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.testNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.testDescriptionColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.versionColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.testResultTextBox = new System.Windows.Forms.TextBox();
            this.outputPanel = new System.Windows.Forms.Panel();
            this.testButtonsPanel = new System.Windows.Forms.Panel();
            this.topPanel = new System.Windows.Forms.Panel();
            this.instrumentLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.testsDataGrid)).BeginInit();
            this.outputPanel.SuspendLayout();
            this.testButtonsPanel.SuspendLayout();
            this.topPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // SelectAllButton
            // 
            resources.ApplyResources(this.SelectAllButton, "SelectAllButton");
            this.SelectAllButton.Name = "SelectAllButton";
            this.SelectAllButton.UseVisualStyleBackColor = true;
            this.SelectAllButton.Click += new System.EventHandler(this.SelectAllButton_Click);
            // 
            // ClearAllButton
            // 
            resources.ApplyResources(this.ClearAllButton, "ClearAllButton");
            this.ClearAllButton.Name = "ClearAllButton";
            this.ClearAllButton.UseVisualStyleBackColor = true;
            this.ClearAllButton.Click += new System.EventHandler(this.ClearAllButton_Click);
            // 
            // RunButton
            // 
            resources.ApplyResources(this.RunButton, "RunButton");
            this.RunButton.Name = "RunButton";
            this.RunButton.UseVisualStyleBackColor = true;
            this.RunButton.Click += new System.EventHandler(this.RunButton_Click);
            // 
            // instrumentsComboBox
            // 
            this.instrumentsComboBox.FormattingEnabled = true;
            this.instrumentsComboBox.Items.AddRange(new object[] {
            resources.GetString("instrumentsComboBox.Items")});
            resources.ApplyResources(this.instrumentsComboBox, "instrumentsComboBox");
            this.instrumentsComboBox.Name = "instrumentsComboBox";
            this.instrumentsComboBox.SelectedIndexChanged += new System.EventHandler(this.instrumentsComboBox_SelectedIndexChanged);
            // 
            // checkForNewTestsButton
            // 
            resources.ApplyResources(this.checkForNewTestsButton, "checkForNewTestsButton");
            this.checkForNewTestsButton.Name = "checkForNewTestsButton";
            this.checkForNewTestsButton.UseVisualStyleBackColor = true;
            this.checkForNewTestsButton.Click += new System.EventHandler(this.checkForNewTestsButton_Click);
            // 
            // AddTestsFromFileButton
            // 
            resources.ApplyResources(this.AddTestsFromFileButton, "AddTestsFromFileButton");
            this.AddTestsFromFileButton.Name = "AddTestsFromFileButton";
            this.AddTestsFromFileButton.UseVisualStyleBackColor = true;
            this.AddTestsFromFileButton.Click += new System.EventHandler(this.AddTestsFromFileButton_Click);
            // 
            // languageLabel
            // 
            resources.ApplyResources(this.languageLabel, "languageLabel");
            this.languageLabel.Name = "languageLabel";
            // 
            // languagesComboBox
            // 
            resources.ApplyResources(this.languagesComboBox, "languagesComboBox");
            this.languagesComboBox.FormattingEnabled = true;
            this.languagesComboBox.Items.AddRange(new object[] {
            resources.GetString("languagesComboBox.Items"),
            resources.GetString("languagesComboBox.Items1"),
            resources.GetString("languagesComboBox.Items2"),
            resources.GetString("languagesComboBox.Items3"),
            resources.GetString("languagesComboBox.Items4"),
            resources.GetString("languagesComboBox.Items5"),
            resources.GetString("languagesComboBox.Items6"),
            resources.GetString("languagesComboBox.Items7"),
            resources.GetString("languagesComboBox.Items8"),
            resources.GetString("languagesComboBox.Items9")});
            this.languagesComboBox.Name = "languagesComboBox";
            this.languagesComboBox.SelectedIndexChanged += new System.EventHandler(this.languagesComboBox_SelectedIndexChanged);
            // 
            // testsDataGrid
            // 
            this.testsDataGrid.AllowUserToAddRows = false;
            this.testsDataGrid.AllowUserToDeleteRows = false;
            this.testsDataGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.testsDataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.testsDataGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.testTypeColumn,
            this.testNameColumn,
            this.testDescriptionColumn,
            this.versionColumn});
            resources.ApplyResources(this.testsDataGrid, "testsDataGrid");
            this.testsDataGrid.Name = "testsDataGrid";
            this.testsDataGrid.RowHeadersVisible = false;
            this.testsDataGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            // 
            // testTypeColumn
            // 
            this.testTypeColumn.Frozen = true;
            resources.ApplyResources(this.testTypeColumn, "testTypeColumn");
            this.testTypeColumn.Name = "testTypeColumn";
            this.testTypeColumn.ReadOnly = true;
            // 
            // testNameColumn
            // 
            this.testNameColumn.Frozen = true;
            resources.ApplyResources(this.testNameColumn, "testNameColumn");
            this.testNameColumn.Name = "testNameColumn";
            this.testNameColumn.ReadOnly = true;
            // 
            // testDescriptionColumn
            // 
            resources.ApplyResources(this.testDescriptionColumn, "testDescriptionColumn");
            this.testDescriptionColumn.Name = "testDescriptionColumn";
            this.testDescriptionColumn.ReadOnly = true;
            // 
            // versionColumn
            // 
            resources.ApplyResources(this.versionColumn, "versionColumn");
            this.versionColumn.Name = "versionColumn";
            this.versionColumn.ReadOnly = true;
            // 
            // testResultTextBox
            // 
            resources.ApplyResources(this.testResultTextBox, "testResultTextBox");
            this.testResultTextBox.Name = "testResultTextBox";
            // 
            // outputPanel
            // 
            resources.ApplyResources(this.outputPanel, "outputPanel");
            this.outputPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.outputPanel.Controls.Add(this.testResultTextBox);
            this.outputPanel.Name = "outputPanel";
            // 
            // testButtonsPanel
            // 
            resources.ApplyResources(this.testButtonsPanel, "testButtonsPanel");
            this.testButtonsPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.testButtonsPanel.Controls.Add(this.SelectAllButton);
            this.testButtonsPanel.Controls.Add(this.ClearAllButton);
            this.testButtonsPanel.Controls.Add(this.RunButton);
            this.testButtonsPanel.Name = "testButtonsPanel";
            // 
            // topPanel
            // 
            this.topPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.topPanel.Controls.Add(this.instrumentLabel);
            this.topPanel.Controls.Add(this.AddTestsFromFileButton);
            this.topPanel.Controls.Add(this.checkForNewTestsButton);
            this.topPanel.Controls.Add(this.languagesComboBox);
            this.topPanel.Controls.Add(this.languageLabel);
            this.topPanel.Controls.Add(this.instrumentsComboBox);
            resources.ApplyResources(this.topPanel, "topPanel");
            this.topPanel.Name = "topPanel";
            // 
            // instrumentLabel
            // 
            resources.ApplyResources(this.instrumentLabel, "instrumentLabel");
            this.instrumentLabel.Name = "instrumentLabel";
            // 
            // DiagsFrm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.topPanel);
            this.Controls.Add(this.testButtonsPanel);
            this.Controls.Add(this.outputPanel);
            this.Controls.Add(this.testsDataGrid);
            this.Name = "DiagsFrm";
            this.Load += new System.EventHandler(this.DiagsFrm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.testsDataGrid)).EndInit();
            this.outputPanel.ResumeLayout(false);
            this.outputPanel.PerformLayout();
            this.testButtonsPanel.ResumeLayout(false);
            this.topPanel.ResumeLayout(false);
            this.topPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button SelectAllButton;
        private System.Windows.Forms.Button ClearAllButton;
        private System.Windows.Forms.Button RunButton;
        private System.Windows.Forms.ComboBox instrumentsComboBox;
        private System.Windows.Forms.Button checkForNewTestsButton;
        private System.Windows.Forms.Button AddTestsFromFileButton;
        private System.Windows.Forms.Label languageLabel;
        private System.Windows.Forms.ComboBox languagesComboBox;
        private System.Windows.Forms.DataGridView testsDataGrid;
        private System.Windows.Forms.TextBox testResultTextBox;
        private System.Windows.Forms.Panel outputPanel;
        private System.Windows.Forms.Panel testButtonsPanel;
        private System.Windows.Forms.Panel topPanel;
        private System.Windows.Forms.Label instrumentLabel;
        private System.Windows.Forms.DataGridViewTextBoxColumn testTypeColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn testNameColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn testDescriptionColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn versionColumn;
    }
}
