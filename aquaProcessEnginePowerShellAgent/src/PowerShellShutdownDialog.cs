/*
 * Shows a modal, topmost wait message while the agent's worker threads stop. Once shown, it starts
 * a thread that calls ShutDownWorkerThreads with the chosen AbortType. That thread then closes the
 * form on the UI thread, which returns the caller's ShowDialog.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using aqua.ProcessEngine.PowerShell.AgentLogic;
using aquaAgentPowerShell.Properties;

namespace aqua.ProcessEngine.PowerShell.Agent.Gui
{

	public class PowerShellShutdownDialog : Form
	{

		/// <summary>
		/// Created in PowerShellShutdownDialog_Shown.
		/// </summary>
		Thread				_ShutDownThread = null;
		AbortType			_AbortType;


		public PowerShellShutdownDialog( AbortType _abortType )
		{
			_AbortType = _abortType;
			InitializeComponent();
			Icon	   = Resources.agentShellIco;
		}

		public delegate void CloseFormCallback();


		private void PowerShellShutdownDialog_Shown( object sender, EventArgs e )
		{
			// Started on Shown rather than in the constructor, so the handle that Invoke needs
			// exists and the message is visible during the wait.
			_ShutDownThread = new Thread( new ThreadStart( ShutDown ) );
			_ShutDownThread.Start();
		}

		private void ShutDown()
		{
			AgentLogicController.ShutDownWorkerThreads( _AbortType );
			// Close must run on the UI thread; Invoke blocks this thread until it has.
			Invoke( new CloseFormCallback( CloseForm ) );
		}

		private void CloseForm()
		{
			Close();
		}
		#region Windows Form Designer generated code

		System.ComponentModel.IContainer components;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}



		Label _ShutDownMessageLabel;

		private void InitializeComponent()
		{
			this._ShutDownMessageLabel		= new System.Windows.Forms.Label();
			this.SuspendLayout();
					// 
					// _ShutDownMessageLabel
					// 
			this._ShutDownMessageLabel.Dock		= System.Windows.Forms.DockStyle.Fill;
			this._ShutDownMessageLabel.Location = new System.Drawing.Point( 0, 0 );
			this._ShutDownMessageLabel.Name		= "_ShutDownMessageLabel";
			this._ShutDownMessageLabel.Size		= new System.Drawing.Size( 279, 35 );
			this._ShutDownMessageLabel.TabIndex = 0;
			this._ShutDownMessageLabel.Text		= "Please wait while running processes are shut down...";
			this._ShutDownMessageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
					// 
					// PowerShellShutdownDialog
					// 
			this.AutoScaleDimensions			= new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode					= System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize						= new System.Drawing.Size( 279, 35 );
			this.ControlBox						= false;
			this.Controls.Add( this._ShutDownMessageLabel );
			this.MaximizeBox					= false;
			this.MinimizeBox					= false;
			this.Name							= "PowerShellShutdownDialog";
			this.Text							= "Agent Shutdown";
			this.TopMost						= true;
			this.Shown += new System.EventHandler( this.PowerShellShutdownDialog_Shown );
			this.ResumeLayout( false );
		}
		#endregion
	}
}
