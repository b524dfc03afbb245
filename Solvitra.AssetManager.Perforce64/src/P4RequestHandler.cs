/*
 * Runs each request as a separate p4 child process and puts the connection options collected in
 * the constructor ahead of the command. Run builds a P4RunCmdRequest and executes it at once.
 * ActionRequest writes any input, collects stdout and stderr as lines in the request, and sets its
 * Status. No state is kept between calls apart from the option list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Interfaces;

namespace Solvitra.AssetManager.Perforce
{
    /// <summary>
    /// Runs each P4RunCmdRequest through the p4 command-line client found on PATH.
    /// </summary>
    public class P4RequestHandler : IRequestHandler
    {
        /// <summary>
        /// Holds flag and value pairs in order, for example "-p", "1666".
        /// </summary>
        private readonly List<string> globalOptions = new List<string>();

        public P4RequestHandler(string host, string port, string workspace, string username)
        {
            AddGlobalOption("-p", port);
            AddGlobalOption("-c", workspace);
            AddGlobalOption("-u", username);
            AddGlobalOption("-H", host);
        }

        private void AddGlobalOption(string option, string value)
        {
            // An empty setting is left out, so p4 falls back to its own default for it.
            if (String.IsNullOrEmpty(value))
                return;

            globalOptions.Add(option);
            globalOptions.Add(value);
        }

        public P4RunCmdRequest Run(string command, string input, params string[] parameters)
        {
            P4RunCmdRequest request = new P4RunCmdRequest(command, new List<string>(parameters)) { Input = input };
            ActionRequest(request);
            return request;
        }

        public void ActionRequest(IRequest request)
        {
            P4RunCmdRequest cmd = request as P4RunCmdRequest;
            // Only P4RunCmdRequest is handled; any other request type throws.
            if (null == cmd) throw new NotSupportedException("Request not supported: " + request);

            ProcessStartInfo startInfo = new ProcessStartInfo("p4")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Global options must come before the command, for example "p4 -p 1666 -u bob opened
            // -c 1234". ArgumentList passes each item as its own argument, so values with spaces
            // need no quoting.
            globalOptions.ForEach(startInfo.ArgumentList.Add);
            startInfo.ArgumentList.Add(cmd.Command);
            cmd.Parameters.ForEach(startInfo.ArgumentList.Add);

            using (Process process = Process.Start(startInfo))
            {
                // Stderr is drained in the background before stdin is written and stdout read.
                // Otherwise a full stderr pipe could stall p4 while this thread waits on another
                // stream.
                Task<string> errors = process.StandardError.ReadToEndAsync();
                if (null != cmd.Input)
                    process.StandardInput.Write(cmd.Input);
                // Closing stdin marks the end of input; commands that read input, such as "change
                // -i", wait until it closes.
                process.StandardInput.Close();

                // Stdout is read to the end before WaitForExit, so a full output pipe cannot block
                // the wait.
                cmd.Output.AddRange(SplitLines(process.StandardOutput.ReadToEnd()));
                cmd.Errors.AddRange(SplitLines(errors.Result));
                process.WaitForExit();

                // A nonzero exit code means Failed whatever the output. With exit code zero, any
                // stderr text downgrades the result to CompletedWithWarnings.
                if (process.ExitCode != 0)
                    cmd.Status = RequestStatus.Failed;
                else
                    cmd.Status = cmd.Errors.Count > 0 ? RequestStatus.CompletedWithWarnings : RequestStatus.Completed;
            }
        }

        private static string[] SplitLines(string text)
        {
            // Splitting on both characters and dropping empty entries turns "\r\n" into a single
            // break and also removes blank lines.
            return text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
