/*
 * Runs the update check and writes its outcome through outputCallback. When the server reports a
 * newer version, it opens UpdateDetected as a modal child of owner, filled from the response.
 */
using System.Windows;
using Project.Client.Connection;
using static Project.Client.Connection.UpdateConnection;
using static CyroRix.Net.Connection_PHP;

namespace Project.Client.WPF {
	public class VersionCheckWPF {
		public static void CheckForUpdates( WWWOutputHandler outputCallback, Window owner ) {
			VersionCheck.CheckForUpdates( delegate( UpdateResponseArgs a ) {
				if ( !a.Success ) {
					outputCallback( string.Format( "Failed checking for updates: {0}", a.Error ) );
					return;
				}

				// When the client is up to date, the local VersionConst is printed instead of the
				// server's value.
				outputCallback( string.Format( "Server Version: {0}", a.Outdated ? a.ServerVersion : ProjectClient.VersionConst ) );

				if ( a.Outdated ) {
					// Queued on the owner's dispatcher because the new window takes owner as its
					// Owner, which needs the owner's thread.
					owner.Dispatcher.BeginInvoke( new System.Action( () => {
						var window = new UpdateDetected() {
							Owner = owner,
							Changelog = a.Changelog,
							UpdateURL = a.UpdateUrl,
							UpdateVersion = a.ServerVersion
						};
						window.ShowDialog();
					} ) );
				}
			}, outputCallback );
		}
	}
}
