using System.Drawing;
using System.IO;

namespace aquaAgentPowerShell.Properties
{
	/// <summary>
	/// The agent's resources. agentShell.ico is a plain placeholder until the agent's icon art is added.
	/// </summary>
	internal static class Resources
	{
		internal static Icon agentShellIco
		{
			get
			{
				using ( Stream _stream = typeof( Resources ).Assembly.GetManifestResourceStream( "agentShell.ico" ) )
				{
					return new Icon( _stream );
				}
			}
		}
	}
}
