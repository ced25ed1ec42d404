// Stand-in for Outlook's Explorer (Microsoft.Office.Interop.Outlook.Explorer) and its window: a plain
// WinForms window with the profile's stores and folders as a tree, the menu drawn from the
// "Menu Bar" command bar (built in: File > Exit, which closes the window) and the tree's context
// menu from the "Folder Context Menu" bar (built in: Open), with the controls add-ins add to them.
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Microsoft.Office.Core;

    /// <summary>
    /// Explorer is a class with an internal constructor here, while in Outlook's interop assembly
    /// it is an interface whose objects Outlook itself hands out, for instance through
    /// Application.ActiveExplorer.
    /// </summary>
    public class Explorer
    {
        /// <summary>Id of the built-in "Open" control of the folder context menu.</summary>
        internal const int OpenControlId = 23;

        private readonly NameSpace session;
        private readonly CommandBar folderContextMenu;
        private readonly CommandBarControl openControl;
        private MAPIFolder current;
        private MAPIFolder contextFolder;
        private ExplorerWindow window;

        internal Explorer(NameSpace session)
        {
            this.session = session;
            CommandBars = new CommandBars();
            CommandBar menuBar = CommandBars.AddBar("Menu Bar");
            menuBar.Visible = true;
            CommandBarPopup file = (CommandBarPopup)menuBar.Controls.Add(MsoControlType.msoControlPopup, null, null, null, null);
            file.Caption = "&File";
            CommandBarControl exit = file.Controls.Add(MsoControlType.msoControlButton, null, null, null, null);
            exit.Caption = "E&xit";
            exit.BuiltIn = Close;
            folderContextMenu = CommandBars.AddBar("Folder Context Menu");
            openControl = folderContextMenu.Controls.Add(MsoControlType.msoControlButton, OpenControlId, null, null, null);
            openControl.Caption = "&Open";
            openControl.BuiltIn = delegate { SelectFolder(contextFolder); };
            foreach (MAPIFolder top in session.Stores())
            {
                current = top;
                break;
            }
        }

        public CommandBars CommandBars { get; private set; }

        internal NameSpace Session { get { return session; } }

        /// <summary>
        /// CurrentFolder is read-only in this stub, unlike Outlook's, which can also be set to
        /// switch folders; here only SelectFolder changes it.
        /// </summary>
        public MAPIFolder CurrentFolder { get { return current; } }

        /// <summary>Shows this folder in the explorer.</summary>
        public void SelectFolder(MAPIFolder Folder)
        {
            if (Folder == null)
                throw new ArgumentNullException("Folder");
            current = Folder;
            if (window != null && !window.IsDisposed)
                window.ShowFolder(Folder);
        }

        /// <summary>The folder context menu is about to open on this folder: the "Open" control
        /// now opens it and carries its name, and the add-ins are told through OnUpdate.</summary>
        internal void OpeningContextMenu(MAPIFolder folder)
        {
            contextFolder = folder;
            openControl.Parameter = folder.Name;
            folderContextMenu.Visible = true;
            CommandBars.RaiseOnUpdate();
        }

        internal void ContextMenuClosed() { folderContextMenu.Visible = false; }

        /// <summary>Shows the window and runs it until the user closes it (Outlook's main loop).</summary>
        public void Display()
        {
            window = new ExplorerWindow(this);
            // Application.Run blocks, so Display returns only after the window has closed, unlike
            // Outlook's Display, which shows the explorer and returns at once.
            System.Windows.Forms.Application.Run(window);
        }

        public void Close()
        {
            if (window != null && !window.IsDisposed)
                window.Close();
        }
    }

    internal class ExplorerWindow : Form
    {
        private readonly Explorer explorer;
        private readonly MenuStrip menu = new MenuStrip();
        private readonly TreeView tree = new TreeView();
        private readonly Label folderLabel = new Label();
        private readonly Timer redraw = new Timer();
        private int drawnVersion = -1;

        public ExplorerWindow(Explorer explorer)
        {
            this.explorer = explorer;
            Text = "Outlook (stand-in) - " + explorer.Session.Profile;
            Size = new Size(760, 520);
            tree.Dock = DockStyle.Left;
            tree.Width = 300;
            tree.HideSelection = false;
            tree.AfterSelect += delegate(object s, TreeViewEventArgs e) { explorer.SelectFolder((MAPIFolder)e.Node.Tag); };
            tree.NodeMouseClick += Tree_NodeMouseClick;
            folderLabel.Dock = DockStyle.Fill;
            folderLabel.Font = new Font(Font.FontFamily, 12f);
            folderLabel.TextAlign = ContentAlignment.TopLeft;
            folderLabel.Padding = new Padding(12);
            menu.Dock = DockStyle.Top;
            Controls.Add(folderLabel);
            Controls.Add(tree);
            Controls.Add(menu);
            MainMenuStrip = menu;
            foreach (MAPIFolder top in explorer.Session.Stores())
                tree.Nodes.Add(NodeFor(top));
            tree.ExpandAll();
            if (explorer.CurrentFolder != null)
                ShowFolder(explorer.CurrentFolder);
            redraw.Interval = 200;
            redraw.Tick += delegate { if (drawnVersion != explorer.CommandBars.Version) DrawMenu(); };
            redraw.Start();
            DrawMenu();
        }

        private static TreeNode NodeFor(MAPIFolder folder)
        {
            TreeNode node = new TreeNode(folder.Name);
            node.Tag = folder;
            foreach (MAPIFolder child in folder.Folders)
                node.Nodes.Add(NodeFor(child));
            return node;
        }

        internal void ShowFolder(MAPIFolder folder)
        {
            TreeNode node = Find(tree.Nodes, folder);
            if (node != null && tree.SelectedNode != node)
                tree.SelectedNode = node;
            folderLabel.Text = folder.Name + "\n\n" + folder.Folder.Messages.Count + " item(s)";
        }

        private static TreeNode Find(TreeNodeCollection nodes, MAPIFolder folder)
        {
            foreach (TreeNode node in nodes)
            {
                MAPIFolder f = (MAPIFolder)node.Tag;
                if (f.EntryID == folder.EntryID && f.StorePath == folder.StorePath)
                    return node;
                TreeNode found = Find(node.Nodes, folder);
                if (found != null)
                    return found;
            }
            return null;
        }

        private void DrawMenu()
        {
            drawnVersion = explorer.CommandBars.Version;
            menu.Items.Clear();
            AddItems(menu.Items, explorer.CommandBars["Menu Bar"].Controls);
        }

        private static void AddItems(ToolStripItemCollection items, CommandBarControls controls)
        {
            foreach (CommandBarControl control in controls)
            {
                if (!control.Visible)
                    continue;
                ToolStripMenuItem item = new ToolStripMenuItem(control.Caption);
                CommandBarPopup popup = control as CommandBarPopup;
                if (popup != null)
                    AddItems(item.DropDownItems, popup.Controls);
                else
                {
                    CommandBarControl target = control;
                    item.Click += delegate { target.Execute(); };
                }
                items.Add(item);
            }
        }

        private void Tree_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;
            explorer.OpeningContextMenu((MAPIFolder)e.Node.Tag);
            ContextMenuStrip strip = new ContextMenuStrip();
            AddItems(strip.Items, explorer.CommandBars["Folder Context Menu"].Controls);
            strip.Closed += delegate { explorer.ContextMenuClosed(); };
            strip.Show(tree, e.Location);
        }
    }
}
