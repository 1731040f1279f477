using System;
using System.IO;
using System.Windows.Forms;
using aqua.ProcessEngine.PowerShell.AgentLogic;
using log4net.Config;

namespace aqua.ProcessEngine.PowerShell.Agent.Gui
{
	public static class Program
	{
		[STAThread]
		public static void Main()
		{
			// Relative paths in App.config, log4net's among them, are taken from the agent's folder
			Directory.SetCurrentDirectory( AppDomain.CurrentDomain.BaseDirectory );
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault( false );
			Application.Run( Start() );
		}

		/// <summary>
		/// Configures log4net from App.config and creates the main form, whose Load starts the workers with
		/// its AddLog: by then the window's controls exist, so that AddLog always hands their updates to the
		/// window's thread
		/// </summary>
		public static PowerShellAgentMainForm Start()
		{
			XmlConfigurator.Configure();
			PowerShellAgentMainForm _form = new PowerShellAgentMainForm();
			_form.Load += delegate { AgentLogicController.StartWorkerThreads( _form.AddLog ); };
			return _form;
		}
	}
}
