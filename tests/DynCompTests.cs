/*
 * Tests the DynComp compiler wrapper: turning C# or VB statement lists into a generated program,
 * compiling it into the one UserCode.exe all instances share, reporting errors, falling back to C#
 * for an unknown language, running the program and copying the exe. Every test but one passes its
 * instance through Kept, so that no finalizer deletes the shared exe while another test still
 * needs it. The exception is an instance that is deliberately abandoned and finalized. Tests that
 * run compiled code see its effect only through a file it writes under the temp folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Xunit;

public class DynCompTests
{
    // UserCode.exe is compiled next to DynComp.dll.
    internal static readonly string UserCodeExe = Path.Combine(Path.GetDirectoryName(typeof(DynComp.DynComp).Assembly.Location), "UserCode.exe");

    /// <summary>
    /// Gives a path inside a shared testbed-tests folder under the system temp directory, creating
    /// the folder if needed. Any leftover file is deleted first (File.Delete does not throw when
    /// the file is absent), so a later assertion on its contents can only pass if this run wrote
    /// it.
    /// </summary>
    internal static string TempFile(string name)
    {
        string dir = Path.Combine(Path.GetTempPath(), "testbed-tests");
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, name);
        File.Delete(path);
        return path;
    }

    // The finalizer of the DynComp that compiled last deletes the one UserCode.exe that all
    // instances share; the tests keep it from running while another test builds and uses the exe.
    internal static DynComp.DynComp Kept(DynComp.DynComp dc)
    {
        // Returns the same instance so the call can wrap a constructor inline.
        GC.SuppressFinalize(dc);
        return dc;
    }

    /// <summary>
    /// Counts lines that equal the given text once a trailing '\r' is trimmed, so "\n" and "\r\n"
    /// endings both match. For example, "a\r\nb\na" with "a" gives 2.
    /// </summary>
    static int Lines(string text, string line)
    {
        return text.Split('\n').Count(l => l.TrimEnd('\r') == line);
    }

    [Fact]
    public void CompilesCSharpStatements()
    {
        // The two-argument constructor compiles at once, so no CompileSource call is needed before
        // checking Results. User statements land in the body indented by three tabs.
        var dc = Kept(new DynComp.DynComp("int x = 6 * 7;\nConsole.WriteLine(x);", "C#"));

        Assert.False(dc.Results.Errors.HasErrors);
        Assert.NotNull(dc.Compiled);
        Assert.NotNull(dc.Compiled.GetType("OpGenGo.OpGenCompGo"));
        Assert.Contains("\t\t\tint x = 6 * 7;", dc.GeneratedSource);
        Assert.True(File.Exists(UserCodeExe));
    }

    [Fact]
    public void LeadingUsingLinesBecomeImportsUntilTheFirstOtherLine()
    {
        var dc = Kept(new DynComp.DynComp());
        // Only setting Source is needed for GeneratedSource to show the result. The three leading
        // using lines become one-tab imports, each appearing once, alongside
        // System.Collections.Generic, which the source never names. The using after File.Exists
        // stays a three-tab body line.
        dc.Source = "using System.IO;\nusing System;\nusing System.Text;\nFile.Exists(\"x\");\nusing System.Xml;";

        string gen = dc.GeneratedSource;
        Assert.Equal(1, Lines(gen, "\tusing System;"));
        Assert.Equal(1, Lines(gen, "\tusing System.Text;"));
        Assert.Equal(1, Lines(gen, "\tusing System.Collections.Generic;"));
        Assert.Equal(1, Lines(gen, "\tusing System.IO;"));
        Assert.Equal(0, Lines(gen, "\tusing System.Xml;"));
        Assert.Equal(1, Lines(gen, "\t\t\tusing System.Xml;"));

        // The last line always goes into the body, even when it is a using line.
        dc.Source = "using System.IO;";
        // A one-line source is also its last line, so it stays in the body.
        Assert.Equal(0, Lines(dc.GeneratedSource, "\tusing System.IO;"));
        Assert.Equal(1, Lines(dc.GeneratedSource, "\t\t\tusing System.IO;"));
    }

    [Fact]
    public void ReportsCompileErrors()
    {
        var dc = Kept(new DynComp.DynComp());
        // The missing expression makes a C# error numbered "CS" plus four digits. Compiled stays
        // null when there are errors.
        dc.CompileSource("int x = ;", "C#");

        Assert.True(dc.Results.Errors.HasErrors);
        Assert.Matches(@"^CS\d{4}$", dc.Results.Errors[0].ErrorNumber);
        Assert.Null(dc.Compiled);
    }

    [Fact]
    public void UnknownLanguageFallsBackToCSharp()
    {
        var dc = Kept(new DynComp.DynComp());
        // "Pascal" is not a recognised language; the brace after the namespace shows the C#
        // generator was used.
        dc.ProviderLanguage = "Pascal";
        dc.CompileSource("int x = 1;");

        Assert.False(dc.Results.Errors.HasErrors);
        Assert.NotNull(dc.Compiled);
        Assert.Contains("namespace OpGenGo {", dc.GeneratedSource);
    }

    [Fact]
    public void RunCodeRunsTheProgramToItsEnd()
    {
        string output = TempFile("run.txt");
        var dc = Kept(new DynComp.DynComp());
        // A verbatim literal lets the backslashes of a Windows temp path go in unescaped.
        dc.CompileSource("System.IO.File.WriteAllText(@\"" + output + "\", \"ran \" + (6 * 7));", "C#");
        Assert.False(dc.Results.Errors.HasErrors);

        // The file is read straight after RunCode returns, so this only passes if RunCode waits
        // for the program to finish.
        dc.RunCode();

        Assert.Equal("ran 42", File.ReadAllText(output));
    }

    [Fact]
    public void StoreCopyReplacesAnExistingFile()
    {
        string copy = TempFile("copy.exe");
        // The "old" content proves StoreCopy overwrites rather than failing on an existing target.
        File.WriteAllText(copy, "old");
        var dc = Kept(new DynComp.DynComp("int x = 1;", "C#"));

        Assert.True(dc.StoreCopy(copy));
        Assert.Equal(File.ReadAllBytes(UserCodeExe), File.ReadAllBytes(copy));
    }

    /// <summary>
    /// NoInlining keeps the abandoned instance out of the calling test's frame, so the JIT cannot
    /// hold it reachable. GC.Collect can then finalize it while the kept instance's exe must
    /// survive.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static void Abandon()
    {
        new DynComp.DynComp();
    }

    [Fact]
    public void AnUnusedInstanceLeavesTheExeOfTheOneThatCompiled()
    {
        string copy = TempFile("kept.exe");
        var dc = Kept(new DynComp.DynComp("int x = 1;", "C#"));
        Abandon();
        GC.Collect();
        GC.WaitForPendingFinalizers();

        Assert.True(dc.StoreCopy(copy));
    }

    [Fact]
    public void CompilesAndRunsVBStatements()
    {
        string output = TempFile("vb.txt");
        var dc = Kept(new DynComp.DynComp());
        dc.ProviderLanguage = "VB";
        // The VB lines carry C#-style trailing ';' and a leading Imports line. A VB string literal
        // needs no escaping of the path's backslashes.
        dc.Source = "Imports System.IO;\nDim answer As Integer = 6 * 7;\nFile.WriteAllText(\"" + output + "\", \"vb \" & answer);";
        dc.CompileSource();

        // Assert.Empty rather than HasErrors, because the error collection also holds warnings and
        // those fail the test here too.
        Assert.Empty(dc.Results.Errors);
        Assert.NotNull(dc.Compiled);
        Assert.Contains("Imports System.IO", dc.GeneratedSource);
        dc.RunCode();
        Assert.Equal("vb 42", File.ReadAllText(output));

        // Lines ending in "\r\n", as a file from Windows gives them, lose their ';' too.
        dc.CompileSource("Dim answer As Integer = 6 * 7;\r\nConsole.WriteLine(answer);", "VB");
        Assert.Empty(dc.Results.Errors);
    }

    [Fact]
    public void ReportsVBErrors()
    {
        // Each reported item must be numbered "BC" plus five digits, the VB compiler's numbering.
        var dc = Kept(new DynComp.DynComp("Console.WriteLine(undeclared)", "VB"));

        Assert.True(dc.Results.Errors.HasErrors);
        Assert.All(dc.Results.Errors.Cast<System.CodeDom.Compiler.CompilerError>(),
                   e => Assert.Matches(@"^BC\d{5}$", e.ErrorNumber));
        Assert.Null(dc.Compiled);
    }
}
