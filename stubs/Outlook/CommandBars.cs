// Stand-in for Office's command bars (Microsoft.Office.Core in Office.dll), the members the add-in
// calls: the explorer's bars by name, their controls (buttons, popups), Click and OnUpdate events.
// The explorer window (Explorer.cs) draws the "Menu Bar" bar as its menu and the
// "Folder Context Menu" bar as the tree's context menu. That bar holds the built-in "Open" control
// (Id 23): its Parameter is the name of the right-clicked folder, and executing it opens that folder.
namespace Microsoft.Office.Core
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public enum MsoControlType
    {
        msoControlButton = 1,
        msoControlPopup = 10
    }

    public delegate void _CommandBarsEvents_OnUpdateEventHandler();

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBars
    {
        private readonly List<CommandBar> bars = new List<CommandBar>();

        /// <summary>Raised when a bar is about to be shown (the host raises it before it opens a context menu).</summary>
        public event _CommandBarsEvents_OnUpdateEventHandler OnUpdate;

        /// <summary>Counts every change to a bar or control, so the window knows when to redraw.</summary>
        internal int Version;

        internal CommandBar AddBar(string name)
        {
            CommandBar bar = new CommandBar(this, name);
            bars.Add(bar);
            return bar;
        }

        /// <summary>A bar by name.</summary>
        public CommandBar this[object Index]
        {
            get
            {
                foreach (CommandBar bar in bars)
                    if (string.Equals(bar.Name, Index as string, StringComparison.OrdinalIgnoreCase))
                        return bar;
                throw new ArgumentException("Invalid command bar: " + Index);
            }
        }

        internal void RaiseOnUpdate()
        {
            _CommandBarsEvents_OnUpdateEventHandler handler = OnUpdate;
            if (handler != null) handler();
        }
    }

    public class CommandBar
    {
        internal readonly CommandBars Bars;
        private bool visible;

        internal CommandBar(CommandBars bars, string name)
        {
            Bars = bars;
            Name = name;
            Controls = new CommandBarControls(bars, this);
        }

        public string Name { get; private set; }

        public CommandBarControls Controls { get; private set; }

        public bool Visible { get { return visible; } set { visible = value; Bars.Version++; } }

        /// <summary>The first control of the bar matching the type, id and tag given; Type.Missing or null leaves one out.</summary>
        public CommandBarControl FindControl(object Type, object Id, object Tag, object Visible, object Recursive)
        {
            return Controls.Find(Type, Id, Tag);
        }
    }

    public class CommandBarControls : IEnumerable
    {
        private readonly CommandBars bars;
        private readonly object parent;
        internal readonly List<CommandBarControl> Items = new List<CommandBarControl>();

        internal CommandBarControls(CommandBars bars, object parent)
        {
            this.bars = bars;
            this.parent = parent;
        }

        /// <summary>Adds a button (the default) or a popup; Before is a 1-based position.</summary>
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            MsoControlType type = Given(Type) ? (MsoControlType)Convert.ToInt32(Type) : MsoControlType.msoControlButton;
            CommandBarControl control;
            if (type == MsoControlType.msoControlPopup)
                control = new CommandBarPopup(bars);
            else
                control = new CommandBarButton(bars);
            control.Parent = parent;
            if (Given(Id)) control.Id = Convert.ToInt32(Id);
            if (Given(Parameter)) control.Parameter = (string)Parameter;
            int position = Given(Before) ? Math.Min(Math.Max(Convert.ToInt32(Before) - 1, 0), Items.Count) : Items.Count;
            Items.Insert(position, control);
            bars.Version++;
            return control;
        }

        internal void Remove(CommandBarControl control)
        {
            Items.Remove(control);
            bars.Version++;
        }

        internal CommandBarControl Find(object type, object id, object tag)
        {
            foreach (CommandBarControl control in Items)
                if ((!Given(type) || (int)control.Type == Convert.ToInt32(type))
                    && (!Given(id) || control.Id == Convert.ToInt32(id))
                    && (!Given(tag) || control.Tag == (string)tag))
                    return control;
            return null;
        }

        internal static bool Given(object value) { return value != null && !(value is System.Reflection.Missing); }

        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public class CommandBarControl
    {
        internal readonly CommandBars Bars;
        private string caption = "";
        private bool visible = true;

        /// <summary>What the control does by itself when executed (built-in controls only).</summary>
        internal Action BuiltIn;

        internal CommandBarControl(CommandBars bars, MsoControlType type)
        {
            Bars = bars;
            Type = type;
        }

        public MsoControlType Type { get; private set; }

        public int Id { get; internal set; }

        public object Parent { get; internal set; }

        public string Caption { get { return caption; } set { caption = value; Bars.Version++; } }

        public string Tag { get; set; }

        public string Parameter { get; set; }

        public bool Visible { get { return visible; } set { visible = value; Bars.Version++; } }

        public virtual void Execute()
        {
            if (BuiltIn != null) BuiltIn();
        }

        public void Delete(object Temporary)
        {
            CommandBar bar = Parent as CommandBar;
            CommandBarPopup popup = Parent as CommandBarPopup;
            if (bar != null) bar.Controls.Remove(this);
            else if (popup != null) popup.Controls.Remove(this);
        }
    }

    public class CommandBarButton : CommandBarControl
    {
        internal CommandBarButton(CommandBars bars) : base(bars, MsoControlType.msoControlButton) { }

        public event _CommandBarButtonEvents_ClickEventHandler Click;

        /// <summary>Raises Click; the built-in action runs unless a handler cancels it.</summary>
        public override void Execute()
        {
            bool cancel = false;
            _CommandBarButtonEvents_ClickEventHandler handler = Click;
            if (handler != null) handler(this, ref cancel);
            if (!cancel) base.Execute();
        }
    }

    public class CommandBarPopup : CommandBarControl
    {
        internal CommandBarPopup(CommandBars bars) : base(bars, MsoControlType.msoControlPopup)
        {
            Controls = new CommandBarControls(bars, this);
        }

        public CommandBarControls Controls { get; private set; }
    }
}
