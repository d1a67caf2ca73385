/*
 * Runs the report console program as a child process and checks what it prints. The first test
 * gives no database and expects the not-found message naming Database.bin. The second test scripts
 * a session into the test's persistent-data folder and compares the printed report with a fixed
 * text block. That session has two logins, two played trainings, hand frames and timed actions.
 * Both tests go through RunReport, which returns the program's standard output once the process
 * has exited.
 */
using System.Diagnostics;
using StandIns;
using UnityEngine;
using ViveHandTracking;
using Xunit;

public class DatabaseReportTests : EngineTest
{
    /// <summary>
    /// Launches the program through the dotnet host with the given arguments and blocks until it
    /// exits. It returns only standard output, because standard error isn't redirected.
    /// </summary>
    static string RunReport(params string[] args)
    {
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardInput = true };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ConsoleApp1.dll"));
        foreach (var a in args) psi.ArgumentList.Add(a);
        // HOME points at a new empty temp folder, so anything the program looks up under the home
        // folder starts out absent.
        psi.Environment["HOME"] = Directory.CreateTempSubdirectory().FullName;
        using var p = Process.Start(psi);
        // Closing input at once means a program that reads standard input sees end of input
        // instead of waiting.
        p.StandardInput.Close();
        // Output is read to the end before WaitForExit, since waiting first could block once the
        // program filled the pipe.
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output;
    }

    [Fact]
    public void NoArgumentAndNoDatabasePrintsWhereItLooked()
    {
        string output = RunReport();
        Assert.Contains("database file not found", output);
        Assert.Contains("Database.bin", output);
    }

    [Fact]
    public void PrintsTheUsersAndTrainingsThatTheGameWrote()
    {
        var cms = CmsServer.Start(0, Directory.CreateTempSubdirectory("cms").FullName);
        var users = UsersTests.Scene(cms, "anna", "bella");
        var hands = Make("Hands", null, typeof(GestureProvider), typeof(HandStatistics)).GetComponent<GestureProvider>();
        UsersTests.Login(users, "anna", "annapw");
        UsersTests.Play("Engine", () =>
        {
            // Sixty steps with a left hand and sixty without give the expected 50.00 %
            // hand-tracked line.
            hands.engine.State.LeftHand = new GestureResult();
            EngineHost.Step(60);
            hands.engine.State.LeftHand = null;
            EngineHost.Step(60);
            // Action times 2, 5 and 1.5 give the average (2 + 5 + 1.5) / 3 = 2.833 s. The longest,
            // 5 s, is the QuizAction. The quiz answer's 4 s isn't part of that average.
            SavedUser.instance.ActionCompleted("CountdownAction", 2f);
            SavedUser.instance.ActionCompleted("QuizAction", 5f);
            SavedUser.instance.QuizAnswered(true, "q1", 4f);
            SavedUser.instance.ActionCompleted("MoveAction", 1.5f);
        }, true, 12.5f);
        // Ends before the first hand sample: no hand line.
        UsersTests.Play("Brakes", null, false, 3f);
        UsersTests.Login(users, "bella", "bellapw");
        cms.Stop();

        // Carriage returns are stripped so the expected block, written with \n line ends, matches
        // on any platform.
        string report = RunReport(Path.Combine(DataPath, "Database.bin")).Replace("\r", "");

        Assert.Contains("""
            ┌═══ USER: [anna] ══─
            │
            ├─┬Engine
            │ ├VRActions┐
            │ │         ├Avg time spent on actions     : 00:02.833
            │ │         ├Longest time spent on action  : 00:05.000
            │ │         └Longest time on type of action: QuizAction
            │ ├Hand tracked of all time: 50.00 %
            │ └Time: 12.5
            │
            ├─┬Brakes
            │ └Time: 3
            │
            └════════ END OF USER ═══════─
            """, report);
        // bella only logged in and played nothing, so her block holds no training lines.
        Assert.Contains("┌═══ USER: [bella] ══─\n│\n└════════ END OF USER", report);
    }
}
