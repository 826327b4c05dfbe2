/*
 * Prints the general help text: a usage line, a two-column table of each listed command's name and
 * description, the global /password, /logfile and /emailresult options, and a pointer to
 * per-command help. It writes only through CommandLineDispatcher.PrepareItem and always returns
 * OK. Names and descriptions are read from the command classes' own fields, so the wording stays
 * in step with them, but a new command appears here only once a row is added for it.
 */
using System;
using AirExplorer.Resolver;

namespace AirExplorer.Structs
{
	class HelpCommand
	{
		public static CloudClient.CmdLine.CmdError InstantiateItem ()
		{

			CommandLineDispatcher.PrepareItem (AppInfo.GetProductName() + " command line client help.");
			CommandLineDispatcher.PrepareItem ("");
			// The program id gets "Cmd" appended, so the executable name shown is the id followed
			// by Cmd.
			CommandLineDispatcher.PrepareItem ("Usage: " + AppInfo.GetProgramId() + "Cmd <command> [parameters] /password=<password>");
			CommandLineDispatcher.PrepareItem ("");
			CommandLineDispatcher.PrepareItem ("Available commands:");
			// Each row is a name and description pair, printed in the order added rather than
			// sorted.
			System.Collections.Generic.List<string[]> rows = new System.Collections.Generic.List<string[]> ();

			rows.Add (new string[] { AirExplorer.Resolver.AccountsCommand.Name, AirExplorer.Resolver.AccountsCommand.Description });

			rows.Add (new string[] { AirExplorer.Listeners.CopyCommand.Name, AirExplorer.Listeners.CopyCommand.Description });
			
			rows.Add (new string[] { Renci.Schemes.DeleteCommand.Name, Renci.Schemes.DeleteCommand.Description });
			
			rows.Add (new string[] { Renci.Common.DirectoryCommand.Name, Renci.Common.DirectoryCommand.Description });
			
			rows.Add (new string[] { AirExplorer.Listeners.DownloadCommand.Name, AirExplorer.Listeners.DownloadCommand.Description });
		
			rows.Add (new string[] { AirExplorer.Licensing.InterceptorTokenLicense.Name, AirExplorer.Licensing.InterceptorTokenLicense.Description });
						
			rows.Add (new string[] { AirExplorer.Composer.MoveCommand.Name, AirExplorer.Composer.MoveCommand.Description });
						
			rows.Add (new string[] { AirExplorer.Structs.QuotaCommand.Name, AirExplorer.Structs.QuotaCommand.Description });
			
			rows.Add (new string[] { AirExplorer.Annotations.RenameCommand.Name, AirExplorer.Annotations.RenameCommand.Description });
									
			// The two sync entries read CommandName rather than Name from their classes.
			rows.Add (new string[] { SyncRunner.SavedSyncRunner.CommandName, SyncRunner.SavedSyncRunner.Description });
			
			rows.Add (new string[] { CloudSyncCli.SyncCommand.CommandName, CloudSyncCli.SyncCommand.Description });
			
			rows.Add (new string[] { Renci.Schemes.TransferCommand.Name, Renci.Schemes.TransferCommand.Description });
			
			rows.Add (new string[] { AirExplorer.Serialization.UploadCommand.Name, AirExplorer.Serialization.UploadCommand.Description });
			
			rows.Add (new string[] { AirExplorer.Services.ZipUploadCommand.Name, AirExplorer.Services.ZipUploadCommand.Description });
			
			
			// RevertSpecification turns all rows into one formatted block, called with the same
			// second argument that the dir listing uses.
			CommandLineDispatcher.PrepareItem (CommandLineDispatcher.RevertSpecification (rows, 1));
			CommandLineDispatcher.PrepareItem ("");
			CommandLineDispatcher.PrepareItem ("/password=<password>\tPassword for the command line configured in the " + AppInfo.GetProductName() + " preferences.");
			CommandLineDispatcher.PrepareItem ("");
			// Inside this C# literal, the doubled backslashes and escaped quotes print as single
			// backslashes and plain quotes in the example path.
			CommandLineDispatcher.PrepareItem ("/logfile=<logFileName>\tWrite the log lines to a file. It can include the macros {DATE} or {DATETIME} or {DATETIMESECONDS} to include the current date (and time) in the log file name, for example: /logfile=\"C:\\MyLogFolder\\MyLogFile-{DATE}.txt\"");
			CommandLineDispatcher.PrepareItem ("");
			CommandLineDispatcher.PrepareItem ("/emailresult\tSends an email with the result of the operation");
			CommandLineDispatcher.PrepareItem ("");
			
			// Exit code description
			CommandLineDispatcher.PrepareItem ("The command exit codes are listed in www.cloudfiles.example/help ");
			CommandLineDispatcher.PrepareItem ("");

			// The commands shown print their own usage when their required arguments are empty,
			// which is what this line points the user to.
			CommandLineDispatcher.PrepareItem ("Type " + AppInfo.GetProgramId() + "Cmd <command> to get more help about each command specific parameters.");
			return CloudClient.CmdLine.CmdError.OK;

		}
	}
}
