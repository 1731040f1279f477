/*
 * Shows the agent's status in a window and tray icon, and runs the agent's shutdown when that
 * window closes. AddLog takes messages from any thread and sends them to the UI thread once the
 * window handle exists: keep-alive messages overwrite a text box, and all other messages go into a
 * list with the newest first and a capped length. Minimizing hides the window, and double-clicking
 * the tray icon restores it. Closing, either from the window or from the tray menu, first asks how
 * to treat a running execution. It then sets _ShuttingDown and waits on the modal shutdown dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using aqua.ProcessEngine.PowerShell.AgentLogic;

namespace aqua.ProcessEngine.PowerShell.Agent.Gui
{

	public class PowerShellAgentMainForm : Form
	{

		/// <summary>
		/// Set by Shutdown and never reset; while it is true, AddLog drops messages and FormClosing
		/// lets the close go through without asking.
		/// </summary>
		private bool								_ShuttingDown = false;
		private System.ComponentModel.IContainer	components;
		private Label					_KeepAliveLabel;
		private Label					_ExecutionLabel;
		private TextBox					_KeepAliveTextBox;
		private ListBox					_ExecutionListBox;
		private NotifyIcon				SystemTrayIcon;
		private ContextMenuStrip		_ContextMenuStrip;
		private ToolStripMenuItem		ToolStripMenuItemShutdown;

		// Logger for this class
		private static readonly ILog _Log = LogManager.GetLogger( typeof( PowerShellAgentMainForm ) );


		public PowerShellAgentMainForm()
		{
			InitializeComponent();
			// If the configuration is bad, the form still builds but shows hints in place of live
			// status.
			if ( AgentConfiguration.CheckConfigurationIsOK() )
			{
				_Log.Info( "aqua power shell agent up and running." );
			}
			else
			{
				_KeepAliveTextBox.Text = "Error in Configuration.";
				_ExecutionListBox.Items.Add( "Check logs for details." );
			}

			Icon					= global::aquaAgentPowerShell.Properties.Resources.agentShellIco;
			SystemTrayIcon.Icon		= global::aquaAgentPowerShell.Properties.Resources.agentShellIco;
			Text = AgentConfiguration.WindowTitle;
		}

		public delegate void UpdateKeepaliveTextCallback( string _keepText );
		public delegate void UpdateExecutionTextCallback( string _execText );


		public void AddLog( string _msg, bool _highlight )
		{
			if ( !_ShuttingDown )
			{
				// Any message containing "Keepalive" in any letter case, such as "keepalive ok",
				// replaces the text box content; every other message goes to the list.
				if ( _msg.IndexOf( "Keepalive", StringComparison.InvariantCultureIgnoreCase ) >= 0 )
				{
					// Invoke needs a window handle and blocks the caller until the UI thread has
					// applied the update; before the handle exists, the control is set directly.
					if ( IsHandleCreated )
					{
						_KeepAliveTextBox.Invoke( new UpdateKeepaliveTextCallback( UpdateKeepaliveText ), new object[] { _msg } );
					}
					else
					{
						UpdateKeepaliveText( _msg );
					}
				}
				else
				{
					if ( IsHandleCreated )
					{
						_ExecutionListBox.Invoke( new UpdateExecutionTextCallback( UpdateExecutionText ), new object[] { _msg } );
					}
					else
					{
						UpdateExecutionText( _msg );
					}
				}
			}
		}


		private void UpdateKeepaliveText( string _keepText )
		{
			_KeepAliveTextBox.Text = DateTime.Now.ToLongTimeString() + ": " + _keepText;
		}

		private void UpdateExecutionText( string _execText )
		{
			// New entries go to index 0 and the loop trims from the bottom, so with a limit of 100
			// and 101 items only the oldest is removed.
			_ExecutionListBox.Items.Insert( 0, DateTime.Now.ToLongTimeString() + ": " + _execText );
			while ( _ExecutionListBox.Items.Count > AgentConfiguration.MaxGUILogEntries )
			{
				_ExecutionListBox.Items.RemoveAt( _ExecutionListBox.Items.Count - 1 );
			}
		}


		private void PowerShellAgentMainForm_FormClosing( object sender, FormClosingEventArgs e )
		{
			if ( !_ShuttingDown )
			{
				// Check if agent is executing and warn user
				if ( PowerShellExecutionWorker.isExecuting() )
				{
					// The resume button is enabled only when ResumeExecutionOnStart is true.
					PowerShellCloseConfirmationDialog _cancelExitApp =
						new PowerShellCloseConfirmationDialog( AgentConfiguration.ResumeExecutionOnStart );

					if ( _cancelExitApp.ShowDialog() == DialogResult.OK )
					{
						Shutdown( _cancelExitApp.abortType );
					}
					else
					{
						// Cancelling keeps the form open, and because _ShuttingDown stays false
						// the next close asks again.
						e.Cancel = true;
						return;
					}
				}
				else
				{
					Shutdown();
				}
			}
		}


		private void Shutdown( AbortType _abortType = AbortType.Wait )
		{
			// Set before the modal dialog so that AddLog calls made while worker threads stop are
			// ignored; ShowDialog returns only after the dialog closes itself.
			_ShuttingDown = true;
			new PowerShellShutdownDialog( _abortType ).ShowDialog();
		}


		private void SystemTrayIcon_DoubleClick( object sender, System.EventArgs e )
		{
			if ( FormWindowState.Minimized == WindowState )
			{
				Show();
				WindowState = FormWindowState.Normal;
			}
			else
			{
				WindowState = FormWindowState.Minimized;
			}
		}


		private void RanorexAgentMainForm_Resize( object sender, System.EventArgs e )
		{
			if ( FormWindowState.Minimized == WindowState )
			{
				// Hiding removes the window from the taskbar, leaving the tray icon as the way
				// back.
				Hide();
			}
		}

		private void ContextMenuStrip_ItemClicked( object sender, ToolStripItemClickedEventArgs e )
		{
			if ( e.ClickedItem == ToolStripMenuItemShutdown )
			{
				// Close goes through PowerShellAgentMainForm_FormClosing, so the tray menu gets
				// the same confirmation.
				Close();
			}
		}

		private void PowerShellAgentMainForm_Load( object sender, EventArgs e )
		{
		}

		#region Windows Form Designer generated code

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

		/// <summary>
		/// The tray icon and context menu are created with components, so Dispose releases them
		/// with the form.
		/// </summary>
		private void InitializeComponent()
		{
			this.components				= new System.ComponentModel.Container();
			this._KeepAliveLabel		= new System.Windows.Forms.Label();
			this._ExecutionLabel		= new System.Windows.Forms.Label();
			this._KeepAliveTextBox		= new System.Windows.Forms.TextBox();
			this._ExecutionListBox		= new System.Windows.Forms.ListBox();
			this.SystemTrayIcon			= new System.Windows.Forms.NotifyIcon( this.components );
			this._ContextMenuStrip		= new System.Windows.Forms.ContextMenuStrip( this.components );
			this.ToolStripMenuItemShutdown = new System.Windows.Forms.ToolStripMenuItem();
			this._ContextMenuStrip.SuspendLayout();
			this.SuspendLayout();
					// 
					// _KeepAliveLabel
					// 
			this._KeepAliveLabel.AutoSize	= true;
			this._KeepAliveLabel.Location	= new System.Drawing.Point( 12, 9 );
			this._KeepAliveLabel.Name		= "_KeepAliveLabel";
			this._KeepAliveLabel.Size		= new System.Drawing.Size( 91, 13 );
			this._KeepAliveLabel.TabIndex	= 0;
			this._KeepAliveLabel.Text		= "Keep alive status:";
					// 
					// _ExecutionLabel
					// 
			this._ExecutionLabel.AutoSize	= true;
			this._ExecutionLabel.Location	= new System.Drawing.Point( 12, 35 );
			this._ExecutionLabel.Name		= "_ExecutionLabel";
			this._ExecutionLabel.Size		= new System.Drawing.Size( 91, 13 );
			this._ExecutionLabel.TabIndex	= 1;
			this._ExecutionLabel.Text		= "Execution  status:";
					// 
					// _KeepAliveTextBox
					// 
			this._KeepAliveTextBox.Anchor	= ( (AnchorStyles)( ( AnchorStyles.Top | AnchorStyles.Left ) | AnchorStyles.Right ) );
			this._KeepAliveTextBox.Enabled	= false;
			this._KeepAliveTextBox.Location = new System.Drawing.Point( 109, 6 );
			this._KeepAliveTextBox.Name		= "_KeepAliveTextBox";
			this._KeepAliveTextBox.Size		= new System.Drawing.Size( 263, 20 );
			this._KeepAliveTextBox.TabIndex	= 2;
					// 
					// _ExecutionListBox
					// 
			this._ExecutionListBox.Anchor	= ( (AnchorStyles)( ( ( AnchorStyles.Top | AnchorStyles.Bottom )
			   | AnchorStyles.Left ) | AnchorStyles.Right ) );
			this._ExecutionListBox.Location = new System.Drawing.Point( 109, 32 );
			this._ExecutionListBox.Name		= "_ExecutionListBox";
			this._ExecutionListBox.Size		= new System.Drawing.Size( 263, 199 );
			this._ExecutionListBox.TabIndex = 3;
					// 
					// SystemTrayIcon
					// 
			this.SystemTrayIcon.ContextMenuStrip = this._ContextMenuStrip;
			this.SystemTrayIcon.Text		 = "aqua power shell agent";
			this.SystemTrayIcon.Visible		 = true;
			this.SystemTrayIcon.DoubleClick += new System.EventHandler( this.SystemTrayIcon_DoubleClick );
					// 
					// _ContextMenuStrip
					// 
			this._ContextMenuStrip.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemShutdown} );
			this._ContextMenuStrip.Name		= "ContextMenuStrip";
			this._ContextMenuStrip.Size		= new System.Drawing.Size( 162, 26 );
			this._ContextMenuStrip.ItemClicked += new ToolStripItemClickedEventHandler( this.ContextMenuStrip_ItemClicked );
					// 
					// ToolStripMenuItemShutdown
					// 
			this.ToolStripMenuItemShutdown.Name	  = "ToolStripMenuItemShutdown";
			this.ToolStripMenuItemShutdown.Size	  = new System.Drawing.Size( 161, 22 );
			this.ToolStripMenuItemShutdown.Text	  = "Shutdown agent";
					// 
					// PowerShellAgentMainForm
					// 
			this.AutoScaleDimensions			= new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode					= System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor						= System.Drawing.Color.White;
			this.ClientSize						= new System.Drawing.Size( 384, 248 );
			this.Controls.Add( this._ExecutionListBox );
			this.Controls.Add( this._KeepAliveTextBox );
			this.Controls.Add( this._ExecutionLabel );
			this.Controls.Add( this._KeepAliveLabel );
			this.MinimumSize					= new System.Drawing.Size( 400, 287 );
			this.Name							= "PowerShellAgentMainForm";
			this.Text							= "aqua power shell agent";
			this.FormClosing += new FormClosingEventHandler( this.PowerShellAgentMainForm_FormClosing );
			this.Load += new System.EventHandler( this.PowerShellAgentMainForm_Load );
			this.Resize += new System.EventHandler( this.RanorexAgentMainForm_Resize );
			this._ContextMenuStrip.ResumeLayout( false );
			this.ResumeLayout( false );
			this.PerformLayout();
		}
        #endregion
	}
}
