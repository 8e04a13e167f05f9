// Stand-in for Office's command bars and the VSTO runtime: the members the add-in calls,
// with the add-in lifecycle that the stand-in Outlook runs.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public enum MsoControlType { msoControlButton = 1 }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBarButton
    {
        internal readonly System.Windows.Forms.ToolStripButton Item = new System.Windows.Forms.ToolStripButton();

        public CommandBarButton()
        {
            Item.Click += delegate
            {
                bool cancel = false;
                if (Click != null) Click(this, ref cancel);
            };
        }

        public string Caption { get { return Item.Text; } set { Item.Text = value; } }

        public event _CommandBarButtonEvents_ClickEventHandler Click;
    }

    public class CommandBarControls
    {
        private readonly System.Windows.Forms.ToolStrip strip;

        internal CommandBarControls(System.Windows.Forms.ToolStrip strip) { this.strip = strip; }

        /// <summary>
        /// Type, Id, Parameter, Before and Temporary are all ignored: each call appends a plain
        /// button at the end of the strip, while Office creates the control type asked for at the
        /// position Before gives.
        /// </summary>
        public object Add(MsoControlType Type, object Id, object Parameter, object Before, object Temporary)
        {
            CommandBarButton button = new CommandBarButton();
            strip.Items.Add(button.Item);
            return button;
        }
    }

    public class CommandBar
    {
        internal CommandBar(System.Windows.Forms.ToolStrip strip) { Controls = new CommandBarControls(strip); }

        public CommandBarControls Controls { get; private set; }
    }

    public class CommandBars
    {
        private readonly Dictionary<string, CommandBar> bars = new Dictionary<string, CommandBar>();

        internal void Add(string name, System.Windows.Forms.ToolStrip strip) { bars[name] = new CommandBar(strip); }

        /// <summary>
        /// Only a bar name works; Office also takes a one-based index number, which here fails the
        /// string cast.
        /// </summary>
        public CommandBar this[object Index] { get { return bars[(string)Index]; } }
    }
}

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index) { }
    }

    public interface IHostItemProvider { }
}

namespace Microsoft.Office.Tools
{
    // An Outlook add-in caches no data: its DataHost stays null.
    public interface ICachedDataHost
    {
        bool IsCacheInitialized { get; }
        void FillCachedData(object hostItem);
        void StartCaching(object hostItem, string memberName);
        void StopCaching(object hostItem, string memberName);
        bool IsCached(object hostItem, string memberName);
        bool NeedsFill(object hostItem, string memberName);
    }

    public class CustomTaskPaneCollection : IDisposable
    {
        public CustomTaskPaneCollection(Microsoft.VisualStudio.Tools.Applications.Runtime.IHostItemProvider hostItemProvider, object hostContext, string primaryCookie, object container, string identifier) { }

        public void BeginInit() { }

        public void EndInit() { }

        public void Dispose() { }
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    public class OutlookAddIn
    {
        private Microsoft.Office.Interop.Outlook.Application host;

        protected OutlookAddIn(string primaryCookie, string identifier) { }

        public event EventHandler Startup;

        public event EventHandler Shutdown;

        protected Microsoft.Office.Tools.ICachedDataHost DataHost { get { return null; } }

        protected object ItemProvider { get { return null; } }

        protected object HostContext { get { return null; } }

        /// <summary>
        /// Both arguments are ignored: the host item is always the Application handed to Start.
        /// </summary>
        protected T GetHostItem<T>(Type type, string primaryCookie) { return (T)(object)host; }

        protected void BeginInit() { }

        protected void EndInit() { }

        protected virtual void Initialize() { }

        protected virtual void FinishInitialization() { }

        protected virtual void InitializeDataBindings() { }

        protected virtual void OnStartup()
        {
            if (Startup != null) Startup(this, EventArgs.Empty);
        }

        protected virtual void OnShutdown()
        {
            if (Shutdown != null) Shutdown(this, EventArgs.Empty);
        }

        // The VSTO runtime's part: Initialize, then FinishInitialization (which raises Startup),
        // then the data bindings.
        internal void Start(Microsoft.Office.Interop.Outlook.Application application)
        {
            host = application;
            Initialize();
            FinishInitialization();
            InitializeDataBindings();
        }

        internal void Stop() { OnShutdown(); }
    }
}
