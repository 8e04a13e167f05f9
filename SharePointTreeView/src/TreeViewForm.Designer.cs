namespace SharePointTreeView
{
    partial class TreeViewForm
    {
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TreeViewForm));
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.myImageList = new System.Windows.Forms.ImageList(this.components);
            this.cmdSave = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.rdoCopy = new System.Windows.Forms.RadioButton();
            this.pnlCopyMove = new System.Windows.Forms.Panel();
            this.rdoMove = new System.Windows.Forms.RadioButton();
            this.pnlCopyMove.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeView1
            // 
            this.treeView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeView1.ImageIndex = 0;
            this.treeView1.ImageList = this.myImageList;
            this.treeView1.Location = new System.Drawing.Point(12, 12);
            this.treeView1.Name = "treeView1";
            this.treeView1.SelectedImageIndex = 0;
            this.treeView1.Size = new System.Drawing.Size(310, 497);
            this.treeView1.TabIndex = 0;
            this.treeView1.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView1_NodeMouseClick);
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            // 
            // myImageList
            // 
            this.myImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("myImageList.ImageStream")));
            this.myImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.myImageList.Images.SetKeyName(0, "site.gif");
            this.myImageList.Images.SetKeyName(1, "library.gif");
            this.myImageList.Images.SetKeyName(2, "folder.gif");
            this.myImageList.Images.SetKeyName(3, "openfolder.gif");
            this.myImageList.Images.SetKeyName(4, "error.gif");
            this.myImageList.Images.SetKeyName(5, "nosite.gif");
            this.myImageList.Images.SetKeyName(6, "nolibrary.gif");
            this.myImageList.Images.SetKeyName(7, "nofolder.gif");
            // 
            // cmdSave
            // 
            this.cmdSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdSave.Enabled = false;
            this.cmdSave.Location = new System.Drawing.Point(247, 515);
            this.cmdSave.Name = "cmdSave";
            this.cmdSave.Size = new System.Drawing.Size(75, 23);
            this.cmdSave.TabIndex = 1;
            this.cmdSave.Text = "Save";
            this.cmdSave.UseVisualStyleBackColor = true;
            this.cmdSave.Click += new System.EventHandler(this.cmdSave_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdCancel.Location = new System.Drawing.Point(159, 515);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 23);
            this.cmdCancel.TabIndex = 2;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // rdoCopy
            // 
            this.rdoCopy.AutoSize = true;
            this.rdoCopy.Checked = true;
            this.rdoCopy.Location = new System.Drawing.Point(3, 5);
            this.rdoCopy.Name = "rdoCopy";
            this.rdoCopy.Size = new System.Drawing.Size(49, 17);
            this.rdoCopy.TabIndex = 3;
            this.rdoCopy.TabStop = true;
            this.rdoCopy.Text = "Copy";
            this.rdoCopy.UseVisualStyleBackColor = true;
            this.rdoCopy.CheckedChanged += new System.EventHandler(this.rdoCopy_CheckedChanged);
            // 
            // pnlCopyMove
            // 
            this.pnlCopyMove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pnlCopyMove.Controls.Add(this.rdoMove);
            this.pnlCopyMove.Controls.Add(this.rdoCopy);
            this.pnlCopyMove.Location = new System.Drawing.Point(12, 515);
            this.pnlCopyMove.Name = "pnlCopyMove";
            this.pnlCopyMove.Size = new System.Drawing.Size(118, 30);
            this.pnlCopyMove.TabIndex = 4;
            // 
            // rdoMove
            // 
            this.rdoMove.AutoSize = true;
            this.rdoMove.Location = new System.Drawing.Point(59, 5);
            this.rdoMove.Name = "rdoMove";
            this.rdoMove.Size = new System.Drawing.Size(52, 17);
            this.rdoMove.TabIndex = 4;
            this.rdoMove.Text = "Move";
            this.rdoMove.UseVisualStyleBackColor = true;
            // 
            // TreeViewForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(334, 550);
            this.Controls.Add(this.pnlCopyMove);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdSave);
            this.Controls.Add(this.treeView1);
            this.Name = "TreeViewForm";
            this.Text = "Select Library...";
            this.pnlCopyMove.ResumeLayout(false);
            this.pnlCopyMove.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.Button cmdSave;
        private System.Windows.Forms.ImageList myImageList;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.RadioButton rdoCopy;
        private System.Windows.Forms.Panel pnlCopyMove;
        private System.Windows.Forms.RadioButton rdoMove;
    }
}
