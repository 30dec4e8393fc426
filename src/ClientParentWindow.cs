/*
 * Provides two small borderless windows showing "Processing...", one for Windows Forms and one for
 * WPF, that stay open until an operation reached through IBaseIPC reports completion. Each stores
 * the interface and an operation ID, starts a 250 ms timer once loaded, and on every tick asks
 * IsComplete for that ID, closing itself when it returns true. When the window gains focus,
 * through its Activated event or a WM_ACTIVATEAPP message with a nonzero wParam, it calls Activate
 * with the same ID. Closing stops the timer and clears the interface, so no handler calls it
 * afterwards.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using System.ComponentModel;
using System.Windows.Forms;

using log4net;

namespace PdbSyncClientLib
{
    internal class ClientParentForm : System.Windows.Forms.Form
    {
        // Private class fields

        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Cleared when the window closes; every handler tests it for null before use, which turns
        /// late ticks and activation messages into no-ops.
        /// </summary>
        IBaseIPC m_OperationInterface;
        Guid m_OperationID;
        /// <summary>
        /// Created in the Load handler, not the constructor, so IsComplete is first polled only
        /// after the form starts loading.
        /// </summary>
        System.Windows.Forms.Timer m_Timer;
        System.ComponentModel.IContainer components;
        System.Windows.Forms.Label label1;

        // Public Constructor

        public ClientParentForm(IBaseIPC operationInterface, Guid operationID)
        {
            InitializeComponent();

            // Stored after InitializeComponent; nothing there uses the interface, and the timer
            // that does is only created on Load.
            m_OperationInterface = operationInterface;
            m_OperationID = operationID;
        }

        // Event Handlers

        private void ClientParentForm_Load(object sender, System.EventArgs e)
        {
            m_Timer = new System.Windows.Forms.Timer();
            m_Timer.Interval = 250; // 1/4 second
            m_Timer.Tick += Timer_Tick;
            m_Timer.Start();

            log.Info("ClientParentForm_Load - timer started");
        }

        private void Timer_Tick(object sender, System.EventArgs e)
        {
            if (m_OperationInterface != null)
            {
                // A Forms timer ticks on the UI thread, so this call must return its answer before
                // the tick, and the form, can move on.
                bool bComplete = m_OperationInterface.IsComplete(m_OperationID);
                if (bComplete)
                {
                    log.Info("ClientParentForm_Load - operation complete; closing form");
                    // Close raises FormClosed, whose handler stops the timer, so this is the last
                    // poll.
                    this.Close();
                }
            }
        }

        private void ClientParentForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            m_Timer.Stop();
            m_OperationInterface = null;
        }

        private void ClientParentForm_Activated(object sender, System.EventArgs e)
        {
            if (m_OperationInterface != null)
            {
                Trace.WriteLine("Activating server window due to client window activated");

                m_OperationInterface.Activate(m_OperationID);
            }
        }

        // Overrides

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            switch (m.Msg)
            {
                // WM_ACTIVATEAPP covers switching in from another application, which Activated
                // alone may miss. A zero WParam means the application is being deactivated.
                case Win32.WM_ACTIVATEAPP:
                    if ((m_OperationInterface != null) && (m.WParam != IntPtr.Zero))
                    {
                        Trace.WriteLine("Activating server window due to WM_ACTIVATEAPP");
                        m_OperationInterface.Activate(m_OperationID);
                    }
                    break;
            }

            // Passed on after the check in every case so the form's default message handling still
            // runs.
            base.WndProc(ref m);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Private methods

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(128, 34);
            this.label1.TabIndex = 0;
            this.label1.Text = "Processing...";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ClientParentForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(152, 52);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "ClientParentForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ClientParent";
            this.Load += new System.EventHandler(ClientParentForm_Load);
            this.Activated += new System.EventHandler(ClientParentForm_Activated);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ClientParentForm_FormClosed);
            this.ResumeLayout(false);

        }
    }

    /// <summary>
    /// WPF counterpart of ClientParentForm with the same polling and activation forwarding; its
    /// content is built in code as a StackPanel holding one TextBlock with 10 units of padding.
    /// </summary>
    internal class ClientParentWPF : System.Windows.Window
    {
        IBaseIPC m_OperationInterface;
        Guid m_OperationID;
        System.Windows.Threading.DispatcherTimer m_Timer;

        public ClientParentWPF(IBaseIPC operationInterface, Guid operationID)
        {
            InitializeComponent();

            m_OperationInterface = operationInterface;
            m_OperationID = operationID;
        }

        private void InitializeComponent()
        {
            // 
            // ClientParentWPF
            // 
            this.ResizeMode = System.Windows.ResizeMode.NoResize;
            this.ShowInTaskbar = false;
            this.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            this.WindowStyle = System.Windows.WindowStyle.None;
            this.Loaded += Window_Loaded;
            this.Closed += Window_Closed;
            this.Activated += Window_Activated;

            System.Windows.Controls.StackPanel stackPanel = new System.Windows.Controls.StackPanel();

            System.Windows.Controls.TextBlock label = new System.Windows.Controls.TextBlock();
            label.Text = "Processing...";
            label.Padding = new Thickness(10);

            ((System.Windows.Markup.IAddChild)stackPanel).AddChild(label);
            ((System.Windows.Markup.IAddChild)this).AddChild(stackPanel);
        }

        // Event handlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            m_Timer = new System.Windows.Threading.DispatcherTimer();
            // Same 250 ms period as the Forms version; a DispatcherTimer also ticks on the
            // window's own thread.
            m_Timer.Interval = System.TimeSpan.FromMilliseconds(250);
            m_Timer.Tick += Timer_Tick;
            m_Timer.Start();
        }

        private void Timer_Tick(object sender, System.EventArgs e)
        {
            if (m_OperationInterface != null)
            {
                bool bComplete = m_OperationInterface.IsComplete(m_OperationID);
                if (bComplete)
                {
                    this.Close();
                }
            }
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            m_Timer.Stop();
            m_OperationInterface = null;
        }

        private void Window_Activated(object sender, System.EventArgs e)
        {
            if (m_OperationInterface != null)
            {
                Trace.WriteLine("Activating server window due to client window activated");

                m_OperationInterface.Activate(m_OperationID);
            }
        }

        // Overrides

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The HwndSource exists only once the window handle is created, so the hook is added
            // here instead of in the constructor.
            base.OnSourceInitialized(e);
            (PresentationSource.FromVisual(this) as HwndSource).AddHook(new HwndSourceHook(WndProc));
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case Win32.WM_ACTIVATEAPP:
                    if ((m_OperationInterface != null) && (wParam != IntPtr.Zero))
                    {
                        Trace.WriteLine("Activating server window due to WM_ACTIVATEAPP");
                        m_OperationInterface.Activate(m_OperationID);
                    }
                    break;
            }
 
            // Returns zero and leaves handled false, so WPF still processes every message,
            // WM_ACTIVATEAPP included, after this hook sees it.
            return IntPtr.Zero;
        }

    }
}
