using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WebDevReplacer
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label infoPaneLabel;
        private System.Windows.Forms.Button replaceWebDev32bit;
        private System.Windows.Forms.Button replaceWebDev64bit;
        private System.Windows.Forms.Button restoreWebDev;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.infoPaneLabel = new System.Windows.Forms.Label();
            this.replaceWebDev32bit = new System.Windows.Forms.Button();
            this.replaceWebDev64bit = new System.Windows.Forms.Button();
            this.restoreWebDev = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // infoPaneLabel
            // 
            this.infoPaneLabel.BackColor = System.Drawing.SystemColors.Info;
            this.infoPaneLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.infoPaneLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.infoPaneLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.infoPaneLabel.Location = new System.Drawing.Point(0, 0);
            this.infoPaneLabel.Name = "infoPaneLabel";
            this.infoPaneLabel.Size = new System.Drawing.Size(365, 84);
            this.infoPaneLabel.TabIndex = 0;
            this.infoPaneLabel.Text = "This utility replaces (or restores) WebDev.WebServer as a debug web server for ASP.NET applications in Microsoft Visual Studio, with ObnoRel Web Server Interactive Host. This action is reversible.";
            this.infoPaneLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // replaceWebDev32bit
            // 
            this.replaceWebDev32bit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.replaceWebDev32bit.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.replaceWebDev32bit.Location = new System.Drawing.Point(12, 96);
            this.replaceWebDev32bit.Name = "replaceWebDev32bit";
            this.replaceWebDev32bit.Size = new System.Drawing.Size(341, 43);
            this.replaceWebDev32bit.TabIndex = 1;
            this.replaceWebDev32bit.Text = "&Replace Microsoft WebDev.WebServer\r\nwith UWS Interactive Host (32-bit, like WebD" +
    "ev)";
            this.replaceWebDev32bit.UseVisualStyleBackColor = true;
            this.replaceWebDev32bit.Click += new System.EventHandler(this.replaceWebDev32bit_Click);
            // 
            // replaceWebDev64bit
            // 
            this.replaceWebDev64bit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.replaceWebDev64bit.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.replaceWebDev64bit.Location = new System.Drawing.Point(12, 145);
            this.replaceWebDev64bit.Name = "replaceWebDev64bit";
            this.replaceWebDev64bit.Size = new System.Drawing.Size(341, 43);
            this.replaceWebDev64bit.TabIndex = 2;
            this.replaceWebDev64bit.Text = "Replace Microsoft WebDev.WebServer\r\nwith UWS Interactive Host (&64-bit)";
            this.replaceWebDev64bit.UseVisualStyleBackColor = true;
            this.replaceWebDev64bit.Click += new System.EventHandler(this.replaceWebDev64bit_Click);
            // 
            // restoreWebDev
            // 
            this.restoreWebDev.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.restoreWebDev.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.restoreWebDev.Location = new System.Drawing.Point(12, 194);
            this.restoreWebDev.Name = "restoreWebDev";
            this.restoreWebDev.Size = new System.Drawing.Size(341, 43);
            this.restoreWebDev.TabIndex = 3;
            this.restoreWebDev.Text = "Restore &Microsoft WebDev.WebServer\r\nas a test web server for Visual Studio";
            this.restoreWebDev.UseVisualStyleBackColor = true;
            this.restoreWebDev.Click += new System.EventHandler(this.restoreWebDev_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(365, 246);
            this.Controls.Add(this.restoreWebDev);
            this.Controls.Add(this.replaceWebDev64bit);
            this.Controls.Add(this.replaceWebDev32bit);
            this.Controls.Add(this.infoPaneLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Replace or Restore?";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
        }
    } // end of class MainForm
} // end of namespace WebDevReplacer
