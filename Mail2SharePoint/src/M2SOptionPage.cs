/*
 * Provides an Outlook options property page that edits the add-in's settings and keeps them under
 * a per-user registry key. On Load it finds the hosting PropertyPageSite through reflection, then
 * fills the controls from the registry. Every control change marks the page dirty and tells the
 * site, which lets Outlook enable its Apply button. When Outlook calls Apply, OnApply validates
 * the inputs and, if they pass, writes all values back to the same key, with the two passwords
 * stored as Base64 of their UTF-8 bytes. Two checkboxes show or hide the extra credential and
 * proxy fields, but the hidden values are still saved.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Reflection;

namespace Mail2SharePoint
{
    /// <summary>
    /// Summary description for M2SOptionPage.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class M2SOptionPage : System.Windows.Forms.UserControl, Outlook.PropertyPage
    {
        #region Private Variables
        /// <summary>
        /// Multiline box holding one site collection URL per line; OnApply joins the non-empty
        /// lines with semicolons and Load splits them back on the same character.
        /// </summary>
        private System.Windows.Forms.TextBox txtSiteColURLs;
        private System.Windows.Forms.Label lblSiteColURLs;
        private System.Windows.Forms.GroupBox grpInDomain;
        private System.Windows.Forms.Label lblExternalPassword;
        private System.Windows.Forms.Label lblExternalDomain;
        private System.Windows.Forms.Label lblDomainUsername;
        /// <summary>
        /// Its state is stored inverted: checked writes SitesInDomain as No, unchecked writes Yes,
        /// and Load maps No back to checked.
        /// </summary>
        private System.Windows.Forms.CheckBox chkInDomain;
        private System.Windows.Forms.TextBox txtExternalPassword;
        private System.Windows.Forms.TextBox txtExternalUsername;
        private System.Windows.Forms.TextBox txtExternalDomain;
        private System.Windows.Forms.GroupBox grpProxy;
        private System.Windows.Forms.Label lblProxyAddress;
        private System.Windows.Forms.CheckBox chkUseProxy;
        /// <summary>
        /// Starts as 80 from the designer; when the proxy is in use OnApply requires this text to
        /// parse as an int.
        /// </summary>
        private System.Windows.Forms.TextBox txtProxyPort;
        private System.Windows.Forms.Label lblProxyPort;
        private System.Windows.Forms.TextBox txtProxyAddress;
        private System.Windows.Forms.TextBox txtProxyDomain;
        private System.Windows.Forms.Label lblProxyDomain;
        private System.Windows.Forms.TextBox txtProxyUsername;
        private System.Windows.Forms.Label lblProxyUsername;
        private System.Windows.Forms.TextBox txtProxyPassword;
        private System.Windows.Forms.Label lblProxyPassword;
        private System.Windows.Forms.CheckBox chkSaveAttachments;

        /// <summary>
        /// Pending-change flag that Outlook reads through Dirty; the change handlers set it
        /// directly, while the IsDirty setter notifies the site only on an actual change.
        /// </summary>
        private bool isDirty;
        /// <summary>
        /// Host site captured in Load; the change handlers call OnStatusChange on it without a null
        /// check, so they depend on Load having run first.
        /// </summary>
        private Outlook.PropertyPageSite ppSite;
        #endregion
        #region Private Container
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
       #endregion

        #region Page Load
        public M2SOptionPage()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // The designer sets the port text to 80 before its TextChanged handler is attached, so
            // no handler has fired and the page starts clean.
            isDirty = false;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only a managed dispose releases the designer container; the finalizer path goes
            // straight to the base class.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        #endregion
        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtSiteColURLs = new System.Windows.Forms.TextBox();
            this.lblSiteColURLs = new System.Windows.Forms.Label();
            this.grpInDomain = new System.Windows.Forms.GroupBox();
            this.txtExternalPassword = new System.Windows.Forms.TextBox();
            this.txtExternalUsername = new System.Windows.Forms.TextBox();
            this.txtExternalDomain = new System.Windows.Forms.TextBox();
            this.lblExternalPassword = new System.Windows.Forms.Label();
            this.lblExternalDomain = new System.Windows.Forms.Label();
            this.lblDomainUsername = new System.Windows.Forms.Label();
            this.chkInDomain = new System.Windows.Forms.CheckBox();
            this.grpProxy = new System.Windows.Forms.GroupBox();
            this.txtProxyPassword = new System.Windows.Forms.TextBox();
            this.lblProxyPassword = new System.Windows.Forms.Label();
            this.txtProxyDomain = new System.Windows.Forms.TextBox();
            this.lblProxyDomain = new System.Windows.Forms.Label();
            this.txtProxyUsername = new System.Windows.Forms.TextBox();
            this.lblProxyUsername = new System.Windows.Forms.Label();
            this.txtProxyPort = new System.Windows.Forms.TextBox();
            this.lblProxyPort = new System.Windows.Forms.Label();
            this.txtProxyAddress = new System.Windows.Forms.TextBox();
            this.lblProxyAddress = new System.Windows.Forms.Label();
            this.chkUseProxy = new System.Windows.Forms.CheckBox();
            this.chkSaveAttachments = new System.Windows.Forms.CheckBox();
            this.grpInDomain.SuspendLayout();
            this.grpProxy.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtSiteColURLs
            // 
            this.txtSiteColURLs.AcceptsReturn = true;
            this.txtSiteColURLs.AcceptsTab = true;
            this.txtSiteColURLs.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtSiteColURLs.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSiteColURLs.Location = new System.Drawing.Point(3, 48);
            this.txtSiteColURLs.Multiline = true;
            this.txtSiteColURLs.Name = "txtSiteColURLs";
            this.txtSiteColURLs.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtSiteColURLs.Size = new System.Drawing.Size(420, 81);
            this.txtSiteColURLs.TabIndex = 1;
            this.txtSiteColURLs.WordWrap = false;
            this.txtSiteColURLs.TextChanged += new System.EventHandler(this.txtSiteColURLs_TextChanged);
            // 
            // lblSiteColURLs
            // 
            this.lblSiteColURLs.AutoSize = true;
            this.lblSiteColURLs.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSiteColURLs.Location = new System.Drawing.Point(0, 30);
            this.lblSiteColURLs.Name = "lblSiteColURLs";
            this.lblSiteColURLs.Size = new System.Drawing.Size(216, 15);
            this.lblSiteColURLs.TabIndex = 2;
            this.lblSiteColURLs.Text = "Enter site collection URL\'s (1 per line):";
            // 
            // grpInDomain
            // 
            this.grpInDomain.AutoSize = true;
            this.grpInDomain.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.grpInDomain.Controls.Add(this.txtExternalPassword);
            this.grpInDomain.Controls.Add(this.txtExternalUsername);
            this.grpInDomain.Controls.Add(this.txtExternalDomain);
            this.grpInDomain.Controls.Add(this.lblExternalPassword);
            this.grpInDomain.Controls.Add(this.lblExternalDomain);
            this.grpInDomain.Controls.Add(this.lblDomainUsername);
            this.grpInDomain.Controls.Add(this.chkInDomain);
            this.grpInDomain.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpInDomain.Location = new System.Drawing.Point(3, 162);
            this.grpInDomain.Name = "grpInDomain";
            this.grpInDomain.Size = new System.Drawing.Size(421, 112);
            this.grpInDomain.TabIndex = 3;
            this.grpInDomain.TabStop = false;
            this.grpInDomain.Text = "Domain Settings";
            // 
            // txtExternalPassword
            // 
            this.txtExternalPassword.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtExternalPassword.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtExternalPassword.Location = new System.Drawing.Point(272, 70);
            this.txtExternalPassword.Name = "txtExternalPassword";
            this.txtExternalPassword.Size = new System.Drawing.Size(142, 23);
            this.txtExternalPassword.TabIndex = 6;
            this.txtExternalPassword.UseSystemPasswordChar = true;
            this.txtExternalPassword.Visible = false;
            this.txtExternalPassword.TextChanged += new System.EventHandler(this.txtExternalPassword_TextChanged);
            // 
            // txtExternalUsername
            // 
            this.txtExternalUsername.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtExternalUsername.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtExternalUsername.Location = new System.Drawing.Point(67, 70);
            this.txtExternalUsername.Name = "txtExternalUsername";
            this.txtExternalUsername.Size = new System.Drawing.Size(130, 23);
            this.txtExternalUsername.TabIndex = 5;
            this.txtExternalUsername.Visible = false;
            this.txtExternalUsername.TextChanged += new System.EventHandler(this.txtExternalUsername_TextChanged);
            // 
            // txtExternalDomain
            // 
            this.txtExternalDomain.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtExternalDomain.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtExternalDomain.Location = new System.Drawing.Point(144, 41);
            this.txtExternalDomain.Name = "txtExternalDomain";
            this.txtExternalDomain.Size = new System.Drawing.Size(270, 23);
            this.txtExternalDomain.TabIndex = 4;
            this.txtExternalDomain.Visible = false;
            this.txtExternalDomain.TextChanged += new System.EventHandler(this.txtExternalDomain_TextChanged);
            // 
            // lblExternalPassword
            // 
            this.lblExternalPassword.AutoSize = true;
            this.lblExternalPassword.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblExternalPassword.Location = new System.Drawing.Point(210, 74);
            this.lblExternalPassword.Name = "lblExternalPassword";
            this.lblExternalPassword.Size = new System.Drawing.Size(60, 14);
            this.lblExternalPassword.TabIndex = 3;
            this.lblExternalPassword.Text = "Password:";
            this.lblExternalPassword.Visible = false;
            // 
            // lblExternalDomain
            // 
            this.lblExternalDomain.AutoSize = true;
            this.lblExternalDomain.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblExternalDomain.Location = new System.Drawing.Point(7, 45);
            this.lblExternalDomain.Name = "lblExternalDomain";
            this.lblExternalDomain.Size = new System.Drawing.Size(117, 14);
            this.lblExternalDomain.TabIndex = 2;
            this.lblExternalDomain.Text = "External Domain Name:";
            this.lblExternalDomain.Visible = false;
            // 
            // lblDomainUsername
            // 
            this.lblDomainUsername.AutoSize = true;
            this.lblDomainUsername.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDomainUsername.Location = new System.Drawing.Point(7, 74);
            this.lblDomainUsername.Name = "lblDomainUsername";
            this.lblDomainUsername.Size = new System.Drawing.Size(59, 14);
            this.lblDomainUsername.TabIndex = 1;
            this.lblDomainUsername.Text = "Username:";
            this.lblDomainUsername.Visible = false;
            // 
            // chkInDomain
            // 
            this.chkInDomain.AutoSize = true;
            this.chkInDomain.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkInDomain.Location = new System.Drawing.Point(11, 18);
            this.chkInDomain.Margin = new System.Windows.Forms.Padding(3, 3, 241, 3);
            this.chkInDomain.Name = "chkInDomain";
            this.chkInDomain.Size = new System.Drawing.Size(166, 18);
            this.chkInDomain.TabIndex = 3;
            this.chkInDomain.Text = "Are sites in external domain?";
            this.chkInDomain.UseVisualStyleBackColor = true;
            this.chkInDomain.CheckedChanged += new System.EventHandler(this.chkInDomain_CheckedChanged);
            // 
            // grpProxy
            // 
            this.grpProxy.AutoSize = true;
            this.grpProxy.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.grpProxy.Controls.Add(this.txtProxyPassword);
            this.grpProxy.Controls.Add(this.lblProxyPassword);
            this.grpProxy.Controls.Add(this.txtProxyDomain);
            this.grpProxy.Controls.Add(this.lblProxyDomain);
            this.grpProxy.Controls.Add(this.txtProxyUsername);
            this.grpProxy.Controls.Add(this.lblProxyUsername);
            this.grpProxy.Controls.Add(this.txtProxyPort);
            this.grpProxy.Controls.Add(this.lblProxyPort);
            this.grpProxy.Controls.Add(this.txtProxyAddress);
            this.grpProxy.Controls.Add(this.lblProxyAddress);
            this.grpProxy.Controls.Add(this.chkUseProxy);
            this.grpProxy.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpProxy.Location = new System.Drawing.Point(3, 277);
            this.grpProxy.Name = "grpProxy";
            this.grpProxy.Size = new System.Drawing.Size(423, 149);
            this.grpProxy.TabIndex = 4;
            this.grpProxy.TabStop = false;
            this.grpProxy.Text = "Proxy Settings";
            // 
            // txtProxyPassword
            // 
            this.txtProxyPassword.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtProxyPassword.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtProxyPassword.Location = new System.Drawing.Point(292, 107);
            this.txtProxyPassword.Name = "txtProxyPassword";
            this.txtProxyPassword.Size = new System.Drawing.Size(122, 23);
            this.txtProxyPassword.TabIndex = 12;
            this.txtProxyPassword.UseSystemPasswordChar = true;
            this.txtProxyPassword.Visible = false;
            this.txtProxyPassword.TextChanged += new System.EventHandler(this.txtProxyPassword_TextChanged);
            // 
            // lblProxyPassword
            // 
            this.lblProxyPassword.AutoSize = true;
            this.lblProxyPassword.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblProxyPassword.Location = new System.Drawing.Point(230, 111);
            this.lblProxyPassword.Name = "lblProxyPassword";
            this.lblProxyPassword.Size = new System.Drawing.Size(60, 14);
            this.lblProxyPassword.TabIndex = 9;
            this.lblProxyPassword.Text = "Password:";
            this.lblProxyPassword.Visible = false;
            // 
            // txtProxyDomain
            // 
            this.txtProxyDomain.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtProxyDomain.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtProxyDomain.Location = new System.Drawing.Point(97, 75);
            this.txtProxyDomain.Name = "txtProxyDomain";
            this.txtProxyDomain.Size = new System.Drawing.Size(317, 23);
            this.txtProxyDomain.TabIndex = 10;
            this.txtProxyDomain.Visible = false;
            this.txtProxyDomain.TextChanged += new System.EventHandler(this.txtProxyDomain_TextChanged);
            // 
            // lblProxyDomain
            // 
            this.lblProxyDomain.AutoSize = true;
            this.lblProxyDomain.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblProxyDomain.Location = new System.Drawing.Point(7, 79);
            this.lblProxyDomain.Name = "lblProxyDomain";
            this.lblProxyDomain.Size = new System.Drawing.Size(76, 14);
            this.lblProxyDomain.TabIndex = 7;
            this.lblProxyDomain.Text = "Proxy Domain:";
            this.lblProxyDomain.Visible = false;
            // 
            // txtProxyUsername
            // 
            this.txtProxyUsername.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtProxyUsername.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtProxyUsername.Location = new System.Drawing.Point(97, 105);
            this.txtProxyUsername.Name = "txtProxyUsername";
            this.txtProxyUsername.Size = new System.Drawing.Size(120, 23);
            this.txtProxyUsername.TabIndex = 11;
            this.txtProxyUsername.Visible = false;
            this.txtProxyUsername.TextChanged += new System.EventHandler(this.txtProxyUsername_TextChanged);
            // 
            // lblProxyUsername
            // 
            this.lblProxyUsername.AutoSize = true;
            this.lblProxyUsername.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblProxyUsername.Location = new System.Drawing.Point(7, 109);
            this.lblProxyUsername.Name = "lblProxyUsername";
            this.lblProxyUsername.Size = new System.Drawing.Size(90, 14);
            this.lblProxyUsername.TabIndex = 5;
            this.lblProxyUsername.Text = "Proxy Username:";
            this.lblProxyUsername.Visible = false;
            // 
            // txtProxyPort
            // 
            this.txtProxyPort.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtProxyPort.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtProxyPort.Location = new System.Drawing.Point(344, 43);
            this.txtProxyPort.Name = "txtProxyPort";
            this.txtProxyPort.Size = new System.Drawing.Size(70, 23);
            this.txtProxyPort.TabIndex = 9;
            this.txtProxyPort.Text = "80";
            this.txtProxyPort.Visible = false;
            this.txtProxyPort.TextChanged += new System.EventHandler(this.txtProxyPort_TextChanged);
            // 
            // lblProxyPort
            // 
            this.lblProxyPort.AutoSize = true;
            this.lblProxyPort.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblProxyPort.Location = new System.Drawing.Point(313, 47);
            this.lblProxyPort.Name = "lblProxyPort";
            this.lblProxyPort.Size = new System.Drawing.Size(29, 14);
            this.lblProxyPort.TabIndex = 3;
            this.lblProxyPort.Text = "Port:";
            this.lblProxyPort.Visible = false;
            // 
            // txtProxyAddress
            // 
            this.txtProxyAddress.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtProxyAddress.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtProxyAddress.Location = new System.Drawing.Point(97, 44);
            this.txtProxyAddress.Name = "txtProxyAddress";
            this.txtProxyAddress.Size = new System.Drawing.Size(200, 23);
            this.txtProxyAddress.TabIndex = 8;
            this.txtProxyAddress.Visible = false;
            this.txtProxyAddress.TextChanged += new System.EventHandler(this.txtProxyAddress_TextChanged);
            // 
            // lblProxyAddress
            // 
            this.lblProxyAddress.AutoSize = true;
            this.lblProxyAddress.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblProxyAddress.Location = new System.Drawing.Point(7, 48);
            this.lblProxyAddress.Name = "lblProxyAddress";
            this.lblProxyAddress.Size = new System.Drawing.Size(83, 14);
            this.lblProxyAddress.TabIndex = 1;
            this.lblProxyAddress.Text = "Proxy Address:";
            this.lblProxyAddress.Visible = false;
            // 
            // chkUseProxy
            // 
            this.chkUseProxy.AutoSize = true;
            this.chkUseProxy.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkUseProxy.Location = new System.Drawing.Point(10, 21);
            this.chkUseProxy.Margin = new System.Windows.Forms.Padding(3, 3, 242, 3);
            this.chkUseProxy.Name = "chkUseProxy";
            this.chkUseProxy.Size = new System.Drawing.Size(168, 18);
            this.chkUseProxy.TabIndex = 7;
            this.chkUseProxy.Text = "Use a proxy to access sites?";
            this.chkUseProxy.UseVisualStyleBackColor = true;
            this.chkUseProxy.CheckedChanged += new System.EventHandler(this.chkUseProxy_CheckedChanged);
            // 
            // chkSaveAttachments
            // 
            this.chkSaveAttachments.AutoSize = true;
            this.chkSaveAttachments.Location = new System.Drawing.Point(4, 138);
            this.chkSaveAttachments.Name = "chkSaveAttachments";
            this.chkSaveAttachments.Size = new System.Drawing.Size(169, 17);
            this.chkSaveAttachments.TabIndex = 2;
            this.chkSaveAttachments.Text = "Save attachments separately?";
            this.chkSaveAttachments.UseVisualStyleBackColor = true;
            this.chkSaveAttachments.CheckedChanged += new System.EventHandler(this.chkSaveAttachments_CheckedChanged);
            // 
            // M2SOptionPage
            // 
            this.Controls.Add(this.chkSaveAttachments);
            this.Controls.Add(this.grpProxy);
            this.Controls.Add(this.grpInDomain);
            this.Controls.Add(this.lblSiteColURLs);
            this.Controls.Add(this.txtSiteColURLs);
            this.Name = "M2SOptionPage";
            this.Size = new System.Drawing.Size(437, 431);
            this.Load += new System.EventHandler(this.M2SOptionPage_Load);
            this.grpInDomain.ResumeLayout(false);
            this.grpInDomain.PerformLayout();
            this.grpProxy.ResumeLayout(false);
            this.grpProxy.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region IsDirty Functionality
        public bool Dirty
        {
            get
            {
                return isDirty;
            }
        }

        /// <summary>
        /// Outlook reads dirtiness through this explicit interface member, which forwards to
        /// IsDirty.
        /// </summary>
        bool Outlook.PropertyPage.Dirty
        {
            get
            {
                return this.IsDirty;
            }
        }

        [Browsable(false)]
        public bool IsDirty
        {
            get
            {
                return isDirty;
            }
            set
            {
                // Notifying only on a real change keeps the site from being told repeatedly; with
                // a null site, as before Load, the notice is simply skipped.
                if (isDirty != value)
                {
                    isDirty = value;
                    if (ppSite != null)
                        ppSite.OnStatusChange();
                }
            }
        }

        #endregion


        #region PropertyPage Implementation
        /// <summary>
        /// Supplies no help file or context; both ref arguments are left as passed in.
        /// </summary>
        public void GetPageInfo(ref string HelpFile, ref int HelpContext)
        {
        }

        /// <summary>
        /// Outlook calls this when the user presses Apply or OK; the work lives in the virtual
        /// OnApply so a subclass can extend it.
        /// </summary>
        public void Apply()
        {
            this.OnApply();
        }

        protected virtual void OnApply()
        {
            // A clean page writes nothing, so an unchanged page never touches the registry.
            if (IsDirty)
            {
                // Each failed check appends its own line, so the user sees every problem in a
                // single message.
                string validationError = string.Empty;

                if (txtSiteColURLs.Text == "") validationError += "\n - You must enter at least one site collection";
                // The external domain name may be empty; only the username and password are
                // required.
                if ((chkInDomain.Checked && txtExternalUsername.Text == "") || (chkInDomain.Checked && txtExternalPassword.Text == "")) validationError += "\n - You must supply a username and password for external connections";
                // The proxy domain is optional; the other four proxy fields must all be filled in.
                if ((chkUseProxy.Checked && txtProxyAddress.Text == "") || (chkUseProxy.Checked && txtProxyPort.Text == "") ||
                    (chkUseProxy.Checked && txtProxyUsername.Text == "") || (chkUseProxy.Checked && txtProxyPassword.Text == "")) validationError += "\n - You must supply a proxy address, port, username and password to connect through a proxy";
                int port;
                // TryParse rejects text such as 8o; the parsed number is discarded and only the
                // text is stored.
                if (chkUseProxy.Checked && !int.TryParse(txtProxyPort.Text, out port)) validationError += "\n - You must supply a valid proxy port (ie. 80)";
                if (validationError != "")
                {
                    System.Windows.Forms.MessageBox.Show("Please correct the following errors before saving: \n" + validationError);
                    // The page stays dirty, so Outlook still treats the changes as unsaved.
                    isDirty = true;
                }
                else
                {
                    // We're going to set our settings in the registry
                    RegistryKey addinKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\Outlook\\Addins\\Mail2SharePoint\\Settings");

                    string siteColURLs = string.Empty;
                    // Example: lines a, empty, b give a;b; and the trim below leaves a;b, which
                    // Load splits back into two lines.
                    for (int i = 0; i < txtSiteColURLs.Lines.Length; i++)
                    {
                        if (txtSiteColURLs.Lines[i] != "") siteColURLs += txtSiteColURLs.Lines[i].ToString() + ";";
                    }
                    // The guard keeps Substring from failing when every line was empty.
                    if (siteColURLs.Length > 0) siteColURLs = siteColURLs.Substring(0, siteColURLs.Length - 1);
                    addinKey.SetValue("SiteColURLs", siteColURLs);

                    if (chkSaveAttachments.Checked) addinKey.SetValue("SaveAttachments", "Yes");
                    else addinKey.SetValue("SaveAttachments", "No");
                    if (chkInDomain.Checked) addinKey.SetValue("SitesInDomain", "No");
                    else addinKey.SetValue("SitesInDomain", "Yes");

                    addinKey.SetValue("ExternalDomain", txtExternalDomain.Text);
                    addinKey.SetValue("ExternalUsername", txtExternalUsername.Text);
                    // Passwords are stored as Base64 of their UTF-8 bytes, which base64Decode
                    // reverses in Load.
                    addinKey.SetValue("ExternalPassword", base64Encode(txtExternalPassword.Text));

                    if (chkUseProxy.Checked) addinKey.SetValue("UseProxy", "Yes");
                    else addinKey.SetValue("UseProxy", "No");

                    // Proxy fields are written even when the proxy is off, so the values survive
                    // until it is turned on again.
                    addinKey.SetValue("ProxyAddress", txtProxyAddress.Text);
                    addinKey.SetValue("ProxyPort", txtProxyPort.Text);
                    addinKey.SetValue("ProxyDomain", txtProxyDomain.Text);
                    addinKey.SetValue("ProxyUsername", txtProxyUsername.Text);
                    addinKey.SetValue("ProxyPassword", base64Encode(txtProxyPassword.Text));

                    addinKey.Close();
                    // Cleared without going through the IsDirty setter, so the site is not
                    // notified here.
                    isDirty = false;
                }
            }
        }

        #endregion

        #region Encoding
        // Encode a base64 string to return Password
        private string base64Encode(string sData)
        {
            try
            {
                // Example: abc becomes the bytes 61 62 63 in hex and the text YWJj.
                byte[] encData_byte = System.Text.Encoding.UTF8.GetBytes(sData);
                string encodedData = Convert.ToBase64String(encData_byte);
                return encodedData;
            }
            catch (Exception en)
            {
                // Rewraps any failure as a plain Exception that carries the inner message.
                throw new Exception("Error in base64Encode" + en.Message);
            }
        }

        // Decode a base64 encoded string to return Password
        public string base64Decode(string sData)
        {
            System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
            System.Text.Decoder utf8Decode = encoder.GetDecoder();
            // Throws FormatException if the stored value is not valid Base64; an empty value
            // yields an empty string.
            byte[] todecode_byte = Convert.FromBase64String(sData);
            // Counting first sizes the buffer exactly for the decoded characters.
            int charCount = utf8Decode.GetCharCount(todecode_byte, 0, todecode_byte.Length);
            char[] decoded_char = new char[charCount];
            utf8Decode.GetChars(todecode_byte, 0, todecode_byte.Length, decoded_char, 0);
            string result = new String(decoded_char);
            return result;
        }
        #endregion

        #region Event Handlers

        private void M2SOptionPage_Load(object sender, EventArgs e)
        {
            // OpenSubKey returns the key read-only, or null when the key does not exist.
            RegistryKey addinKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\Outlook\\Addins\\Mail2SharePoint\\Settings");

            // Get the property page site through the control's IOleObject client site
            Type t = typeof(System.Object);
            // Locates System.Windows.Forms.dll by taking the mscorlib file URI and swapping the
            // file name, so both assemblies must sit in the same folder.
            string dll = Regex.Replace(t.Assembly.CodeBase, "mscorlib.dll", "System.Windows.Forms.dll");
            // Removing the URI prefix leaves a plain file path for GetAssemblyName.
            dll = Regex.Replace(dll, "file:///", "");
            string assemblyQualifiedName = AssemblyName.GetAssemblyName(dll).FullName;
            // Builds the internal UnsafeNativeMethods type name with the exact assembly identity
            // so that Type.GetType can resolve it.
            Type type = Type.GetType(Assembly.CreateQualifiedName(assemblyQualifiedName, "System.Windows.Forms.UnsafeNativeMethods"));
            Type nestedType = type.GetNestedType("IOleObject");
            MethodInfo meth = nestedType.GetMethod("GetClientSite");
            // Invoking the internal IOleObject.GetClientSite on this control returns the OLE
            // client site Outlook gave the page, which the next line casts to PropertyPageSite.
            object param = meth.Invoke(this, null);
            ppSite = (Outlook.PropertyPageSite)param;

            // Each value is read with ToString on the result of GetValue, so every named value
            // must already exist in the key.
            try
            {
                // Here we're going to get the site collection URL's from the registry
                string siteColURLs = addinKey.GetValue("SiteColURLs").ToString();
                string[] lines = siteColURLs.Split(';');
                // Setting Lines raises TextChanged, as do the checkbox and text assignments below;
                // the reset after them undoes the dirty state they cause.
                this.txtSiteColURLs.Lines = lines;
                if (addinKey.GetValue("SaveAttachments").ToString() == "Yes") chkSaveAttachments.Checked = true;
                else chkSaveAttachments.Checked = false;
                // No means the sites are in an external domain, mirroring the inverted write in
                // OnApply.
                if (addinKey.GetValue("SitesInDomain").ToString() == "No") chkInDomain.Checked = true;
                else chkInDomain.Checked = false;

                txtExternalDomain.Text = addinKey.GetValue("ExternalDomain").ToString();
                txtExternalUsername.Text = addinKey.GetValue("ExternalUsername").ToString();
                txtExternalPassword.Text = base64Decode(addinKey.GetValue("ExternalPassword").ToString());

                if (addinKey.GetValue("UseProxy").ToString() == "Yes") chkUseProxy.Checked = true;
                else chkUseProxy.Checked = false;

                txtProxyAddress.Text = addinKey.GetValue("ProxyAddress").ToString();
                txtProxyPort.Text = addinKey.GetValue("ProxyPort").ToString();
                txtProxyDomain.Text = addinKey.GetValue("ProxyDomain").ToString();
                txtProxyUsername.Text = addinKey.GetValue("ProxyUsername").ToString();
                txtProxyPassword.Text = base64Decode(addinKey.GetValue("ProxyPassword").ToString());

                // Loading the values raised the change handlers; the page holds no changes yet
                IsDirty = false;
            }
            finally
            {
                // Closes the key whether or not a read failed.
                addinKey.Close();
            }
        }

        #endregion

        #region Custom Event Handlers

        /// <summary>
        /// Marks the page dirty and tells the site, then shows or hides the external credential
        /// fields to match the box.
        /// </summary>
        private void chkInDomain_CheckedChanged(object sender, EventArgs e)
        {
            isDirty = true; ppSite.OnStatusChange();
            if (chkInDomain.Checked)
            {
                txtExternalDomain.Visible = true;
                txtExternalPassword.Visible = true;
                txtExternalUsername.Visible = true;
                lblDomainUsername.Visible = true;
                lblExternalDomain.Visible = true;
                lblExternalPassword.Visible = true;
            }
            else
            {
                txtExternalDomain.Visible = false;
                txtExternalPassword.Visible = false;
                txtExternalUsername.Visible = false;
                lblDomainUsername.Visible = false;
                lblExternalDomain.Visible = false;
                lblExternalPassword.Visible = false;
            }
        }

        /// <summary>
        /// Marks the page dirty and tells the site, then shows or hides all five proxy fields and
        /// their labels together.
        /// </summary>
        private void chkUseProxy_CheckedChanged(object sender, EventArgs e)
        {
            isDirty = true; ppSite.OnStatusChange();
            if (chkUseProxy.Checked)
            {
                txtProxyDomain.Visible = true;
                txtProxyUsername.Visible = true;
                txtProxyPassword.Visible = true;
                txtProxyAddress.Visible = true;
                txtProxyPort.Visible = true;
                lblProxyDomain.Visible = true;
                lblProxyUsername.Visible = true;
                lblProxyPassword.Visible = true;
                lblProxyAddress.Visible = true;
                lblProxyPort.Visible = true;
            }
            else
            {
                txtProxyDomain.Visible = false;
                txtProxyUsername.Visible = false;
                txtProxyPassword.Visible = false;
                txtProxyAddress.Visible = false;
                txtProxyPort.Visible = false;
                lblProxyDomain.Visible = false;
                lblProxyUsername.Visible = false;
                lblProxyPassword.Visible = false;
                lblProxyAddress.Visible = false;
                lblProxyPort.Visible = false;
            }
        }

        /// <summary>
        /// Each text handler does the same thing: flag a change and let the site refresh its Apply
        /// state.
        /// </summary>
        private void txtSiteColURLs_TextChanged(object sender, EventArgs e)
        {
            isDirty = true; ppSite.OnStatusChange();
        }

        private void txtExternalDomain_TextChanged(object sender, EventArgs e)
        {
            isDirty = true; ppSite.OnStatusChange();
        }

        private void txtExternalUsername_TextChanged(object sender, EventArgs e)
        {
            isDirty = true; ppSite.OnStatusChange();
        }

        private void txtExternalPassword_TextChanged(object sender, EventArgs e)
        {
            isDirty = true; ppSite.OnStatusChange();
        }

        private void txtProxyAddress_TextChanged(object sender, EventArgs e)
        {
            isDirty = true; ppSite.OnStatusChange();
        }

        private void txtProxyPort_TextChanged(object sender, EventArgs e)
        {
            isDirty = true; ppSite.OnStatusChange();
        }

        private void txtProxyDomain_TextChanged(object sender, EventArgs e)
        {
            isDirty = true; ppSite.OnStatusChange();
        }

        private void txtProxyUsername_TextChanged(object sender, EventArgs e)
        {
            isDirty = true; ppSite.OnStatusChange();
        }

        private void txtProxyPassword_TextChanged(object sender, EventArgs e)
        {
            isDirty = true; ppSite.OnStatusChange();
        }

        /// <summary>
        /// Saving attachments has no dependent fields, so only the dirty notice is needed.
        /// </summary>
        private void chkSaveAttachments_CheckedChanged(object sender, EventArgs e)
        {
            isDirty = true; ppSite.OnStatusChange();
        }
        #endregion
    }
}
