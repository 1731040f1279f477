using System;
using System.Configuration;
using System.Globalization;
using log4net;

namespace aqua.ProcessEngine.PowerShell.AgentLogic
{
	/// <summary>
	/// The agent's settings, read from the appSettings of its App.config
	/// </summary>
	public static class AgentConfiguration
	{
		private const string		_Title = "aqua power shell agent";

		private static readonly ILog _Log = LogManager.GetLogger( typeof( AgentConfiguration ) );

		public static string AgentCode				{ get { return Setting( "AgentCode" ); } }

		/// <summary>
		/// Where the server's web service is; for the stand-in of the server, its folder
		/// </summary>
		public static string WebServiceUrl			{ get { return Setting( "WebServiceUrl" ); } }

		/// <summary>
		/// Each execution runs in a folder of its own below this one
		/// </summary>
		public static string WorkDir				{ get { return Setting( "WorkDir" ); } }

		/// <summary>
		/// Older work folders are deleted; zero keeps them all
		/// </summary>
		public static TimeSpan MaxWorkDirAge		{ get { return Duration( "MaxWorkDirAge" ); } }
		public static TimeSpan KeepAliveInterval	{ get { return Duration( "KeepAliveInterval" ); } }
		public static TimeSpan PollInterval			{ get { return Duration( "PollInterval" ); } }
		public static string PowerShellExecutable	{ get { return Setting( "PowerShellExecutable" ); } }

		/// <summary>
		/// Whether an execution paused at shutdown runs again at the next start
		/// </summary>
		public static bool ResumeExecutionOnStart
		{
			get
			{
				bool _resume;
				return bool.TryParse( Setting( "ResumeExecutionOnStart" ), out _resume ) && _resume;
			}
		}

		/// <summary>
		/// How many lines the window's execution list keeps; 100 when not set
		/// </summary>
		public static int MaxGUILogEntries
		{
			get
			{
				int _max;
				return int.TryParse( Setting( "MaxGUILogEntries" ), out _max ) ? _max : 100;
			}
		}

		public static string WindowTitle
		{
			get { return String.IsNullOrEmpty( AgentCode ) ? _Title : _Title + " - " + AgentCode; }
		}

		/// <summary>
		/// Logs each missing or invalid setting at Error; false if there is any
		/// </summary>
		public static bool CheckConfigurationIsOK()
		{
			bool _ok = true;
			foreach ( string _key in new[] { "AgentCode", "WebServiceUrl", "WorkDir", "PowerShellExecutable" } )
			{
				if ( String.IsNullOrWhiteSpace( Setting( _key ) ) )
				{
					_ok = Problem( "Setting {0} is missing.", _key );
				}
			}
			foreach ( string _key in new[] { "MaxWorkDirAge", "KeepAliveInterval", "PollInterval" } )
			{
				TimeSpan _duration;
				if ( !TimeSpan.TryParse( Setting( _key ), CultureInfo.InvariantCulture, out _duration )
					|| _duration < TimeSpan.Zero || ( _duration == TimeSpan.Zero && _key != "MaxWorkDirAge" ) )
				{
					_ok = Problem( "Setting {0} is not a valid duration: \"{1}\".", _key, Setting( _key ) );
				}
			}
			int _max;
			if ( Setting( "MaxGUILogEntries" ) != null && ( !int.TryParse( Setting( "MaxGUILogEntries" ), out _max ) || _max < 1 ) )
			{
				_ok = Problem( "Setting MaxGUILogEntries is not a positive number: \"{0}\".", Setting( "MaxGUILogEntries" ) );
			}
			bool _resume;
			if ( Setting( "ResumeExecutionOnStart" ) != null && !bool.TryParse( Setting( "ResumeExecutionOnStart" ), out _resume ) )
			{
				_ok = Problem( "Setting ResumeExecutionOnStart is not true or false: \"{0}\".", Setting( "ResumeExecutionOnStart" ) );
			}
			return _ok;
		}

		private static bool Problem( string _format, params object[] _args )
		{
			_Log.ErrorFormat( _format, _args );
			return false;
		}

		private static string Setting( string _key )
		{
			return ConfigurationManager.AppSettings[ _key ];
		}

		private static TimeSpan Duration( string _key )
		{
			return TimeSpan.Parse( Setting( _key ), CultureInfo.InvariantCulture );
		}
	}
}
