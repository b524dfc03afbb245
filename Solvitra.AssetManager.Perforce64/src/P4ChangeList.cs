/*
 * Wraps one pending changelist, identified by its number, and runs p4 commands scoped to that
 * number through the shared handler. Refresh rebuilds Assets from "p4 opened -c N". Delete and
 * Submit count success as the absence of errors. Every command goes through the private Run
 * helper, which also prints any errors. Assets stays empty until a Refresh succeeds.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Solvitra.AssetManager.Infrastructure.Data;
using Solvitra.AssetManager.Interfaces;

namespace Solvitra.AssetManager.Perforce
{
    public class P4ChangeList : IChangeList
    {
        /// <summary>
        /// One line of "p4 opened": depot path#rev - action change N (type).
        /// </summary>
        private static readonly Regex OpenedLine = new Regex(@"^(.+)#(\d+) - (\S+) change (\d+) ");

        private readonly P4RequestHandler requestHandler;
        private List<RevisionInfo> assets = new List<RevisionInfo>();

        public P4ChangeList(P4RequestHandler requestHandler, string number)
        {
            this.requestHandler = requestHandler;
            NumberAsString = number;
        }

        public string NumberAsString { get; private set; }

        public IEnumerable<RevisionInfo> Assets
        {
            get { return assets; }
        }

        public void Refresh()
        {
            // If the command reports errors, the previous Assets list is kept unchanged.
            P4RunCmdRequest request = Run("opened", "-c", NumberAsString);
            if (request.HasErrors())
                return;

            // A new list replaces the old one, so an earlier enumeration of Assets is not changed
            // underneath its caller.
            assets = new List<RevisionInfo>();
            foreach (string line in request.Output)
            {
                // Lines that do not match are skipped. For "//depot/a.txt#3 - edit change 1234
                // (text)", the greedy first group yields "//depot/a.txt", revision 3, action
                // "edit" and change 1234.
                Match match = OpenedLine.Match(line);
                if (!match.Success)
                    continue;

                RevisionInfo.FileAction action;
                // The parse ignores case, and its result is not checked. An action name that
                // FileAction lacks leaves action at the enum's default value.
                Enum.TryParse(match.Groups[3].Value, true, out action);
                assets.Add(new RevisionInfo
                {
                    DepotPath = match.Groups[1].Value,
                    Revision = int.Parse(match.Groups[2].Value),
                    Action = action,
                    ChangelistId = int.Parse(match.Groups[4].Value),
                });
            }
        }

        public bool Delete()
        {
            // Runs "p4 change -d N".
            return !Run("change", "-d", NumberAsString).HasErrors();
        }

        public bool Submit()
        {
            return !Run("submit", "-c", NumberAsString).HasErrors();
        }

        /// <summary>
        /// No input is given, so p4's standard input is closed straight away.
        /// </summary>
        private P4RunCmdRequest Run(string command, params string[] parameters)
        {
            P4RunCmdRequest request = requestHandler.Run(command, null, parameters);
            if (request.HasErrors())
                Console.WriteLine("Failed to run " + command + " on changelist " + NumberAsString + ": " + request.FormattedErrors);
            return request;
        }
    }
}
