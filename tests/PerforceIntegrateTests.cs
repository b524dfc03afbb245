/*
 * Tests integration against a JSON depot database that each test writes into a temporary directory
 * named by P4ROOT, then reads back to check changelists and head revisions. Some tests run the
 * built PerforceIntegrate program as a separate process and check its exit code. Others drive the
 * PerforceIntegrate class directly through an asset manager made by AssetManagerFactory. Depot
 * must run before Db or Head, because both locate db.json through P4ROOT.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Main;
using Xunit;

namespace PerforceIntegrate.Tests
{
    /// <summary>
    /// Each test keeps its depot in a fresh P4ROOT for the p4 stand-in in stubs/, which must be on PATH.
    /// </summary>
    public class PerforceIntegrateTests
    {
        private const string RelA = "//depot/rel/a.txt";
        /// <summary>
        /// Spliced into the revision array of //depot/rel/a.txt as a second head revision that
        /// upper-cases only the first line, giving the target an edit of its own since the recorded
        /// integration.
        /// </summary>
        private const string RelEdit = ", \"ONE\\ntwo\\nthree\\n\"";

        /// <summary>
        /// The depot maps main onto rel; rel/a.txt was last integrated from revision 1 of
        /// main/a.txt, whose revision 2 changes line three, and main/b.txt has no rel copy, so one
        /// integrate yields an edit and a branched add.
        /// </summary>
        private static void Depot(string relEdit = "")
        {
            string root = Directory.CreateTempSubdirectory().FullName;
            // The triple-dollar raw literal keeps the JSON's single and double braces literal, so
            // only the triple-braced relEdit is interpolated.
            File.WriteAllText(Path.Combine(root, "db.json"), $$$"""
                {"users": {"builder": "secret"}, "branches": {"main-rel": ["//depot/main/... //depot/rel/..."]},
                 "files": {"//depot/main/a.txt": ["one\ntwo\nthree\n", "one\ntwo\nTHREE\n"], "//depot/main/b.txt": ["new\n"],
                           "//depot/rel/a.txt": ["one\ntwo\nthree\n"{{{relEdit}}}]},
                 "integrated": {"//depot/rel/a.txt": {"//depot/main/a.txt": 1}}, "changes": {}}
                """);
            // The variable is process-wide, so each Depot call replaces the depot that later Db,
            // Head and program runs see.
            Environment.SetEnvironmentVariable("P4ROOT", root);
        }

        private static JsonNode Db()
        {
            // Rereads the file on every call, so it reflects whatever commands ran since the last
            // read.
            return JsonNode.Parse(File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("P4ROOT"), "db.json")));
        }

        private static string Head(string depotPath)
        {
            // The last entry of a file's revision array is its head revision.
            return (string)Db()["files"][depotPath].AsArray().Last();
        }

        private static int RunProgram(params string[] args)
        {
            // The program is launched through dotnet from the test output directory, with the
            // given arguments after the dll path.
            string program = Path.Combine(AppContext.BaseDirectory, "PerforceIntegrate.dll");
            using (Process process = Process.Start("dotnet", new[] { program }.Concat(args)))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private static PerforceIntegrate Integrator()
        {
            // Connect is called before the asset manager is handed to PerforceIntegrate.
            IAssetManager assetManager = AssetManagerFactory.GetInstance(AssetManagerType.Perforce, null, "localhost:1666", "build-ws", "builder", "secret", null);
            assetManager.Connect();
            return new PerforceIntegrate(assetManager);
        }

        [Fact]
        public void ProgramIntegratesResolvesAndSubmits()
        {
            Depot();
            // acceptTheirs makes rel/a.txt take main's head "THREE", and b.txt is branched, both
            // in submitted changelist 1.
            Assert.Equal(0, RunProgram("-branch", "main-rel", "-resolve", "acceptTheirs", "-p4host", "localhost:1666",
                                       "-p4client", "build-ws", "-p4user", "builder", "-p4passwd", "secret"));

            JsonNode change = Db()["changes"]["1"];
            Assert.Equal("submitted", (string)change["status"]);
            Assert.Equal("Integrating branch main-rel", (string)change["description"]);
            Assert.Equal("one\ntwo\nTHREE\n", Head(RelA));
            Assert.Equal("new\n", Head("//depot/rel/b.txt"));
        }

        [Fact]
        public void ProgramExitsNonZeroOnWrongPasswordOrMissingResolve()
        {
            Depot();
            // The first run fails on the password and the second has no -resolve; neither leaves a
            // changelist in the database.
            Assert.NotEqual(0, RunProgram("-branch", "main-rel", "-resolve", "AcceptTheirs", "-p4user", "builder", "-p4passwd", "wrong"));
            Assert.NotEqual(0, RunProgram("-branch", "main-rel", "-p4user", "builder", "-p4passwd", "secret"));
            Assert.Empty(Db()["changes"].AsObject());
        }

        [Fact]
        public void AcceptYoursKeepsTargetAndAcceptMergedMergesEditsButNotConflicts()
        {
            string number;
            Depot(RelEdit);
            // AcceptYours keeps the target's "ONE" line and drops main's "THREE" change.
            Assert.True(Integrator().Integrate("main-rel", ResolveAction.AcceptYours, out number));
            Assert.Equal("ONE\ntwo\nthree\n", Head(RelA));

            Depot(RelEdit);
            Assert.True(Integrator().Integrate("main-rel", ResolveAction.AcceptMerged, out number));
            // The two edits touch different lines, so AcceptMerged combines them into "ONE",
            // "two", "THREE".
            Assert.Equal("ONE\ntwo\nTHREE\n", Head(RelA));

            // A conflicting edit is left unresolved, so nothing with conflict markers is submitted.
            Depot(", \"one\\ntwo\\nthree-rel\\n\"");
            Assert.False(Integrator().Integrate("main-rel", ResolveAction.AcceptMerged, out number));
            Assert.Equal("one\ntwo\nthree-rel\n", Head(RelA));
        }

        [Fact]
        public void NothingNewDeletesTheEmptyChangelist()
        {
            string number;
            Depot();
            Assert.True(Integrator().Integrate("main-rel", ResolveAction.AcceptTheirs, out number));
            // The second run finds nothing new to integrate, so its changelist is deleted and
            // number comes back null.
            Assert.True(Integrator().Integrate("main-rel", ResolveAction.AcceptTheirs, out number));

            Assert.Null(number);
            Assert.Equal(new[] { "1" }, Db()["changes"].AsObject().Select(change => change.Key));
        }

        [Fact]
        public void UnsubmittedChangelistStaysPendingWithItsFiles()
        {
            string number;
            Depot();
            // Passing false skips the submit, so the changelist stays pending with both a.txt and
            // b.txt open.
            Assert.True(Integrator().Integrate("main-rel", ResolveAction.AcceptTheirs, false, out number));

            JsonNode change = Db()["changes"][number];
            Assert.Equal("pending", (string)change["status"]);
            Assert.Equal(2, change["files"].AsObject().Count);
        }

        [Fact]
        public void UnknownBranchOrUnsupportedResolveFails()
        {
            string number;
            Depot();
            Assert.False(Integrator().Integrate("no-such-branch", ResolveAction.AcceptTheirs, out number));
            Assert.False(Integrator().Integrate("main-rel", ResolveAction.AcceptAuto, out number));

            // The integrate opened the file, but no resolve ran on it.
            Assert.NotNull(Db()["changes"]["2"]["files"][RelA]["resolve"]);
        }

        [Fact]
        public void FactoryRejectsUnsupportedTypeAndMissingInstance()
        {
            Assert.Throws<NotSupportedException>(() => AssetManagerFactory.GetInstance(AssetManagerType.Local, null, "localhost:1666", "build-ws", "builder", null, null));
            // Assert.Throws matches the exact exception type, so this passes only when GetInstance
            // throws Exception itself rather than a subclass.
            Assert.Throws<Exception>(() => AssetManagerFactory.GetInstance(AssetManagerType.P4Api));
        }
    }
}
