/*
 * Asks, as a modal dialog, how to close the agent while an execution runs. The resume, abort and
 * wait buttons each store an AbortType in abortType and return DialogResult.OK. Cancel returns
 * DialogResult.Cancel and leaves abortType at its default. The caller reads abortType only after
 * an OK result.
 */
using aqua.ProcessEngine.PowerShell.AgentLogic;
using System;
using System.Windows.Forms;

namespace aqua.ProcessEngine.PowerShell.Agent.Gui
{

	public class PowerShellCloseConfirmationDialog : Form
	{
		/// <summary>
		/// Meaningful only when ShowDialog returned DialogResult.OK.
		/// </summary>
		public AbortType abortType;

		private System.ComponentModel.IContainer	components;
		private Label					label1;
		private Button					btn_cancel;
		private Button					btn_wait;
		private Button					btn_abort;
		private Button					btn_resume;

		/// <summary>
		/// Class constructor
		/// </summary>
		public PowerShellCloseConfirmationDialog( bool _btnResumeVisible = false )
		{
			InitializeComponent();
			// The resume button is always shown but can be clicked only when the argument is true.
			btn_resume.Enabled = _btnResumeVisible;
		}
		/// <summary>
		/// Cancel closing agent 
		/// </summary>
		private void btn_cancel_Click( object sender, EventArgs e )
		{
			// Setting DialogResult on a modal form ends ShowDialog; Close then closes the form.
			DialogResult = DialogResult.Cancel;
			Close();
		}
		/// <summary>
		/// Exit after pausing current execution and set it to resume when next startup is completed
		/// </summary>
		private void btn_resume_Click( object sender, EventArgs e )
		{
			// PauseThenAdd pairs with the caller's ResumeExecutionOnStart setting.
			abortType = AbortType.PauseThenAdd;
			DialogResult = DialogResult.OK;
			Close();
		}
		/// <summary>
		/// Abort current execution and continue closing agent 
		/// </summary>
		private void btn_abort_Click( object sender, EventArgs e )
		{
			abortType = AbortType.Abort;
			DialogResult = DialogResult.OK;
			Close();
		}
		/// <summary>
		/// Close agent after waiting for current execution to complete
		/// </summary>
		private void btn_wait_Click( object sender, EventArgs e )
		{
			abortType = AbortType.Wait;
			DialogResult = DialogResult.OK;
			Close();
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
		/// ControlBox is false, so the title bar has no close button and the dialog is answered
		/// through its buttons.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1					= new System.Windows.Forms.Label();
			this.btn_cancel				= new System.Windows.Forms.Button();
			this.btn_wait				= new System.Windows.Forms.Button();
			this.btn_abort				= new System.Windows.Forms.Button();
			this.btn_resume				= new System.Windows.Forms.Button();
			this.SuspendLayout();
					// 
					// label1
					// 
			this.label1.Dock			= System.Windows.Forms.DockStyle.Top;
			this.label1.Location		= new System.Drawing.Point( 0, 0 );
			this.label1.Name			= "label1";
			this.label1.Size			= new System.Drawing.Size( 502, 27 );
			this.label1.TabIndex		= 0;
			this.label1.Text			= "There is a running test execution. What do you want to do?";
			this.label1.TextAlign		= System.Drawing.ContentAlignment.MiddleCenter;
					// 
					// btn_cancel
					// 
			this.btn_cancel.Location	= new System.Drawing.Point( 416, 30 );
			this.btn_cancel.Name		= "btn_cancel";
			this.btn_cancel.Size		= new System.Drawing.Size( 75, 23 );
			this.btn_cancel.TabIndex	= 1;
			this.btn_cancel.Text		= "cancel";
			this.btn_cancel.UseVisualStyleBackColor = true;
			this.btn_cancel.Click += new System.EventHandler( this.btn_cancel_Click );
					// 
					// btn_wait
					// 
			this.btn_wait.Location		= new System.Drawing.Point( 295, 30 );
			this.btn_wait.Name			= "btn_wait";
			this.btn_wait.Size			= new System.Drawing.Size( 115, 23 );
			this.btn_wait.TabIndex		= 2;
			this.btn_wait.Text			= "wait for termination";
			this.btn_wait.UseVisualStyleBackColor = true;
			this.btn_wait.Click += new System.EventHandler( this.btn_wait_Click );
					// 
					// btn_abort
					// 
			this.btn_abort.Location		= new System.Drawing.Point( 188, 30 );
			this.btn_abort.Name			= "btn_abort";
			this.btn_abort.Size			= new System.Drawing.Size( 101, 23 );
			this.btn_abort.TabIndex		= 3;
			this.btn_abort.Text			= "abort execution";
			this.btn_abort.UseVisualStyleBackColor = true;
			this.btn_abort.Click += new System.EventHandler( this.btn_abort_Click );
					// 
					// btn_resume
					// 
			this.btn_resume.Location	= new System.Drawing.Point( 12, 30 );
			this.btn_resume.Name		= "btn_resume";
			this.btn_resume.Size		= new System.Drawing.Size( 170, 23 );
			this.btn_resume.TabIndex	= 4;
			this.btn_resume.Text		= "resume execution on restart";
			this.btn_resume.UseVisualStyleBackColor = true;
			this.btn_resume.Click += new System.EventHandler( this.btn_resume_Click );
					// 
					// PowerShellCloseConfirmationDialog
					// 
			this.AutoScaleDimensions			= new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode					= System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize						= new System.Drawing.Size( 502, 67 );
			this.ControlBox						= false;
			this.Controls.Add( this.btn_resume );
			this.Controls.Add( this.btn_abort );
			this.Controls.Add( this.btn_wait );
			this.Controls.Add( this.btn_cancel );
			this.Controls.Add( this.label1 );
			this.Name							= "PowerShellCloseConfirmationDialog";
			this.Text							= "Close agent?";
			this.ResumeLayout( false );
		}
		#endregion
	}
}
