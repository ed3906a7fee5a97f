/*
 * Builds the main window's tree of communication channels under the root node and keeps it in step
 * with the tab control and the properties page. A serial or TCP/IP channel node holds its
 * controller in Tag; the controller's MainPanel becomes a tab in mainTabControl, and its
 * PropertiesPanel is shown when the node is selected. Channels are created either from
 * context-menu clicks or from an XML file, and saving walks the tree two levels deep, asking each
 * node's SelnorixNode for its XML element. currentNode, set on every node mouse click, is the
 * shared state the remove and add-server handlers act on, so a node must be clicked before they
 * run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using System.Xml;

namespace Selnorix
{
    public partial class SelnorixMainForm : Form
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public SelnorixMainForm()
        {
            // A throwaway RichTextBox supplies the platform's default back colour, font and fore
            // colour to seed the display options, together with gray.
            RichTextBox rtbDummy = new RichTextBox();

            displayOptions = new DisplayOptions(
                rtbDummy.BackColor, 
                rtbDummy.Font,
                rtbDummy.ForeColor,
                Color.Gray,
                rtbDummy.ForeColor);

            InitializeComponent();
        }
        #endregion

        #region TreeView
        /// <summary>
        /// The Tag is cast to SelnorixNode. If a non-root node has no Tag or no properties panel,
        /// nothing is cleared, so the panel of the previously selected node stays on screen.
        /// </summary>
        private void selnorixTreeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {

            // Level 0 is the root "Selnorix" node, which has no properties panel.
            if (e.Node.Level == 0)
            {
                // desde el root mostrar blanco
                propertiesTabPage.Controls.Clear();
            }
            else {
                // desde el item seleccionado siempre y cuando su propertypanel exista
                if (e.Node.Tag != null && ((SelnorixNode)(e.Node.Tag)).PropertiesPanel != null)
                {
                    // The page is cleared before adding, so only one node's properties panel is
                    // shown at a time.
                    propertiesTabPage.Controls.Clear();
                    propertiesTabPage.Controls.Add(((SelnorixNode)(e.Node.Tag)).PropertiesPanel);

                    
                
                }
            }
        }
        #endregion

        #region Eventos para Agregar nuevos canales
        /// <summary>
        /// Menu handler that adds an empty serial channel under the root. The controller is given
        /// its own tree node, and its MainPanel is added as a new tab in mainTabControl.
        /// </summary>
        private void addSerialChannel(object sender, System.EventArgs e)
        {
            TreeNode serialTreeNode = new TreeNode();
            // "serial_channel" is the name addDNP3ServerStrip_Click switches on to find the
            // channel's controller type.
            serialTreeNode.Name = "serial_channel";
            // Index 1 is "com.bmp" in selnorixTreeImageList.
            serialTreeNode.ImageIndex = 1;
            serialTreeNode.SelectedImageIndex = 1;
            serialTreeNode.Tag = new SerialCommChannelController(serialTreeNode, displayOptions);
            this.selnorixTreeView.Nodes[0].Nodes.Add(serialTreeNode);
            this.mainTabControl.Controls.Add(((SerialCommChannelController)(serialTreeNode.Tag)).MainPanel);
            this.selnorixTreeView.ExpandAll();
            
        }

        /// <summary>
        /// Overload used when opening a file. It matches the menu handler step for step, except
        /// that the controller is built from the channel's XML element.
        /// </summary>
        private void addSerialChannel(XmlElement xmlConfig)
        {
            TreeNode serialTreeNode = new TreeNode();
            serialTreeNode.Name = "serial_channel";
            serialTreeNode.ImageIndex = 1;
            serialTreeNode.SelectedImageIndex = 1;
            serialTreeNode.Tag = new SerialCommChannelController(serialTreeNode, xmlConfig, displayOptions);
            this.selnorixTreeView.Nodes[0].Nodes.Add(serialTreeNode);
            this.mainTabControl.Controls.Add(((SerialCommChannelController)(serialTreeNode.Tag)).MainPanel);
            this.selnorixTreeView.ExpandAll();

        }
        
        /// <summary>
        /// NodeMouseClick fires for any mouse button. A right click that opens a node's context
        /// menu therefore records that node first, and the menu handlers then act on it.
        /// </summary>
        private void arthasTreeView_NodeMouseClick(object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e)
        {
            // Single Click in the treeview
            // Get the note the click occurred on
            // assgin it

            if (e.Node != currentNode)
                currentNode = e.Node;
        }

      #endregion

        #region Add New Driver
        /// <summary>
        /// Adds a "DNP3 Driver" node with no Tag and image 1 (com.bmp). Having no Tag, it changes
        /// no properties panel when selected, is skipped on save, and has no tab to remove.
        /// </summary>
        private void AddSlaveDNP3StripMenuItem_Click(object sender, System.EventArgs e)
        {
            TreeNode dnp3Driver = new TreeNode("DNP3 Driver");
            dnp3Driver.ContextMenuStrip = this.dnp3DriverPopUp;
            dnp3Driver.ImageIndex = 1;
            dnp3Driver.Name = "DNP3";
            dnp3Driver.SelectedImageIndex = 1;
            this.selnorixTreeView.Nodes[0].Nodes.Add(dnp3Driver);
            this.selnorixTreeView.ExpandAll();
        }

        private void addDnp3SlaveOption_Click(object sender, System.EventArgs e)
        {
        
           
        }
        #endregion

        private void tabPage2_Click(object sender, System.EventArgs e)
        {



        }

        /// <summary>
        /// Needs currentNode to be set by an earlier click, or this throws. The node leaves the
        /// tree first; its Tag is still readable afterwards, so its tab can still be found and
        /// removed.
        /// </summary>
        private void removeComItem_Click(object sender, System.EventArgs e)
        {
            currentNode.Remove();
            // The node's own tab goes, if it has one in mainTabControl; a DNP3 Driver node has none.
            if (currentNode.Tag != null)
                this.mainTabControl.Controls.Remove(((SelnorixNode)currentNode.Tag).MainPanel);
        }

        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
        }

        /// <summary>
        /// Adds an empty TCP/IP channel under the root. Besides the display options, the controller
        /// receives the form's components container.
        /// </summary>
        private void addTcpIpChannelMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode newNode = new TreeNode("TCP/IP Channel");
            
            newNode.Name = "tcpipchannel";
            // Index 10 is "lan.bmp" in selnorixTreeImageList.
            newNode.ImageIndex = 10;
            newNode.SelectedImageIndex = 10;
            newNode.Tag = new TcpIpCommChannelController(newNode, this.components,displayOptions);
            this.mainTabControl.Controls.Add(((TcpIpCommChannelController)(newNode.Tag)).MainPanel);

            selnorixTreeView.Nodes[0].Nodes.Add(newNode);
            selnorixTreeView.ExpandAll();
        }

        #region Drivers from /Selnorix.Protocols namespace - for now this is it.
        /// <summary>
        /// Adds a DNP3 server under the clicked channel; the kind of channel is chosen by
        /// currentNode.Name. For any other name no controller is made, and the server node is still
        /// added, with a null Tag that selection and save then skip.
        /// </summary>
        private void addDNP3ServerStrip_Click(object sender, EventArgs e)
        {

            TreeNode dnp3Server = new TreeNode("DNP3 Server");
            dnp3Server.Name = "dnp3server";
            // Index 9 is "server.ico" in selnorixTreeImageList.
            dnp3Server.ImageIndex = 9;
            dnp3Server.SelectedImageIndex = 9;


            DNP3ServerController dnp3ServerController;
            switch (currentNode.Name)
            {
                #region adding a dnp3 driver and stuff
                case "serial_channel":
                    // On a serial channel, the server's MainPanel is placed inside the channel's
                    // tab panel.
                    dnp3ServerController = new DNP3ServerController(((SerialCommChannelController)(currentNode.Tag)).Channel, dnp3Server);
                    dnp3Server.Tag = dnp3ServerController;

                    ((SerialCommChannelController)(currentNode.Tag)).MainPanel.Controls.Add(dnp3ServerController.MainPanel);
                    break;

                case "tcpipchannel":
                    // On a TCP/IP channel, the server controller is built on the channel, but its
                    // MainPanel is not placed in any panel here.
                    dnp3ServerController = new DNP3ServerController(((TcpIpCommChannelController)(currentNode.Tag)).Channel, dnp3Server);
                    dnp3Server.Tag = dnp3ServerController;
                    break;
                #endregion
            }

            // Adding the server under the channel node makes save write its element as a child of
            // the channel's element.
            this.currentNode.Nodes.Add(dnp3Server);
            selnorixTreeView.ExpandAll();
            mainTabControl.Refresh();
        }
        #endregion
        
        #region Menu File = Save / Open

            /// <summary>
            /// Writes an XML document whose root element "selnorix" holds one element per channel
            /// node, and inside it one element per child node with a Tag.
            /// </summary>
            private void saveToolStripMenuItem_Click(object sender, EventArgs e)
            {
                Stream myStream;

                SaveFileDialog saveFileDialog = new SaveFileDialog();

                saveFileDialog.Filter = "xml files (*.xml)|*.xml|All files (*.*)|*.*";
                saveFileDialog.FilterIndex = 1;
                saveFileDialog.RestoreDirectory = true;

                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // If OpenFile returns null, nothing is written.
                    if ((myStream = saveFileDialog.OpenFile()) != null)
                    {
                        using (myStream)
                        {

                            XmlDocument document = new XmlDocument();
                            // The declaration goes in first, so the root element ends up at
                            // ChildNodes[1].
                            XmlNode docNode = document.CreateNode(XmlNodeType.XmlDeclaration, "", "");
                            document.AppendChild(docNode);

                            XmlElement root = document.CreateElement("selnorix");
                            document.AppendChild(root);

                            // Only two levels are written, channels and their direct children.
                            // A node without a SelnorixNode in Tag (a DNP3 Driver node) has nothing
                            // to write and is skipped, with its children.
                            foreach (TreeNode node in selnorixTreeView.Nodes[0].Nodes)
                            {
                                if (node.Tag == null) continue;
                                XmlElement channelElement = ((SelnorixNode)node.Tag).CreateXmlConfiguration(document);
                                document.ChildNodes[1].AppendChild(channelElement);

                                foreach (TreeNode child in node.Nodes)
                                {
                                    if (child.Tag != null)
                                        channelElement.AppendChild(((SelnorixNode)child.Tag).CreateXmlConfiguration(document));
                                }

                            }
                            


                            // The document is written to the chosen stream; the using block then
                            // disposes that stream.
                            document.Save(myStream);

                        }


                        myStream.Close();
                    }
                }
            }

            /// <summary>
            /// Replaces the whole tree with the channels read from an XML file.
            /// </summary>
            private void openToolStripMenuItem_Click(object sender, EventArgs e)
            {
               

                Stream myStream = null;
                
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.InitialDirectory = "c:\\";
                openFileDialog.Filter = "xml files (*.xml)|*.xml|All files (*.*)|*.*";
                // FilterIndex 2 preselects "All files (*.*)" rather than the XML filter.
                openFileDialog.FilterIndex = 2;
                openFileDialog.RestoreDirectory = true;


                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        if ((myStream = openFileDialog.OpenFile()) != null)
                        {
                            using (myStream)
                            {
                                XmlDocument document = new XmlDocument();
                                // With no resolver, external resources such as a DTD are not
                                // fetched while loading.
                                document.XmlResolver = null;
                                // Load runs before the existing channels are touched, so a file
                                // that fails to parse leaves the current tree as it was and only
                                // shows the error box.
                                document.Load(myStream);

                                // Existing channels are disposed (disconnected, their tabs removed)
                                // and cleared before loading, so the loaded file replaces the tree
                                // rather than merging into it. The root is selected and the tree
                                // focused first, so that no disposed channel's panel is selected or
                                // holds the focus (Mono's TabControl fails to remove such a page).
                                selnorixTreeView.SelectedNode = selnorixTreeView.Nodes[0];
                                selnorixTreeView.Select();
                                foreach (TreeNode channelNode in selnorixTreeView.Nodes[0].Nodes)
                                    if (channelNode.Tag != null)
                                        ((IDisposable)channelNode.Tag).Dispose();
                                selnorixTreeView.Nodes[0].Nodes.Clear();
                                // The root element's children, with or without an XML declaration
                                // or comments before the root; a comment among them is skipped.
                                foreach (XmlNode channelElement in document.DocumentElement.ChildNodes  )
                                {
                                  // Only "serial_channel" and "tcp_ip_channel" elements create
                                  // channels; elements with other names are ignored. An exception
                                  // thrown while building a channel leaves the channels made up to
                                  // that point in the tree.
                                  switch (channelElement.Name )
                                  {
                                      case "serial_channel":
                                          this.addSerialChannel((XmlElement)channelElement);
                                          break;

                                      case "tcp_ip_channel":
                                          this.addTcpIpChannelNode((XmlElement)channelElement);
                                          break;
                                  }        
                                }


                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message);
                    }
                }
            }

            /// <summary>
            /// Load-time counterpart of addTcpIpChannelMenuItem_Click. It builds the controller
            /// from the element and adds its tab before inserting the node under the root.
            /// </summary>
            private void addTcpIpChannelNode(XmlElement channel_xml_configuration){
                TreeNode newNode = new TreeNode("TCP/IP Channel");
            
                newNode.Name = "tcpipchannel";
                newNode.ImageIndex = 10;
                newNode.SelectedImageIndex = 10;
                newNode.Tag = new TcpIpCommChannelController(newNode, this.components, channel_xml_configuration, displayOptions);
                this.mainTabControl.Controls.Add(((TcpIpCommChannelController)(newNode.Tag)).MainPanel);

                selnorixTreeView.Nodes[0].Nodes.Add(newNode);
                selnorixTreeView.ExpandAll();	
            }




        #endregion

        #region Protocols Delegates
        private delegate void Del(string text);
        private delegate void TreeNode_ClickDelegate();
        #endregion

        #region Options Menu
        /// <summary>
        /// A single instance, passed to each serial and TCP/IP channel controller and to the
        /// options dialog.
        /// </summary>
        private DisplayOptions displayOptions;
        private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DisplayOptionsDialog dialog = new DisplayOptionsDialog(this.displayOptions);
            // Show, unlike ShowDialog, is modeless, so the main window stays usable while the
            // dialog is open.
            dialog.Show();
        }
        #endregion

    } // end of class
}
