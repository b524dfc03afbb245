/*
 * Connects to Perforce and creates pending changelists by running p4 commands through one
 * P4RequestHandler built from the connection settings. Connect runs either "login", with the
 * password as standard input, or "info", and throws on any error. CreateChangeList sends a change
 * spec to "p4 change -i" and reads the new number from the output. It passes the same handler to
 * the P4ChangeList it returns, so later changelist commands use the same global options.
 */
using System;
using System.Text.RegularExpressions;

using Solvitra.AssetManager.Interfaces;

namespace Solvitra.AssetManager.Perforce
{
    /// <summary>
    /// Loaded by AssetManagerFactory from Solvitra.AssetManager.Perforce64.dll and created through
    /// this constructor.
    /// </summary>
    public class P4AssetManager : IAssetManager
    {
        /// <summary>
        /// Without the Multiline option, ^ matches only at the start of the joined output, so
        /// "Change N created" must be the first output line.
        /// </summary>
        private static readonly Regex ChangeCreated = new Regex(@"^Change (\d+) created");

        private readonly P4RequestHandler requestHandler;
        private readonly string workspace;
        private readonly string username;
        private readonly string password;
        private readonly bool useLogin;

        public P4AssetManager(string host, string port, string workspace, string username, string password, string depotRoot, bool useLogin, ILogger logger, string description)
        {
            requestHandler = new P4RequestHandler(host, port, workspace, username);
            this.workspace = workspace;
            this.username = username;
            this.password = password;
            this.useLogin = useLogin;
        }

        public IRequestHandler RequestHandler
        {
            get { return requestHandler; }
        }

        public void Connect()
        {
            // For a login the password goes in on standard input rather than as an argument.
            P4RunCmdRequest request = useLogin ? requestHandler.Run("login", password) : requestHandler.Run("info", null);
            if (request.HasErrors())
                throw new Exception("Failed to connect: " + request.FormattedErrors);
        }

        public IChangeList CreateChangeList(string description)
        {
            // With workspace "ws" and user "bob" the spec begins "Change: new\nClient: ws\nUser:
            // bob\n". The description follows on a line indented by a tab.
            string spec = "Change: new\nClient: " + workspace + "\nUser: " + username + "\nStatus: new\nDescription:\n\t" + description + "\n";
            P4RunCmdRequest request = requestHandler.Run("change", spec, "-i");

            // Output holds separate lines, so they are rejoined before matching.
            Match created = ChangeCreated.Match(String.Join("\n", request.Output));
            // Failure here is printed to the console and gives null instead of throwing, unlike
            // Connect.
            if (request.HasErrors() || !created.Success)
            {
                Console.WriteLine("Failed to create changelist: " + request.FormattedErrors);
                return null;
            }

            // Output "Change 1234 created." gives the changelist number "1234".
            return new P4ChangeList(requestHandler, created.Groups[1].Value);
        }
    }
}
