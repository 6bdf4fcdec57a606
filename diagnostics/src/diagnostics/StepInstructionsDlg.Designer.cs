namespace diagnostics
{
    partial class StepInstructionsDlg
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StepInstructionsDlg));
            this.stepInstructionLabel = new System.Windows.Forms.Label();
            this.stepImagePictureBox = new System.Windows.Forms.PictureBox();
            this.nextButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.stepProgressBar = new System.Windows.Forms.ProgressBar();
            ((System.ComponentModel.ISupportInitialize)(this.stepImagePictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // stepInstructionLabel
            // 
            resources.ApplyResources(this.stepInstructionLabel, "stepInstructionLabel");
            this.stepInstructionLabel.Name = "stepInstructionLabel";
            // 
            // stepImagePictureBox
            // 
            resources.ApplyResources(this.stepImagePictureBox, "stepImagePictureBox");
            this.stepImagePictureBox.Name = "stepImagePictureBox";
            this.stepImagePictureBox.TabStop = false;
            // 
            // nextButton
            // 
            resources.ApplyResources(this.nextButton, "nextButton");
            this.nextButton.Name = "nextButton";
            this.nextButton.UseVisualStyleBackColor = true;
            this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // stepProgressBar
            // 
            resources.ApplyResources(this.stepProgressBar, "stepProgressBar");
            this.stepProgressBar.Name = "stepProgressBar";
            this.stepProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // StepInstructionsDlg
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.stepProgressBar);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.nextButton);
            this.Controls.Add(this.stepImagePictureBox);
            this.Controls.Add(this.stepInstructionLabel);
            this.Name = "StepInstructionsDlg";
            ((System.ComponentModel.ISupportInitialize)(this.stepImagePictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label stepInstructionLabel;
        private System.Windows.Forms.PictureBox stepImagePictureBox;
        private System.Windows.Forms.Button nextButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.ProgressBar stepProgressBar;
    }
}
