using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.OptiToolsStudio
{
	/// <summary>
	/// Interaction logic for SetupFireWall.xaml
	/// </summary>
	public partial class SetupFireWall
	{
		/// <summary>
		/// Win32 error raised by Process.Start when the user declines the UAC elevation prompt for
		/// a runas launch.
		/// </summary>
		const int ErrorCancelled = 1223; //The operation was canceled by the user. (If UAC prompt is cancelled)

		/// <summary>
		/// Constructor - performs window initialisation only.
		/// </summary>
		public SetupFireWall()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Configure Event Handler - adds the firewall rules for the application and closes the window.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ConfigureButton_Click(object sender, RoutedEventArgs e)
		{
			Assembly currentAssembly = Assembly.GetExecutingAssembly();
			var assemblyName = currentAssembly.GetName().Name;
			var assemblyPath = Path.GetDirectoryName(currentAssembly.Location);
			// The ".exe" suffix is added in the rule text, so this path assumes the executable is
			// named after the assembly.
			if (assemblyPath != null) assemblyPath += "\\" + assemblyName;

			// Separate rules per profile (domain, public, private) each restrict inbound traffic
			// for the program to the local subnet.
			var udpRule =
				string.Format(
					"advfirewall firewall add rule name = \"" + assemblyName + "_domain\" dir =in action = allow program = \"{0}.exe\" enable = yes remoteip = localsubnet profile = domain",
					assemblyPath);

			//Build the process information
			var firewallPuDomain = new ProcessStartInfo("netsh", udpRule)
			{
				RedirectStandardOutput = false,
				UseShellExecute = true,
				CreateNoWindow = true
			};

			var firewallPuRule =
				string.Format(
					"advfirewall firewall add rule name = \"" + assemblyName + "_public\" dir =in action = allow program = \"{0}.exe\" enable = yes remoteip = localsubnet profile = public",
					assemblyPath);

			//Build the process information
			var firewallPuProcessInfo = new ProcessStartInfo("netsh", firewallPuRule)
			{
				RedirectStandardOutput = false,
				UseShellExecute = true,
				CreateNoWindow = true
			};

			var firewallPvRule =
				string.Format(
					"advfirewall firewall add rule name = \"" + assemblyName + "_private\" dir =in action = allow program = \"{0}.exe\" enable = yes remoteip = localsubnet profile = private",
					assemblyPath);

			//Build the process information
			var firewallPvProcessInfo = new ProcessStartInfo("netsh", firewallPvRule)
			{
				RedirectStandardOutput = false,
				UseShellExecute = true,
				CreateNoWindow = true
			};

			// The TFTP rules name no port, so they allow UDP in or out on any port for the
			// program.
			var udpTftpRuleIn =
				string.Format("advfirewall firewall add rule name=\"" + assemblyName + "_TFTPIn\" dir=in action=allow protocol=UDP program=\"{0}.exe\" ", assemblyPath);

			//Build the process information
			var firewallTftpInProcessInfo = new ProcessStartInfo("netsh", udpTftpRuleIn)
			{
				RedirectStandardOutput = false,
				UseShellExecute = true,
				CreateNoWindow = true
			};

			var udpTftpRuleOut =
				string.Format("advfirewall firewall add rule name=\"" + assemblyName + "_TFTPOut\" dir=out action=allow protocol=UDP program=\"{0}.exe\" ", assemblyPath);

			//Build the process information
			var firewallTftpOutProcessInfo = new ProcessStartInfo("netsh", udpTftpRuleOut)
			{
				RedirectStandardOutput = false,
				UseShellExecute = true,
				CreateNoWindow = true
			};

			// Major version 6 and above have UAC, so netsh must be started elevated with the runas
			// verb; runas requires UseShellExecute = true.
			if (Environment.OSVersion.Version.Major >= 6) // Windows Vista or higher
			{
				firewallPuDomain.Verb = "runas";
				firewallPuProcessInfo.Verb = "runas";
				firewallPvProcessInfo.Verb = "runas";
				firewallTftpInProcessInfo.Verb = "runas";
				firewallTftpOutProcessInfo.Verb = "runas";
			}

			try
			{
				var assemblyLocation = Assembly.GetExecutingAssembly().Location;

				if (assemblyLocation != null)
					Directory.SetCurrentDirectory(Path.GetDirectoryName(assemblyLocation) ?? throw new InvalidOperationException());

				// Each Start raises its own elevation prompt; cancelling one aborts the rest,
				// leaving the earlier rules already added.
				Process.Start(firewallPuDomain);
				Process.Start(firewallPuProcessInfo);
				Process.Start(firewallPvProcessInfo);
				Process.Start(firewallTftpInProcessInfo);
				Process.Start(firewallTftpOutProcessInfo);
				// Success is reported once the processes are launched; netsh is not waited on and
				// its exit codes are not checked.
				MainWindow.ShowInformationMessage(Strings.Generic_Success_string);
				Close();
			}
			catch (Win32Exception ex)
			{
				// A cancelled prompt closes nothing and shows no message; other Win32 errors are
				// also swallowed silently.
				if (ex.NativeErrorCode == ErrorCancelled)
					return;
			}
			catch (Exception ex)
			{
				MainWindow.ShowErrorMessage(ex.Message);
			}
		}


		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
