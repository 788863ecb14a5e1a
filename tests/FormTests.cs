/*
 * Drives the frmTestBed window through reflection on its private fields, locating menu items, text
 * boxes and dialogs by name. It clicks items, feeds key combinations to the form's ProcessCmdKey
 * and calls drag handlers directly. NewForm keeps the form's DynComp from being finalized so the
 * shared exe survives. The tests cover the starting state, build and run, the numbering and
 * colouring of errors, the enabling of Build and Run, the choice of language, open and save
 * through file dialogs answered by a timer, the clipboard, drag and drop, and Alt+F4. Tests that
 * answer dialogs or press keys first show or run the form.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Testbed;
using Xunit;

public class FormTests
{
    /// <summary>
    /// Two valid C# statements, shared by the tests that need a successful build.
    /// </summary>
    const string Statements = "int x = 6 * 7;\nConsole.WriteLine(x);";

    /// <summary>
    /// Walks from the runtime type up through its base types, because GetField with NonPublic does
    /// not return private fields declared on a base class. This is how fields of a dialog's base
    /// type are reached. A name found nowhere throws MissingFieldException with the runtime type's
    /// name, rather than failing later on a null cast.
    /// </summary>
    internal static T Field<T>(object owner, string name)
    {
        for (Type type = owner.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
            if (field != null) return (T)field.GetValue(owner);
        }
        throw new MissingFieldException(owner.GetType().Name, name);
    }

    internal static frmTestBed NewForm()
    {
        var form = new frmTestBed();
        // The form holds its DynComp in the private field _DC.
        DynCompTests.Kept(Field<DynComp.DynComp>(form, "_DC"));
        return form;
    }

    internal static void Click(frmTestBed form, string item)
    {
        Field<ToolStripItem>(form, item).PerformClick();
    }

    internal static RTBExt Box(frmTestBed form, string name)
    {
        return Field<RTBExt>(form, name);
    }

    static frmTestBed Built(string source)
    {
        var form = NewForm();
        // Setting Text raises the change that enables Build, which starts disabled. The text must
        // therefore be set before the click.
        Box(form, "rtbUserSrc").Text = source;
        Click(form, "mnuBuild");
        return form;
    }

    // Mono's file dialogs are forms of its own; the timer fills in the file name and accepts the
    // dialog once ShowDialog has opened it.
    static void Answer(frmTestBed form, string dialog, string fileName)
    {
        var fileDialog = Field<FileDialog>(form, dialog);
        // A Windows Forms timer ticks on the UI thread, and ShowDialog's modal loop keeps pumping
        // messages, so the handler can reach the open dialog. It polls every 100 ms until the
        // dialog's form is visible, then disposes the timer before acting so it answers only once.
        var timer = new Timer { Interval = 100 };
        timer.Tick += delegate
        {
            if (!Field<Form>(fileDialog, "form").Visible) return;
            timer.Dispose();
            Field<ComboBox>(fileDialog, "fileNameComboBox").Text = fileName;
            Field<Button>(fileDialog, "openSaveButton").PerformClick();
        };
        timer.Start();
    }

    static void SaveThrough(frmTestBed form, string item, string fileName)
    {
        // The answer is armed before the click because the click blocks in ShowDialog until the
        // timer accepts the dialog.
        Answer(form, "sfdSave", fileName);
        Click(form, item);
    }

    // A key press as the form handles it before the focused control, where the shortcuts live.
    static bool Press(frmTestBed form, Control focused, Keys keys)
    {
        // The message only supplies the focused control's handle; reading Handle creates it if
        // needed. The keys argument carries the combination that ProcessCmdKey matches against
        // shortcuts, and the result is true when the form handled it.
        var msg = Message.Create(focused.Handle, 0x100, IntPtr.Zero, IntPtr.Zero);
        MethodInfo processCmdKey = typeof(Form).GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic);
        return (bool)processCmdKey.Invoke(form, new object[] { msg, keys });
    }

    static DragEventArgs Drag(RTBExt target, string handler, string format, object data)
    {
        // Allowed effects are All and the starting effect is None, so the returned Effect shows
        // what the handler chose. Invoke dispatches virtually, so an RTBExt override and any
        // attached DragEnter or DragDrop handlers run as in a real drag.
        var args = new DragEventArgs(new DataObject(format, data), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
        typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, new object[] { args });
        return args;
    }

    [Fact]
    public void StartsWithItsFontTabsIconsAndLanguages()
    {
        using (var form = NewForm())
        {
            var lang = Field<ToolStripComboBox>(form, "mnuLanguage");
            Assert.Equal(new object[] { "C#", "VB" }, lang.Items.Cast<object>());
            Assert.Equal("C#", lang.SelectedItem);
            Assert.Equal(new[] { "User Source", "Generated Source", "Errors" },
                         Field<TabControl>(form, "tcTabs").TabPages.Cast<TabPage>().Select(p => p.Text));
            Assert.Equal("Anonymous Pro", Box(form, "rtbUserSrc").Font.Name);
            Assert.NotNull(Field<ToolStripItem>(form, "mnuRun").Image);
            Assert.NotNull(form.Icon);
            // Build starts disabled, before any source has been entered.
            Assert.False(Field<ToolStripItem>(form, "mnuBuild").Enabled);
        }
    }

    [Fact]
    public void BuildShowsTheGeneratedSourceAndNoErrors()
    {
        using (var form = Built(Statements))
        {
            Assert.Contains("\t\t\tint x = 6 * 7;", Box(form, "rtbGenSrc").Text);
            // Trim allows for line breaks around the message in the box.
            Assert.Equal("*** No errors detected.", Box(form, "rtbError").Text.Trim());
            // A build switches the tab control to the errors page.
            Assert.Same(Field<TabPage>(form, "tpErr"), Field<TabControl>(form, "tcTabs").SelectedTab);
            Assert.True(Field<ToolStripItem>(form, "mnuRun").Enabled);
        }
    }

    [Fact]
    public void BuildNumbersTheErrorsAndKeepsRunDisabled()
    {
        using (var form = Built("int x = \"one\";\nint y = \"two\";"))
        {
            // Two bad assignments give exactly two lines, numbered from 000 in three digits, each
            // shaped "NNN : [CSdddd] message".
            string[] lines = Box(form, "rtbError").Text.Trim().Split('\n');
            Assert.Equal(2, lines.Length);
            Assert.Matches(@"^000 : \[CS\d{4}\] \S", lines[0]);
            Assert.Matches(@"^001 : \[CS\d{4}\] \S", lines[1]);
            Assert.False(Field<ToolStripItem>(form, "mnuRun").Enabled);
        }
    }

    /// <summary>
    /// Selects the first occurrence of the text and reads the colour of that selection.
    /// </summary>
    static Color ColorOf(RTBExt box, string text)
    {
        box.Select(box.Text.IndexOf(text), text.Length);
        return box.SelectionColor;
    }

    [Fact]
    public void BuildColoursTheErrorsFromTheFirstBuild()
    {
        using (var form = NewForm())
        {
            form.Show();
            var rtbError = Box(form, "rtbError");
            // The missing ';' after 6 * 7 gives error CS1525. The colours are checked on the
            // form's very first build, then again on a later successful one.
            Box(form, "rtbUserSrc").Text = "int x = 6 * 7\nConsole.WriteLine(x);";
            Click(form, "mnuBuild");
            // Colours are compared by ToArgb because Color equality also compares names, and a
            // colour read back from the box need not be the named one.
            Assert.Equal(Color.Tomato.ToArgb(), ColorOf(rtbError, "000").ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), ColorOf(rtbError, "[CS1525]").ToArgb());
            Box(form, "rtbUserSrc").Text = "Console.WriteLine(6 * 7);";
            Click(form, "mnuBuild");
            Assert.Equal(Color.Green.ToArgb(), ColorOf(rtbError, "*** No errors detected.").ToArgb());
        }
    }

    [Fact]
    public void AnEditDisablesRunAndBlankTextDisablesBuild()
    {
        using (var form = Built(Statements))
        {
            var rtbUserSrc = Box(form, "rtbUserSrc");
            // Any edit, even one space, disables Run until the next build. Build stays enabled
            // because the text is not blank.
            rtbUserSrc.AppendText(" ");
            Assert.False(Field<ToolStripItem>(form, "mnuRun").Enabled);
            Assert.True(Field<ToolStripItem>(form, "mnuBuild").Enabled);
            // Whitespace-only text counts as blank and disables Build.
            rtbUserSrc.Text = " \n\t";
            Assert.False(Field<ToolStripItem>(form, "mnuBuild").Enabled);
        }
    }

    [Fact]
    public void RunRunsTheBuiltProgram()
    {
        string output = DynCompTests.TempFile("form-run.txt");
        using (var form = Built("System.IO.File.WriteAllText(@\"" + output + "\", \"from the form\");"))
        {
            // The file is read right after the click, so Run must have finished the program by
            // then.
            Click(form, "mnuRun");
            Assert.Equal("from the form", File.ReadAllText(output));
        }
    }

    [Fact]
    public void F5BuildsAndShiftF5Runs()
    {
        string output = DynCompTests.TempFile("keys.txt");
        using (var form = NewForm())
        {
            form.Show();
            var rtbUserSrc = Box(form, "rtbUserSrc");
            rtbUserSrc.Text = "System.IO.File.WriteAllText(@\"" + output + "\", \"keys\");";
            rtbUserSrc.Focus();

            // True means the form handled the key itself before the box: F5 builds and Shift+F5
            // runs.
            Assert.True(Press(form, rtbUserSrc, Keys.F5));
            Assert.Equal("*** No errors detected.", Box(form, "rtbError").Text.Trim());
            Assert.True(Press(form, rtbUserSrc, Keys.Shift | Keys.F5));
            Assert.Equal("keys", File.ReadAllText(output));
        }
    }

    [Fact]
    public void ShiftF5DoesNotRunAfterAFailedBuild()
    {
        using (var form = Built("int x = \"one\";"))
        {
            form.Show();
            // The key is still handled, yet no exe exists after the failed build, so nothing can
            // have been run.
            Assert.True(Press(form, Box(form, "rtbUserSrc"), Keys.Shift | Keys.F5));
            Assert.False(File.Exists(DynCompTests.UserCodeExe));
        }
    }

    [Fact]
    public void BuildsVBStatementsWhenVBIsChosen()
    {
        using (var form = NewForm())
        {
            // Choosing VB in the combo box sets the language the build uses, and the generated
            // wrapper then holds a VB Sub named UserCode.
            Field<ToolStripComboBox>(form, "mnuLanguage").SelectedItem = "VB";
            Box(form, "rtbUserSrc").Text = "Dim answer As Integer = 6 * 7\nConsole.WriteLine(answer)";
            Click(form, "mnuBuild");
            Assert.Contains("Public Sub UserCode()", Box(form, "rtbGenSrc").Text);
            Assert.Equal("*** No errors detected.", Box(form, "rtbError").Text.Trim());
        }
    }

    [Fact]
    public void OpenSourceFileChoosesTheLanguageByItsExtension()
    {
        string vb = DynCompTests.TempFile("open.vb");
        File.WriteAllText(vb, "Console.WriteLine(42)");
        string cs = DynCompTests.TempFile("open.cs");
        File.WriteAllText(cs, "int a = 1;");
        // Built fills the generated-source and error boxes first, so the empty checks below show
        // that opening a file clears them.
        using (var form = Built(Statements))
        {
            form.Show();
            var lang = Field<ToolStripComboBox>(form, "mnuLanguage");
            Answer(form, "ofdOpen", vb);
            Click(form, "mnuFileOpenSrc");
            // The .vb extension switched the language from C# to VB.
            Assert.Equal("VB", lang.SelectedItem);
            Assert.Equal("Console.WriteLine(42)", Box(form, "rtbUserSrc").Text);
            Assert.Equal("", Box(form, "rtbGenSrc").Text);
            Assert.Equal("", Box(form, "rtbError").Text);

            // A file that another program holds open for reading opens all the same.
            using (new FileStream(cs, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Answer(form, "ofdOpen", cs);
                Click(form, "mnuFileOpenSrc");
            }
            Assert.Equal("C#", lang.SelectedItem);
            Assert.Equal("int a = 1;", Box(form, "rtbUserSrc").Text);
        }
    }

    [Fact]
    public void SaveSourceWritesUserSourceUnderTheChosenLanguage()
    {
        string cs = DynCompTests.TempFile("saved.cs");
        string vb = DynCompTests.TempFile("saved.vb");
        using (var form = NewForm())
        {
            form.Show();
            Box(form, "rtbUserSrc").Text = Statements;
            // The save dialog's filter follows the language selected at the moment of saving.
            SaveThrough(form, "mnuFileSaveSrc", cs);
            Assert.Equal(Box(form, "rtbUserSrc").Text, File.ReadAllText(cs));
            Assert.Equal("C# files|*.cs", Field<SaveFileDialog>(form, "sfdSave").Filter);

            Field<ToolStripComboBox>(form, "mnuLanguage").SelectedItem = "VB";
            // The context-menu item on the errors page saves the user source the same way as the
            // File menu item.
            SaveThrough(form, "cmnuErrorsSaveSource", vb);
            Assert.Equal(Box(form, "rtbUserSrc").Text, File.ReadAllText(vb));
            Assert.Equal("VB files|*.vb", Field<SaveFileDialog>(form, "sfdSave").Filter);
        }
    }

    [Fact]
    public void SaveGeneratedSourceWritesTheGeneratedProgram()
    {
        string menu = DynCompTests.TempFile("generated.cs");
        string context = DynCompTests.TempFile("generated2.cs");
        using (var form = Built(Statements))
        {
            form.Show();
            SaveThrough(form, "mnuFileSaveGenSrc", menu);
            // The menu item and the context-menu item both write exactly the generated box's text.
            SaveThrough(form, "cmnuUserCodeSaveGenSource", context);
            Assert.Contains("namespace OpGenGo", File.ReadAllText(menu));
            Assert.Equal(Box(form, "rtbGenSrc").Text, File.ReadAllText(menu));
            Assert.Equal(Box(form, "rtbGenSrc").Text, File.ReadAllText(context));
        }
    }

    [Fact]
    public void SaveErrorsWritesTheErrorsWithoutColours()
    {
        string menu = DynCompTests.TempFile("build.err");
        string context = DynCompTests.TempFile("build2.err");
        using (var form = Built("int x = \"one\";"))
        {
            form.Show();
            SaveThrough(form, "mnuSaveErrors", menu);
            SaveThrough(form, "cmnuGenCodeSaveErrors", context);
            Assert.StartsWith("000 : [CS", File.ReadAllText(menu));
            // The file equals the box's plain Text, so the colours shown in the box are not
            // written out.
            Assert.Equal(Box(form, "rtbError").Text, File.ReadAllText(menu));
            Assert.Equal(Box(form, "rtbError").Text, File.ReadAllText(context));
        }
    }

    [Fact]
    public void SaveAssemblyCopiesTheCompiledProgram()
    {
        string menu = DynCompTests.TempFile("program.exe");
        string context = DynCompTests.TempFile("program2.exe");
        using (var form = Built(Statements))
        {
            form.Show();
            SaveThrough(form, "mnuFileSaveGenAssm", menu);
            SaveThrough(form, "cmnuErrorsSaveAssembly", context);
            // Both copies must be byte-for-byte equal to the exe the build produced.
            byte[] compiled = File.ReadAllBytes(DynCompTests.UserCodeExe);
            Assert.Equal(compiled, File.ReadAllBytes(menu));
            Assert.Equal(compiled, File.ReadAllBytes(context));
        }
    }

    [Fact]
    public void CutCopyAndPasteGoThroughTheClipboard()
    {
        using (var form = Built(Statements))
        {
            var user = Box(form, "rtbUserSrc");
            user.Text = "alpha beta";
            // Selects "alpha ", the first six characters.
            user.Select(0, 6);
            Click(form, "cmnuUserCodeCut");
            Assert.Equal("beta", user.Text);
            Assert.Equal("alpha ", Clipboard.GetText());
            user.Select(user.TextLength, 0);
            Click(form, "cmnuUserCodePaste");
            // A cut from a RichTextBox carries RTF, and Mono pastes RTF with a closing line break.
            Assert.Equal("betaalpha ", user.Text.TrimEnd('\n'));
            user.Select(0, 4);
            Click(form, "cmnuUserCodeCopy");
            Assert.Equal("beta", Clipboard.GetText());

            // After a successful build the generated source begins with "//" and the error box
            // with "***".
            Box(form, "rtbGenSrc").Select(0, 2);
            Click(form, "cmnuGenCodeCopy");
            Assert.Equal("//", Clipboard.GetText());
            Box(form, "rtbError").Select(0, 3);
            Click(form, "cmnuErrorsCopy");
            Assert.Equal("***", Clipboard.GetText());
        }
    }

    [Fact]
    public void DroppedFileOrTextIsPastedAtTheCaret()
    {
        string file = DynCompTests.TempFile("dropped.cs");
        File.WriteAllText(file, "from file");
        using (var form = NewForm())
        {
            var user = Box(form, "rtbUserSrc");
            user.Text = "[]";
            // The caret sits between the brackets, and a drop is inserted there.
            user.Select(1, 0);
            using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Drag(user, "OnDragDrop", DataFormats.FileDrop, new[] { file });
            }
            Assert.Equal("[from file]", user.Text);
            user.Select(0, 0);
            // A text drop goes in at the caret, now at the start.
            Drag(user, "OnDragDrop", DataFormats.Text, "text ");
            Assert.Equal("text [from file]", user.Text);

            // DragEnter offers Copy for a file list or text and None for any other format, such as
            // a bitmap.
            Assert.Equal(DragDropEffects.Copy, Drag(user, "OnDragEnter", DataFormats.FileDrop, new[] { file }).Effect);
            Assert.Equal(DragDropEffects.Copy, Drag(user, "OnDragEnter", DataFormats.Text, "text").Effect);
            Assert.Equal(DragDropEffects.None, Drag(user, "OnDragEnter", DataFormats.Bitmap, new Bitmap(1, 1)).Effect);
        }
    }

    [Fact]
    public void AltF4QuitsTheProgram()
    {
        // No using block: Application.Run shows the form and runs its message loop until it
        // closes.
        var form = NewForm();
        bool handled = false;
        var timer = new Timer { Interval = 100 };
        timer.Tick += delegate
        {
            timer.Dispose();
            handled = Press(form, form, Keys.Alt | Keys.F4);
            // If Alt+F4 is not handled, the form is closed here so Application.Run returns and the
            // test fails instead of hanging.
            if (!handled) form.Close();
        };
        timer.Start();
        Application.Run(form);
        Assert.True(handled);
        // Closing a form run by Application.Run disposes it, so IsDisposed shows the key really
        // closed it.
        Assert.True(form.IsDisposed);
    }
}
