/*
 * Window with a tray icon whose menu item "Izhod" closes the form; closing hides the icon and
 * stops the services. A timer redraws the version label from Globals every second, so values set
 * later show up. On Load the label is drawn, the allowed programs are added and the services are
 * started.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace si.renvilio.next.runner_local
{
    /// <summary>
    /// The tray icon and its window: starts the services, shows the versions and stops the services on exit.
    /// </summary>
    public class TrayForm : Form
    {
        private readonly NotifyIcon _trayIcon;
        private readonly Label _versions = new Label { Dock = DockStyle.Fill, Padding = new Padding(10) };

        public TrayForm()
        {
            Text = "Renvilio Next Desktop";
            ClientSize = new Size(360, 90);
            Controls.Add(_versions);

            _trayIcon = new NotifyIcon
            {
                Icon = SystemIcons.Application,
                Text = "Renvilio Next Desktop",
                ContextMenu = new ContextMenu(new[] { new MenuItem("Izhod", (sender, e) => Close()) }),
                Visible = true
            };

            // A Windows Forms timer ticks on the UI thread, so the handler may set the label
            // directly.
            var refresh = new Timer { Interval = 1000 };
            refresh.Tick += (sender, e) => ShowVersions();
            refresh.Start();

            Load += (sender, e) =>
            {
                ShowVersions();
                Program.AddAllowedPrograms();
                Program.StartServices();
            };
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Hidden first so the icon does not stay in the tray after exit.
            _trayIcon.Visible = false;
            Program.StopServices();
            base.OnFormClosed(e);
        }

        private void ShowVersions()
        {
            _versions.Text = $"Renvilio Next: {Globals.version}{Environment.NewLine}Renvilio: {Globals.renvilio_version}";
        }
    }
}
