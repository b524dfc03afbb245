using System;
using System.Collections.Generic;

using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Interfaces;

namespace Solvitra.AssetManager.Perforce
{
    /// <summary>
    /// One p4 command with its parameters, and what came back once a handler actioned it.
    /// </summary>
    public class P4RunCmdRequest : IRequest
    {
        public P4RunCmdRequest(string command, List<string> parameters)
        {
            Command = command;
            Parameters = parameters;
            Output = new List<string>();
            Errors = new List<string>();
            Status = RequestStatus.New;
        }

        public string Command { get; private set; }

        public List<string> Parameters { get; private set; }

        /// <summary>
        /// Written to the command's standard input when set.
        /// </summary>
        public string Input { get; set; }

        public List<string> Output { get; private set; }

        public List<string> Errors { get; private set; }

        /// <summary>
        /// Completed, CompletedWithWarnings (exit 0 with lines on stderr) or Failed (non-zero exit)
        /// once actioned.
        /// </summary>
        public RequestStatus Status { get; set; }

        public bool HasErrors()
        {
            return Status == RequestStatus.Failed;
        }

        public string FormattedErrors
        {
            get { return String.Join(Environment.NewLine, Errors); }
        }
    }
}
