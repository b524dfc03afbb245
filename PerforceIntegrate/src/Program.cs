/*
 * Integrates a Perforce branch into a new changelist, auto-resolves it and submits it, from the
 * command line. Main reads flags into static fields, builds a Perforce asset manager from the
 * connection settings, connects it and passes it to PerforceIntegrate. Integrate then creates a
 * changelist, runs integrate, runs resolve and refreshes the changelist. It deletes the changelist
 * if it is empty and submits it otherwise, stopping with false at the first step that fails. A
 * false result ends the process with exit code -1.
 */
using System.Collections.Generic;

using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Main;
using Solvitra.AssetManager.Perforce;

using System;
using System.Linq;

namespace PerforceIntegrate
{
    public class Program
    {
        /// <summary>
        /// Name of the branch spec passed to integrate as -b; ParseArgs refuses null or empty.
        /// </summary>
        private static string branch;
        /// <summary>
        /// Unknown is the sentinel for "not given"; ParseArgs rejects it after the loop, so it is
        /// also refused when passed explicitly.
        /// </summary>
        private static ResolveAction resolveAction = ResolveAction.Unknown;

        /// <summary>
        /// Connection settings; any flag not given leaves its field null, and that null goes to the
        /// factory as is.
        /// </summary>
        private static string p4Port;
        private static string p4Workspace;
        private static string p4User;
        private static string p4Password;
        private static string p4DepotRoot;

        public static void Main(string[] args)
        {
            ParseArgs(args);

            IAssetManager assetManager = AssetManagerFactory.GetInstance(AssetManagerType.Perforce, null, p4Port, p4Workspace, p4User, p4Password, p4DepotRoot);
            assetManager.Connect();

            PerforceIntegrate pi = new PerforceIntegrate(assetManager);
            string changelistNumber;
            // The changelist number is not used here; this overload always submits.
            bool success = pi.Integrate(branch, resolveAction, out changelistNumber);
            // On success Main simply returns; exceptions thrown by ParseArgs are not caught and
            // end the program.
            if (!success)
                Environment.Exit(-1);
        }

        private static void ParseArgs(string[] args)
        {
            // The index moves by one, so a flag's value is visited on the next pass and skipped
            // because it has no leading "-". For "-branch main -resolve AcceptTheirs": index 0
            // sets branch, 1 is skipped, 2 sets the action, 3 is skipped.
            int arg = 0;
            while (arg < args.Length)
            {
                if (!args[arg].StartsWith("-"))
                {
                    // Not an arg.
                }
                else
                {
                    // Any flag, known or not, in last position has no value, so usage is printed
                    // and parsing stops.
                    if (arg + 1 == args.Length)
                    {
                        Help();
                        throw new Exception("Invalid args");
                    }

                    // Unrecognised flags match no case and are ignored; a repeated flag overwrites
                    // the earlier value.
                    switch (args[arg])
                    {
                        case "-branch":
                            branch = args[arg + 1];
                            break;

                        case "-resolve":
                            // Parsing ignores case, so "accepttheirs" and "AcceptTheirs" are
                            // both accepted.
                            if (!Enum.TryParse<ResolveAction>(args[arg + 1], true, out resolveAction))
                            {
                                Help();
                                throw new Exception("Failed to parse resolve action: " + args[arg + 1]);
                            }
                            break;

                        // Run command options
                        case "-p4host":
                            p4Port = args[arg + 1];
                            break;

                        case "-p4client":
                            p4Workspace = args[arg + 1];
                            break;

                        case "-p4user":
                            p4User = args[arg + 1];
                            break;

                        case "-p4passwd":
                            p4Password = args[arg + 1];
                            break;

                        case "-p4depotroot":
                            p4DepotRoot = args[arg + 1];
                            break;
                    }
                }

                ++arg;
            }

            // The required values are checked after the loop, so flags may come in any order.
            if (String.IsNullOrEmpty(branch))
                throw new ArgumentException("Branch required");

            if (resolveAction == ResolveAction.Unknown)
                throw new ArgumentException("Resolve action required");
        }

        private static void Help()
        {
            Console.WriteLine("Usage: perforceintegrate.exe -branch <branch> -resolve <resolve action>");
        }
    }

    public class PerforceIntegrate
    {
        private readonly IAssetManager assetManager;

        private const string ChangeListDescription = "Integrating branch ";

        public PerforceIntegrate(IAssetManager assetManager)
        {
            if (null == assetManager) throw new ArgumentNullException("assetManager");

            this.assetManager = assetManager;
        }

        /// <summary>
        /// changeListNumber stays null on every false return, and also when an empty changelist is
        /// deleted, in which case the result of Delete is returned.
        /// </summary>
        public bool Integrate(string branch, ResolveAction resolveAction, bool submitChangelist, out string changeListNumber)
        {
            changeListNumber = null;

            // Create a changelist for this operation.
            IChangeList changeList = CreateChangeList(branch);
            if (null == changeList)
                return false;

            // Integrate
            if (!Integrate(changeList, branch))
                return false;

            // Resolve
            if (!Resolve(changeList, resolveAction))
                return false;

            // Parse any unaccepted integrations
            changeList.Refresh();

            // Refresh reloads the changelist after resolving; no assets means integrate opened
            // nothing.
            if (!changeList.Assets.Any())
            {
                return changeList.Delete();
            }
            
            // Submit
            if (submitChangelist)
            {
                // With submitChangelist false the changelist stays pending and its number is still
                // returned.
                if (!changeList.Submit())
                    return false;
            }

            changeListNumber = changeList.NumberAsString;
            return true;
        }

        public bool Integrate(string branch, ResolveAction resolveAction, out string changeListNumber)
        {
            // Passes true for submitChangelist, so callers of this overload always submit.
            return Integrate(branch, resolveAction, true, out changeListNumber);
        }

        private IChangeList CreateChangeList(string branch)
        {
            // For branch "main" the description is "Integrating branch main".
            return assetManager.CreateChangeList(ChangeListDescription + branch);
        }

        private bool Integrate(IChangeList changeList, string branch)
        {
            // For changelist 1234 and branch "main" the arguments are "-c1234", "-bmain" and "-d".
            List<String> parameters = new List<string>
            {
                "-c" + changeList.NumberAsString,
                "-b" + branch, 
                "-d"
            };
            P4RunCmdRequest integrateCmd = new P4RunCmdRequest("integrate", parameters);
            assetManager.RequestHandler.ActionRequest(integrateCmd);

            // Errors are read from the request after ActionRequest runs; they are printed and
            // reported as false, not thrown.
            if (integrateCmd.HasErrors())
            {
                Console.WriteLine("Failed to integrate: " + integrateCmd.FormattedErrors);
                return false;
            }

            return true;
        }

        private bool Resolve(IChangeList changeList, ResolveAction resolveAction)
        {
            // Build resolver requests.
            string resolveLetter;
            // Maps the action to the suffix of resolve's -a flag; AcceptTheirs with changelist
            // 1234 gives "-c1234 -at".
            switch (resolveAction)
            {
                case ResolveAction.AcceptMerged:
                    // Perforce's -am accepts the merged file only where it has no conflicts; a
                    // conflicting file stays unresolved, so the submit fails.
                    resolveLetter = "m";
                    break;

                case ResolveAction.AcceptTheirs:
                    resolveLetter = "t";
                    break;

                case ResolveAction.AcceptYours:
                    resolveLetter = "y";
                    break;

                // Every other value, Unknown included, fails the resolve step.
                default:
                    Console.WriteLine("Resolve action not supported in auto-resolve: " + resolveAction.ToString());
                    return false;
            }

            List<String> parameters = new List<string>();
            // The -c argument limits resolve to files opened in this changelist.
            parameters.Add("-c" + changeList.NumberAsString);
            parameters.Add("-a" + resolveLetter);

            P4RunCmdRequest resolveCmd = new P4RunCmdRequest("resolve", parameters);
            assetManager.RequestHandler.ActionRequest(resolveCmd);

            if (resolveCmd.HasErrors())
            {
                Console.WriteLine("Failed to integrate: " + resolveCmd.FormattedErrors);
                return false;
            }

            return true;
        }
    }
}
