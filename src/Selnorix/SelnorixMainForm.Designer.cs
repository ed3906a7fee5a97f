using System.IO.Ports;
using System.Windows.Forms;
using System.Drawing;
namespace Selnorix
{
    partial class SelnorixMainForm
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
                // The tree takes the focus first: Mono's TabControl fails to remove a page that holds it.
                selnorixTreeView.Select();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelnorixMainForm));
            this.arthasPopUpMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addComMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addTcpIpChannelMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.spabusDriverPopUpMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addSpabusSlaveMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteDriverMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.serialPort1 = new System.IO.Ports.SerialPort(this.components);
            this.connectionStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.selnorixTreeView = new System.Windows.Forms.TreeView();
            System.Windows.Forms.TreeNode rootTreeNode = new System.Windows.Forms.TreeNode("Selnorix");
            this.selnorixTreeImageList = new System.Windows.Forms.ImageList(this.components);
            this.imageList2 = new System.Windows.Forms.ImageList(this.components);
            this.propertiesTab = new System.Windows.Forms.TabControl();
            this.propertiesTabPage = new System.Windows.Forms.TabPage();
            this.bottomStatusStrip = new System.Windows.Forms.StatusStrip();
            this.bottomStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.channelPopUpMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addInputMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addOutputsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addSettingsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addVariablesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mainSplitContainer = new System.Windows.Forms.SplitContainer();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.mainTabControl = new System.Windows.Forms.TabControl();
            this.dnp3DriverPopUp = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addDnp3SlaveOption = new System.Windows.Forms.ToolStripMenuItem();
            this.removeDnp3DriverMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lanSnifferPopUp = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addDnp3AnalyzerMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteComSnifferMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dnp3AnalyzerPopUp = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addDNP3ServerStrip = new System.Windows.Forms.ToolStripMenuItem();
            this.removeAnalyzerStrip = new System.Windows.Forms.ToolStripMenuItem();
            this.arthasPopUpMenuStrip.SuspendLayout();
            this.spabusDriverPopUpMenuStrip.SuspendLayout();
            this.propertiesTab.SuspendLayout();
            this.bottomStatusStrip.SuspendLayout();
            this.channelPopUpMenuStrip.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.mainSplitContainer.Panel1.SuspendLayout();
            this.mainSplitContainer.Panel2.SuspendLayout();
            this.mainSplitContainer.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.dnp3DriverPopUp.SuspendLayout();
            this.lanSnifferPopUp.SuspendLayout();
            this.dnp3AnalyzerPopUp.SuspendLayout();
            #region mainSplitContainer

            #region selnorixTreeView

            this.SuspendLayout();
            this.arthasPopUpMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addComMenuItem,
            this.addTcpIpChannelMenuItem});
            this.arthasPopUpMenuStrip.Name = "comPopUpMenuStrip";
            this.arthasPopUpMenuStrip.Size = new System.Drawing.Size(252, 48);

            this.addComMenuItem.Image = global::Selnorix.Properties.Resources.com;
            this.addComMenuItem.ImageTransparentColor = System.Drawing.Color.White;
            this.addComMenuItem.Name = "addComMenuItem";
            this.addComMenuItem.Size = new System.Drawing.Size(251, 22);
            this.addComMenuItem.Text = "Add Serial Channel (COM) Adapter";
            this.addComMenuItem.Click += new System.EventHandler(this.addSerialChannel);

            this.addTcpIpChannelMenuItem.Image = global::Selnorix.Properties.Resources.tcp_ip_channel;
            this.addTcpIpChannelMenuItem.ImageTransparentColor = System.Drawing.Color.White;
            this.addTcpIpChannelMenuItem.Name = "addTcpIpChannelMenuItem";
            this.addTcpIpChannelMenuItem.Size = new System.Drawing.Size(251, 22);
            this.addTcpIpChannelMenuItem.Text = "Add TCP/IP Channel Adapter";
            this.addTcpIpChannelMenuItem.Click += new System.EventHandler(this.addTcpIpChannelMenuItem_Click);
            this.spabusDriverPopUpMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addSpabusSlaveMenuItem,
            this.deleteDriverMenuItem});
            this.spabusDriverPopUpMenuStrip.Name = "contextMenuStripArthas";
            this.spabusDriverPopUpMenuStrip.Size = new System.Drawing.Size(205, 48);
          
            this.addSpabusSlaveMenuItem.Image = global::Selnorix.Properties.Resources.add_server;
            this.addSpabusSlaveMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.addSpabusSlaveMenuItem.ImageTransparentColor = System.Drawing.Color.White;
            this.addSpabusSlaveMenuItem.Name = "addSpabusSlaveMenuItem";
            this.addSpabusSlaveMenuItem.Size = new System.Drawing.Size(204, 22);
            this.addSpabusSlaveMenuItem.Text = "Agregar Esclavo SPABUS";
           
            this.deleteDriverMenuItem.ImageTransparentColor = System.Drawing.Color.White;
            this.deleteDriverMenuItem.Name = "deleteDriverMenuItem";
            this.deleteDriverMenuItem.Size = new System.Drawing.Size(204, 22);
            this.deleteDriverMenuItem.Text = "Eliminar Driver";
  
            this.connectionStatus.Name = "connectionStatus";
            this.connectionStatus.Size = new System.Drawing.Size(75, 17);
            this.connectionStatus.Text = "Desconectado";
            // 
            // selnorixTreeView
            // 
            this.selnorixTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.selnorixTreeView.ImageIndex = 0;
            this.selnorixTreeView.ImageList = this.selnorixTreeImageList;
            this.selnorixTreeView.Location = new System.Drawing.Point(3, 3);
            this.selnorixTreeView.Name = "selnorixTreeView";
            rootTreeNode.ContextMenuStrip = this.arthasPopUpMenuStrip;
            rootTreeNode.Name = "";
            rootTreeNode.Text = "Selnorix";
            this.selnorixTreeView.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            rootTreeNode});
            this.selnorixTreeView.SelectedImageIndex = 0;
            this.selnorixTreeView.Size = new System.Drawing.Size(232, 238);
            this.selnorixTreeView.TabIndex = 4;
            this.selnorixTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.selnorixTreeView_AfterSelect);
            this.selnorixTreeView.NodeMouseClick += new TreeNodeMouseClickEventHandler(arthasTreeView_NodeMouseClick);
            // 
            // selnorixTreeImageList
            // 
            this.selnorixTreeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("selnorixTreeImageList.ImageStream")));
            this.selnorixTreeImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.selnorixTreeImageList.Images.SetKeyName(0, "pc.bmp");
            this.selnorixTreeImageList.Images.SetKeyName(1, "com.bmp");
            this.selnorixTreeImageList.Images.SetKeyName(2, "lan-icon.gif");
            this.selnorixTreeImageList.Images.SetKeyName(3, "tcpcom.bmp");
            this.selnorixTreeImageList.Images.SetKeyName(4, "");
            this.selnorixTreeImageList.Images.SetKeyName(5, "input.bmp");
            this.selnorixTreeImageList.Images.SetKeyName(6, "output.bmp");
            this.selnorixTreeImageList.Images.SetKeyName(7, "setting.bmp");
            this.selnorixTreeImageList.Images.SetKeyName(8, "variable.bmp");
            this.selnorixTreeImageList.Images.SetKeyName(9, "server.ico");
            this.selnorixTreeImageList.Images.SetKeyName(10, "lan.bmp");
            this.selnorixTreeImageList.Images.SetKeyName(11, "tcp-ip-channel.bmp");
            // 
            // imageList2
            // 
            this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
            this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList2.Images.SetKeyName(0, "connect.bmp");
            this.imageList2.Images.SetKeyName(1, "disconnect.bmp");

            #endregion


            #region PropertiesTab
            this.propertiesTab.Controls.Add(this.propertiesTabPage);
            this.propertiesTab.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertiesTab.Location = new System.Drawing.Point(3, 247);
            this.propertiesTab.Name = "propertiesTab";
            this.propertiesTab.SelectedIndex = 0;
            this.propertiesTab.Size = new System.Drawing.Size(232, 270);
            this.propertiesTab.TabIndex = 6;
            
            this.propertiesTabPage.BackColor = System.Drawing.SystemColors.Control;
            this.propertiesTabPage.Location = new System.Drawing.Point(4, 22);
            this.propertiesTabPage.Name = "propertiesTabPage";
            this.propertiesTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.propertiesTabPage.Size = new System.Drawing.Size(224, 244);
            this.propertiesTabPage.TabIndex = 0;
            this.propertiesTabPage.Text = "Properties";
            #endregion

            #region statusStrip
            this.bottomStatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.bottomStatusLabel});
            this.bottomStatusStrip.Location = new System.Drawing.Point(0, 544);
            this.bottomStatusStrip.Name = "bottomStatusStrip";
            this.bottomStatusStrip.Size = new System.Drawing.Size(792, 22);
            this.bottomStatusStrip.TabIndex = 10;
            this.bottomStatusStrip.Text = "statusStrip1";
            this.bottomStatusLabel.Name = "bottomStatusLabel";
            this.bottomStatusLabel.Size = new System.Drawing.Size(37, 17);
            this.bottomStatusLabel.Text = "status";
            #endregion

            #region REALCOM MENU

            this.channelPopUpMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addInputMenuItem,
            this.addOutputsMenuItem,
            this.addSettingsMenuItem,
            this.addVariablesMenuItem});
            this.channelPopUpMenuStrip.Name = "comPopUpMenuStrip";
            this.channelPopUpMenuStrip.Size = new System.Drawing.Size(183, 92);
           
            this.addInputMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("addInputMenuItem.Image")));
            this.addInputMenuItem.ImageTransparentColor = System.Drawing.Color.White;
            this.addInputMenuItem.Name = "addInputMenuItem";
            this.addInputMenuItem.Size = new System.Drawing.Size(182, 22);
            this.addInputMenuItem.Text = "Agregar Inputs...";
            
            this.addOutputsMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("addOutputsMenuItem.Image")));
            this.addOutputsMenuItem.ImageTransparentColor = System.Drawing.Color.White;
            this.addOutputsMenuItem.Name = "addOutputsMenuItem";
            this.addOutputsMenuItem.Size = new System.Drawing.Size(182, 22);
            this.addOutputsMenuItem.Text = "Agregar Outputs...";
            
            this.addSettingsMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("addSettingsMenuItem.Image")));
            this.addSettingsMenuItem.ImageTransparentColor = System.Drawing.Color.White;
            this.addSettingsMenuItem.Name = "addSettingsMenuItem";
            this.addSettingsMenuItem.Size = new System.Drawing.Size(182, 22);
            this.addSettingsMenuItem.Text = "Agregar Settings...";
            
            this.addVariablesMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("addVariablesMenuItem.Image")));
            this.addVariablesMenuItem.ImageTransparentColor = System.Drawing.Color.White;
            this.addVariablesMenuItem.Name = "addVariablesMenuItem";
            this.addVariablesMenuItem.Size = new System.Drawing.Size(182, 22);
            this.addVariablesMenuItem.Text = "Agregar Variables...";
            #endregion

            #region MENU STRIP
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.optionsToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(792, 24);
            this.menuStrip1.TabIndex = 11;
            this.menuStrip1.Text = "menuStrip1";
            
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.saveToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
            this.fileToolStripMenuItem.Text = "File";
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.openToolStripMenuItem.Text = "Open...";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.saveToolStripMenuItem.Text = "Save...";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new System.Drawing.Size(56, 20);
            this.optionsToolStripMenuItem.Text = "Options";
            this.optionsToolStripMenuItem.Click += new System.EventHandler(this.optionsToolStripMenuItem_Click);
            #endregion

            #region MAIN SPLIT CONTAINER
            this.mainSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainSplitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.mainSplitContainer.Location = new System.Drawing.Point(0, 24);
            this.mainSplitContainer.Name = "mainSplitContainer";
        
            this.mainSplitContainer.Panel1.Controls.Add(this.tableLayoutPanel1);
            this.mainSplitContainer.Panel1MinSize = 230;
            this.mainSplitContainer.Panel2.Controls.Add(this.mainTabControl);
            this.mainSplitContainer.Size = new System.Drawing.Size(792, 520);
            this.mainSplitContainer.SplitterDistance = 238;
            this.mainSplitContainer.TabIndex = 12;
            #endregion

            #region Table Layout
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.selnorixTreeView, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.propertiesTab, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 47F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 53F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(238, 520);
            this.tableLayoutPanel1.TabIndex = 0;

            #endregion

            #region main tabcontrol
            this.mainTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainTabControl.Location = new System.Drawing.Point(0, 0);
            this.mainTabControl.Name = "mainTabControl";
            this.mainTabControl.SelectedIndex = 0;
            this.mainTabControl.Size = new System.Drawing.Size(550, 520);
            this.mainTabControl.TabIndex = 0;
            #endregion

            #endregion

            #region DNP3Driver Popup Menu
            this.dnp3DriverPopUp.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addDnp3SlaveOption,
            this.removeDnp3DriverMenuItem});
            this.dnp3DriverPopUp.Name = "contextMenuStripArthas";
            this.dnp3DriverPopUp.Size = new System.Drawing.Size(163, 48);
            
            this.addDnp3SlaveOption.Image = ((System.Drawing.Image)(resources.GetObject("addDnp3SlaveOption.Image")));
            this.addDnp3SlaveOption.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.addDnp3SlaveOption.ImageTransparentColor = System.Drawing.Color.White;
            this.addDnp3SlaveOption.Name = "addDnp3SlaveOption";
            this.addDnp3SlaveOption.Size = new System.Drawing.Size(162, 22);
            this.addDnp3SlaveOption.Text = "Add DNP3 Slave";
            this.addDnp3SlaveOption.Click += new System.EventHandler(this.addDnp3SlaveOption_Click);
            this.removeDnp3DriverMenuItem.ImageTransparentColor = System.Drawing.Color.White;
            this.removeDnp3DriverMenuItem.Name = "removeDnp3DriverMenuItem";
            this.removeDnp3DriverMenuItem.Size = new System.Drawing.Size(162, 22);
            this.removeDnp3DriverMenuItem.Text = "Remove Driver";
            #endregion

            #region LAN Sniffer Popup Menu
            this.lanSnifferPopUp.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addDnp3AnalyzerMenuItem,
            this.deleteComSnifferMenuItem});
            this.lanSnifferPopUp.Name = "contextMenuStripArthas";
            this.lanSnifferPopUp.Size = new System.Drawing.Size(187, 48);
            
            this.addDnp3AnalyzerMenuItem.Image = global::Selnorix.Properties.Resources.tcpcom;
            this.addDnp3AnalyzerMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.addDnp3AnalyzerMenuItem.ImageTransparentColor = System.Drawing.Color.White;
            this.addDnp3AnalyzerMenuItem.Name = "addDnp3AnalyzerMenuItem";
            this.addDnp3AnalyzerMenuItem.Size = new System.Drawing.Size(186, 22);
            this.addDnp3AnalyzerMenuItem.Text = "Add \"DNP3\" Analyzer";
            
            this.deleteComSnifferMenuItem.ImageTransparentColor = System.Drawing.Color.White;
            this.deleteComSnifferMenuItem.Name = "deleteComSnifferMenuItem";
            this.deleteComSnifferMenuItem.Size = new System.Drawing.Size(186, 22);
            this.deleteComSnifferMenuItem.Text = "Delete COM Sniffer";
            #endregion

            #region DNP3 Analyzer Popup Menu Strip
            this.dnp3AnalyzerPopUp.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addDNP3ServerStrip,
            this.removeAnalyzerStrip});
            this.dnp3AnalyzerPopUp.Name = "contextMenuStripArthas";
            this.dnp3AnalyzerPopUp.Size = new System.Drawing.Size(217, 48);
            
            this.addDNP3ServerStrip.Image = global::Selnorix.Properties.Resources.server;
            this.addDNP3ServerStrip.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.addDNP3ServerStrip.ImageTransparentColor = System.Drawing.Color.White;
            this.addDNP3ServerStrip.Name = "addDNP3ServerStrip";
            this.addDNP3ServerStrip.Size = new System.Drawing.Size(216, 22);
            this.addDNP3ServerStrip.Text = "Add  \"DNP3\" Server (Slave)";
            this.addDNP3ServerStrip.Click += new System.EventHandler(this.addDNP3ServerStrip_Click);
            
            this.removeAnalyzerStrip.ImageTransparentColor = System.Drawing.Color.White;
            this.removeAnalyzerStrip.Name = "removeAnalyzerStrip";
            this.removeAnalyzerStrip.Size = new System.Drawing.Size(216, 22);
            this.removeAnalyzerStrip.Text = "Remove \"DNP3\" Analyzer";
            #endregion



            #region SELNORIX MAIN FORM
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(792, 566);
            this.Controls.Add(this.mainSplitContainer);
            this.Controls.Add(this.bottomStatusStrip);
            this.Controls.Add(this.menuStrip1);
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "SelnorixMainForm";
            this.Text = "Selnorix - Comm Expert";

            this.arthasPopUpMenuStrip.ResumeLayout(false);
            this.spabusDriverPopUpMenuStrip.ResumeLayout(false);
            this.propertiesTab.ResumeLayout(false);
            this.bottomStatusStrip.ResumeLayout(false);
            this.bottomStatusStrip.PerformLayout();
            this.channelPopUpMenuStrip.ResumeLayout(false);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.mainSplitContainer.Panel1.ResumeLayout(false);
            this.mainSplitContainer.Panel2.ResumeLayout(false);
            this.mainSplitContainer.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.dnp3DriverPopUp.ResumeLayout(false);
            this.lanSnifferPopUp.ResumeLayout(false);
            this.dnp3AnalyzerPopUp.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
            #endregion

        }

        #endregion
        #region Private Variables 
        private SerialPort serialPort1;
        private ToolStripStatusLabel connectionStatus;
        private TreeView selnorixTreeView;
        private TreeNode treeArthas;
        private ImageList selnorixTreeImageList;
        private ContextMenuStrip spabusDriverPopUpMenuStrip;
        private ToolStripMenuItem addSpabusSlaveMenuItem;
        private ToolStripMenuItem deleteDriverMenuItem;
        private TabControl propertiesTab;
        private ImageList imageList2;
        private TabPage propertiesTabPage;
        private ContextMenuStrip arthasPopUpMenuStrip;
        private ToolStripMenuItem addComMenuItem;
        private StatusStrip bottomStatusStrip;
        private ToolStripStatusLabel bottomStatusLabel;
        private ContextMenuStrip channelPopUpMenuStrip;
        private ToolStripMenuItem addInputMenuItem;
        private ToolStripMenuItem addOutputsMenuItem;
        private ToolStripMenuItem addSettingsMenuItem;
        private ToolStripMenuItem addVariablesMenuItem;
        private MenuStrip menuStrip1;
        private SplitContainer mainSplitContainer;
        private TableLayoutPanel tableLayoutPanel1;
        private ContextMenuStrip dnp3DriverPopUp;
        private ToolStripMenuItem addDnp3SlaveOption;
        private ToolStripMenuItem removeDnp3DriverMenuItem;
        private TabControl mainTabControl;
        private ToolStripMenuItem addTcpIpChannelMenuItem;
        private ContextMenuStrip lanSnifferPopUp;
        private ToolStripMenuItem addDnp3AnalyzerMenuItem;
        private ToolStripMenuItem deleteComSnifferMenuItem;
        private ContextMenuStrip dnp3AnalyzerPopUp;
        private ToolStripMenuItem addDNP3ServerStrip;
        private ToolStripMenuItem removeAnalyzerStrip;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem saveToolStripMenuItem;
        private ToolStripMenuItem openToolStripMenuItem;
        private ToolStripMenuItem optionsToolStripMenuItem;
        
        private TreeNode currentNode;

        #endregion 
    
    }

}
