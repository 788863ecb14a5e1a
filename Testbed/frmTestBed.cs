/*
 * Provides a desktop test bed where the user types, drops or opens C# or VB source, compiles it
 * with a DynComp.DynComp instance, reads the generated source and the compiler errors, and runs
 * the result. The constructor builds the controls, loads embedded fonts, derives tab stops and
 * wires the handlers. A Build, from the toolbar or from F5 on the hidden menu, goes through
 * ProcessCompile. ProcessCompile gives _DC the chosen language and the trimmed text, compiles,
 * fills the Generated Source and Errors tabs, and enables Run only when no errors came back. Any
 * later edit of the user text disables Run again. All save routines share one SaveFileDialog and
 * set its filter before each use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

using DynComp;

namespace Testbed
{
    public class frmTestBed : Form
    {
        /// <summary>
        /// Owns the three context menus, which are created with it, so disposing it in Dispose
        /// releases them.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStrip mnuMain;
        private System.Windows.Forms.ToolStripButton mnuRun;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripComboBox mnuLanguage;
        private System.Windows.Forms.ToolStripButton mnuBuild;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.TabControl tcTabs;
        private System.Windows.Forms.TabPage tpUserSrc;
        private System.Windows.Forms.TabPage tpGenSrc;
        private System.Windows.Forms.TabPage tpErr;
        private System.Windows.Forms.MenuStrip mnuReal;
        private System.Windows.Forms.ToolStripMenuItem mnuRealBuild;
        private System.Windows.Forms.ToolStripMenuItem mnuRealRun;
        private System.Windows.Forms.ContextMenuStrip cmnuUserCode;
        private System.Windows.Forms.ToolStripMenuItem cmnuUserCodeSaveSource;
        private System.Windows.Forms.ToolStripMenuItem cmnuUserCodeSaveAssembly;
        private System.Windows.Forms.OpenFileDialog ofdOpen;
        private System.Windows.Forms.SaveFileDialog sfdSave;
        private System.Windows.Forms.ToolStripDropDownButton mnuFile;
        private System.Windows.Forms.ToolStripMenuItem mnuFileOpenSrc;
        private System.Windows.Forms.ToolStripMenuItem mnuFileSaveGenSrc;
        private System.Windows.Forms.ToolStripMenuItem mnuFileSaveGenAssm;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem mnuFileQuit;
        /// <summary>
        /// Editable user source box; the generated-source and errors boxes are set read-only in
        /// InitializeComponent.
        /// </summary>
        private RTBExt rtbUserSrc;
        private RTBExt rtbGenSrc;
        private RTBExt rtbError;
        private System.Windows.Forms.ToolStripMenuItem cmnuUserCodeSaveErrors;
        private System.Windows.Forms.ToolStripMenuItem mnuSaveErrors;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem cmnuUserCodeCut;
        private System.Windows.Forms.ToolStripMenuItem cmnuUserCodeCopy;
        private System.Windows.Forms.ToolStripMenuItem cmnuUserCodePaste;
        private System.Windows.Forms.ContextMenuStrip cmnuGenCode;
        private System.Windows.Forms.ToolStripMenuItem cmnuGenCodeCopy;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem cmnuGenCodeSaveSource;
        private System.Windows.Forms.ToolStripMenuItem cmnuGenCodeSaveAssembly;
        private System.Windows.Forms.ToolStripMenuItem cmnuGenCodeSaveErrors;
        private System.Windows.Forms.ContextMenuStrip cmnuErrors;
        private System.Windows.Forms.ToolStripMenuItem cmnuErrorsCopy;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem cmnuErrorsSaveSource;
        private System.Windows.Forms.ToolStripMenuItem cmnuErrorsSaveAssembly;
        private System.Windows.Forms.ToolStripMenuItem cmnuErrorsSaveErrors;
        private System.Windows.Forms.ToolStripMenuItem cmnuUserCodeSaveGenSource;
        private System.Windows.Forms.ToolStripMenuItem cmnuGenCodeSaveGenSrc;
        private System.Windows.Forms.ToolStripMenuItem cmnuErrorsSaveGenSrc;
        private System.Windows.Forms.ToolStripMenuItem mnuFileSaveSrc;

        /// <summary>
        /// Holds the four embedded font files loaded in the constructor; the three text boxes take
        /// their font from its first family.
        /// </summary>
        private PrivateFontCollection _PFC;
        /// <summary>
        /// Compile engine shared by ProcessCompile, ProcessRun and SaveAssembly; it keeps the last
        /// source, results and built assembly between those calls.
        /// </summary>
        private DynComp.DynComp _DC;

        /// <summary>
        /// Set true when the last compile reported errors and false after a clean compile; a
        /// blank-source build leaves it unchanged.
        /// </summary>
        private bool _HasErrors;
        /// <summary>
        /// Tab stop step in pixels, measured once in the constructor from the rendered width of a
        /// tab character.
        /// </summary>
        private int _CWidth;

        #region Windows Form Designer generated code

        /// <summary>
        /// Disposes the components container when disposing is true; the base class then disposes
        /// the controls on the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the form; mnuBuild and mnuRun start disabled, mnuReal is hidden, and the
        /// context menu items get their click handlers in the constructor instead.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTestBed));
            this.mnuMain = new System.Windows.Forms.ToolStrip();
            this.mnuFile = new System.Windows.Forms.ToolStripDropDownButton();
            this.mnuFileOpenSrc = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFileSaveSrc = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFileSaveGenSrc = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFileSaveGenAssm = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSaveErrors = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuFileQuit = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuBuild = new System.Windows.Forms.ToolStripButton();
            this.mnuRun = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.mnuLanguage = new System.Windows.Forms.ToolStripComboBox();
            this.tcTabs = new System.Windows.Forms.TabControl();
            this.tpUserSrc = new System.Windows.Forms.TabPage();
            this.rtbUserSrc = new RTBExt();
            this.cmnuUserCode = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cmnuUserCodeCut = new System.Windows.Forms.ToolStripMenuItem();
            this.cmnuUserCodeCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.cmnuUserCodePaste = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.cmnuUserCodeSaveSource = new System.Windows.Forms.ToolStripMenuItem();
            this.cmnuUserCodeSaveGenSource = new System.Windows.Forms.ToolStripMenuItem();
            this.cmnuUserCodeSaveAssembly = new System.Windows.Forms.ToolStripMenuItem();
            this.cmnuUserCodeSaveErrors = new System.Windows.Forms.ToolStripMenuItem();
            this.tpGenSrc = new System.Windows.Forms.TabPage();
            this.rtbGenSrc = new RTBExt();
            this.cmnuGenCode = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cmnuGenCodeCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.cmnuGenCodeSaveSource = new System.Windows.Forms.ToolStripMenuItem();
            this.cmnuGenCodeSaveGenSrc = new System.Windows.Forms.ToolStripMenuItem();
            this.cmnuGenCodeSaveAssembly = new System.Windows.Forms.ToolStripMenuItem();
            this.cmnuGenCodeSaveErrors = new System.Windows.Forms.ToolStripMenuItem();
            this.tpErr = new System.Windows.Forms.TabPage();
            this.rtbError = new RTBExt();
            this.cmnuErrors = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cmnuErrorsCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.cmnuErrorsSaveSource = new System.Windows.Forms.ToolStripMenuItem();
            this.cmnuErrorsSaveGenSrc = new System.Windows.Forms.ToolStripMenuItem();
            this.cmnuErrorsSaveAssembly = new System.Windows.Forms.ToolStripMenuItem();
            this.cmnuErrorsSaveErrors = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuReal = new System.Windows.Forms.MenuStrip();
            this.mnuRealBuild = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRealRun = new System.Windows.Forms.ToolStripMenuItem();
            this.ofdOpen = new System.Windows.Forms.OpenFileDialog();
            this.sfdSave = new System.Windows.Forms.SaveFileDialog();
            this.mnuMain.SuspendLayout();
            this.tcTabs.SuspendLayout();
            this.tpUserSrc.SuspendLayout();
            this.cmnuUserCode.SuspendLayout();
            this.tpGenSrc.SuspendLayout();
            this.cmnuGenCode.SuspendLayout();
            this.tpErr.SuspendLayout();
            this.cmnuErrors.SuspendLayout();
            this.mnuReal.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnuMain
            // 
            this.mnuMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.mnuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFile,
            this.mnuBuild,
            this.mnuRun,
            this.toolStripSeparator1,
            this.toolStripLabel1,
            this.mnuLanguage});
            this.mnuMain.Location = new System.Drawing.Point(0, 0);
            this.mnuMain.Name = "mnuMain";
            this.mnuMain.Size = new System.Drawing.Size(603, 25);
            this.mnuMain.Stretch = true;
            this.mnuMain.TabIndex = 1;
            this.mnuMain.Text = "toolStrip1";
            // 
            // mnuFile
            // 
            this.mnuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFileOpenSrc,
            this.mnuFileSaveSrc,
            this.mnuFileSaveGenSrc,
            this.mnuFileSaveGenAssm,
            this.mnuSaveErrors,
            this.toolStripSeparator2,
            this.mnuFileQuit});
            this.mnuFile.Image = ((System.Drawing.Image)(resources.GetObject("mnuFile.Image")));
            this.mnuFile.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mnuFile.Name = "mnuFile";
            this.mnuFile.Size = new System.Drawing.Size(52, 22);
            this.mnuFile.Text = "File";
            // 
            // mnuFileOpenSrc
            // 
            this.mnuFileOpenSrc.Name = "mnuFileOpenSrc";
            this.mnuFileOpenSrc.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.mnuFileOpenSrc.Size = new System.Drawing.Size(280, 22);
            this.mnuFileOpenSrc.Text = "Open source file";
            this.mnuFileOpenSrc.Click += new System.EventHandler(this.mnuFileOpenSrc_Click);
            // 
            // mnuFileSaveSrc
            // 
            this.mnuFileSaveSrc.Name = "mnuFileSaveSrc";
            this.mnuFileSaveSrc.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.mnuFileSaveSrc.Size = new System.Drawing.Size(280, 22);
            this.mnuFileSaveSrc.Text = "Save source";
            this.mnuFileSaveSrc.Click += new System.EventHandler(this.mnuFileSaveSrc_Click);
            // 
            // mnuFileSaveGenSrc
            // 
            this.mnuFileSaveGenSrc.Name = "mnuFileSaveGenSrc";
            this.mnuFileSaveGenSrc.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift)
                        | System.Windows.Forms.Keys.S)));
            this.mnuFileSaveGenSrc.Size = new System.Drawing.Size(280, 22);
            this.mnuFileSaveGenSrc.Text = "Save Generated source";
            this.mnuFileSaveGenSrc.Click += new System.EventHandler(this.mnuFileSaveGenSrc_Click);
            // 
            // mnuFileSaveGenAssm
            // 
            this.mnuFileSaveGenAssm.Name = "mnuFileSaveGenAssm";
            this.mnuFileSaveGenAssm.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift)
                        | System.Windows.Forms.Keys.A)));
            this.mnuFileSaveGenAssm.Size = new System.Drawing.Size(280, 22);
            this.mnuFileSaveGenAssm.Text = "Save Generated Assembly";
            this.mnuFileSaveGenAssm.Click += new System.EventHandler(this.mnuFileSaveGenAssm_Click);
            // 
            // mnuSaveErrors
            // 
            this.mnuSaveErrors.Name = "mnuSaveErrors";
            this.mnuSaveErrors.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift)
                        | System.Windows.Forms.Keys.E)));
            this.mnuSaveErrors.Size = new System.Drawing.Size(280, 22);
            this.mnuSaveErrors.Text = "Save errors to file";
            this.mnuSaveErrors.Click += new System.EventHandler(this.mnuSaveErrors_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(277, 6);
            // 
            // mnuFileQuit
            // 
            this.mnuFileQuit.Name = "mnuFileQuit";
            this.mnuFileQuit.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.F4)));
            this.mnuFileQuit.Size = new System.Drawing.Size(280, 22);
            this.mnuFileQuit.Text = "Quit";
            this.mnuFileQuit.Click += new System.EventHandler(this.mnuFileQuit_Click);
            // 
            // mnuBuild
            // 
            this.mnuBuild.Enabled = false;
            this.mnuBuild.Image = ((System.Drawing.Image)(resources.GetObject("mnuBuild.Image")));
            this.mnuBuild.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mnuBuild.Name = "mnuBuild";
            this.mnuBuild.Size = new System.Drawing.Size(72, 22);
            this.mnuBuild.Text = "Build [F5]";
            this.mnuBuild.Click += new System.EventHandler(this.mnuBuild_Click);
            // 
            // mnuRun
            // 
            this.mnuRun.Enabled = false;
            this.mnuRun.Image = ((System.Drawing.Image)(resources.GetObject("mnuRun.Image")));
            this.mnuRun.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mnuRun.Name = "mnuRun";
            this.mnuRun.Size = new System.Drawing.Size(99, 22);
            this.mnuRun.Text = "Run [Shift+F5]";
            this.mnuRun.Click += new System.EventHandler(this.mnuRun_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(79, 22);
            this.toolStripLabel1.Text = "User Language";
            // 
            // mnuLanguage
            // 
            this.mnuLanguage.Name = "mnuLanguage";
            this.mnuLanguage.Size = new System.Drawing.Size(121, 25);
            // 
            // tcTabs
            // 
            this.tcTabs.Controls.Add(this.tpUserSrc);
            this.tcTabs.Controls.Add(this.tpGenSrc);
            this.tcTabs.Controls.Add(this.tpErr);
            this.tcTabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcTabs.Location = new System.Drawing.Point(0, 25);
            this.tcTabs.Name = "tcTabs";
            this.tcTabs.SelectedIndex = 0;
            this.tcTabs.Size = new System.Drawing.Size(603, 379);
            this.tcTabs.TabIndex = 0;
            // 
            // tpUserSrc
            // 
            this.tpUserSrc.Controls.Add(this.rtbUserSrc);
            this.tpUserSrc.Location = new System.Drawing.Point(4, 22);
            this.tpUserSrc.Name = "tpUserSrc";
            this.tpUserSrc.Padding = new System.Windows.Forms.Padding(3);
            this.tpUserSrc.Size = new System.Drawing.Size(595, 353);
            this.tpUserSrc.TabIndex = 0;
            this.tpUserSrc.Text = "User Source";
            this.tpUserSrc.UseVisualStyleBackColor = true;
            // 
            // rtbUserSrc
            // 
            this.rtbUserSrc.AcceptsTab = true;
            this.rtbUserSrc.AutoWordSelection = true;
            this.rtbUserSrc.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.rtbUserSrc.BulletIndent = 4;
            this.rtbUserSrc.ContextMenuStrip = this.cmnuUserCode;
            this.rtbUserSrc.DetectUrls = false;
            this.rtbUserSrc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtbUserSrc.Location = new System.Drawing.Point(3, 3);
            this.rtbUserSrc.Name = "rtbUserSrc";
            this.rtbUserSrc.ShowSelectionMargin = true;
            this.rtbUserSrc.Size = new System.Drawing.Size(589, 347);
            this.rtbUserSrc.TabIndex = 0;
            this.rtbUserSrc.Text = "";
            this.rtbUserSrc.WordWrap = false;
            // 
            // cmnuUserCode
            // 
            this.cmnuUserCode.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmnuUserCodeCut,
            this.cmnuUserCodeCopy,
            this.cmnuUserCodePaste,
            this.toolStripSeparator3,
            this.cmnuUserCodeSaveSource,
            this.cmnuUserCodeSaveGenSource,
            this.cmnuUserCodeSaveAssembly,
            this.cmnuUserCodeSaveErrors});
            this.cmnuUserCode.Name = "cmnuOptions";
            this.cmnuUserCode.Size = new System.Drawing.Size(229, 164);
            // 
            // cmnuUserCodeCut
            // 
            this.cmnuUserCodeCut.Name = "cmnuUserCodeCut";
            this.cmnuUserCodeCut.Size = new System.Drawing.Size(228, 22);
            this.cmnuUserCodeCut.Text = "Cut";
            // 
            // cmnuUserCodeCopy
            // 
            this.cmnuUserCodeCopy.Name = "cmnuUserCodeCopy";
            this.cmnuUserCodeCopy.Size = new System.Drawing.Size(228, 22);
            this.cmnuUserCodeCopy.Text = "Copy";
            // 
            // cmnuUserCodePaste
            // 
            this.cmnuUserCodePaste.Name = "cmnuUserCodePaste";
            this.cmnuUserCodePaste.Size = new System.Drawing.Size(228, 22);
            this.cmnuUserCodePaste.Text = "Paste";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(225, 6);
            // 
            // cmnuUserCodeSaveSource
            // 
            this.cmnuUserCodeSaveSource.Name = "cmnuUserCodeSaveSource";
            this.cmnuUserCodeSaveSource.Size = new System.Drawing.Size(228, 22);
            this.cmnuUserCodeSaveSource.Text = "Save source as ...";
            // 
            // cmnuUserCodeSaveGenSource
            // 
            this.cmnuUserCodeSaveGenSource.Name = "cmnuUserCodeSaveGenSource";
            this.cmnuUserCodeSaveGenSource.Size = new System.Drawing.Size(228, 22);
            this.cmnuUserCodeSaveGenSource.Text = "Save Generated Source as ...";
            // 
            // cmnuUserCodeSaveAssembly
            // 
            this.cmnuUserCodeSaveAssembly.Name = "cmnuUserCodeSaveAssembly";
            this.cmnuUserCodeSaveAssembly.Size = new System.Drawing.Size(228, 22);
            this.cmnuUserCodeSaveAssembly.Text = "Save Assembly as ...";
            // 
            // cmnuUserCodeSaveErrors
            // 
            this.cmnuUserCodeSaveErrors.Name = "cmnuUserCodeSaveErrors";
            this.cmnuUserCodeSaveErrors.Size = new System.Drawing.Size(228, 22);
            this.cmnuUserCodeSaveErrors.Text = "Save errors as ...";
            // 
            // tpGenSrc
            // 
            this.tpGenSrc.Controls.Add(this.rtbGenSrc);
            this.tpGenSrc.Location = new System.Drawing.Point(4, 22);
            this.tpGenSrc.Name = "tpGenSrc";
            this.tpGenSrc.Padding = new System.Windows.Forms.Padding(3);
            this.tpGenSrc.Size = new System.Drawing.Size(595, 353);
            this.tpGenSrc.TabIndex = 1;
            this.tpGenSrc.Text = "Generated Source";
            this.tpGenSrc.UseVisualStyleBackColor = true;
            // 
            // rtbGenSrc
            // 
            this.rtbGenSrc.AcceptsTab = true;
            this.rtbGenSrc.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.rtbGenSrc.AutoWordSelection = true;
            this.rtbGenSrc.BackColor = System.Drawing.SystemColors.Window;
            this.rtbGenSrc.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.rtbGenSrc.BulletIndent = 4;
            this.rtbGenSrc.ContextMenuStrip = this.cmnuGenCode;
            this.rtbGenSrc.DetectUrls = false;
            this.rtbGenSrc.Location = new System.Drawing.Point(3, 3);
            this.rtbGenSrc.Name = "rtbGenSrc";
            this.rtbGenSrc.ReadOnly = true;
            this.rtbGenSrc.ShowSelectionMargin = true;
            this.rtbGenSrc.Size = new System.Drawing.Size(589, 347);
            this.rtbGenSrc.TabIndex = 0;
            this.rtbGenSrc.Text = "";
            this.rtbGenSrc.WordWrap = false;
            // 
            // cmnuGenCode
            // 
            this.cmnuGenCode.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmnuGenCodeCopy,
            this.toolStripSeparator4,
            this.cmnuGenCodeSaveSource,
            this.cmnuGenCodeSaveGenSrc,
            this.cmnuGenCodeSaveAssembly,
            this.cmnuGenCodeSaveErrors});
            this.cmnuGenCode.Name = "cmnuOptions";
            this.cmnuGenCode.Size = new System.Drawing.Size(228, 120);
            // 
            // cmnuGenCodeCopy
            // 
            this.cmnuGenCodeCopy.Name = "cmnuGenCodeCopy";
            this.cmnuGenCodeCopy.Size = new System.Drawing.Size(227, 22);
            this.cmnuGenCodeCopy.Text = "Copy";
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(224, 6);
            // 
            // cmnuGenCodeSaveSource
            // 
            this.cmnuGenCodeSaveSource.Name = "cmnuGenCodeSaveSource";
            this.cmnuGenCodeSaveSource.Size = new System.Drawing.Size(227, 22);
            this.cmnuGenCodeSaveSource.Text = "Save source as ...";
            // 
            // cmnuGenCodeSaveGenSrc
            // 
            this.cmnuGenCodeSaveGenSrc.Name = "cmnuGenCodeSaveGenSrc";
            this.cmnuGenCodeSaveGenSrc.Size = new System.Drawing.Size(227, 22);
            this.cmnuGenCodeSaveGenSrc.Text = "Save Generated source as ...";
            // 
            // cmnuGenCodeSaveAssembly
            // 
            this.cmnuGenCodeSaveAssembly.Name = "cmnuGenCodeSaveAssembly";
            this.cmnuGenCodeSaveAssembly.Size = new System.Drawing.Size(227, 22);
            this.cmnuGenCodeSaveAssembly.Text = "Save Assembly as ...";
            // 
            // cmnuGenCodeSaveErrors
            // 
            this.cmnuGenCodeSaveErrors.Name = "cmnuGenCodeSaveErrors";
            this.cmnuGenCodeSaveErrors.Size = new System.Drawing.Size(227, 22);
            this.cmnuGenCodeSaveErrors.Text = "Save errors as ...";
            // 
            // tpErr
            // 
            this.tpErr.Controls.Add(this.rtbError);
            this.tpErr.Location = new System.Drawing.Point(4, 22);
            this.tpErr.Name = "tpErr";
            this.tpErr.Padding = new System.Windows.Forms.Padding(3);
            this.tpErr.Size = new System.Drawing.Size(595, 353);
            this.tpErr.TabIndex = 2;
            this.tpErr.Text = "Errors";
            this.tpErr.UseVisualStyleBackColor = true;
            // 
            // rtbError
            // 
            this.rtbError.AcceptsTab = true;
            this.rtbError.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.rtbError.AutoWordSelection = true;
            this.rtbError.BackColor = System.Drawing.SystemColors.Window;
            this.rtbError.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.rtbError.BulletIndent = 4;
            this.rtbError.ContextMenuStrip = this.cmnuErrors;
            this.rtbError.DetectUrls = false;
            this.rtbError.Location = new System.Drawing.Point(3, 3);
            this.rtbError.Name = "rtbError";
            this.rtbError.ReadOnly = true;
            this.rtbError.ShowSelectionMargin = true;
            this.rtbError.Size = new System.Drawing.Size(589, 347);
            this.rtbError.TabIndex = 0;
            this.rtbError.Text = "";
            this.rtbError.WordWrap = false;
            // 
            // cmnuErrors
            // 
            this.cmnuErrors.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmnuErrorsCopy,
            this.toolStripSeparator5,
            this.cmnuErrorsSaveSource,
            this.cmnuErrorsSaveGenSrc,
            this.cmnuErrorsSaveAssembly,
            this.cmnuErrorsSaveErrors});
            this.cmnuErrors.Name = "cmnuOptions";
            this.cmnuErrors.Size = new System.Drawing.Size(228, 120);
            // 
            // cmnuErrorsCopy
            // 
            this.cmnuErrorsCopy.Name = "cmnuErrorsCopy";
            this.cmnuErrorsCopy.Size = new System.Drawing.Size(227, 22);
            this.cmnuErrorsCopy.Text = "Copy";
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(224, 6);
            // 
            // cmnuErrorsSaveSource
            // 
            this.cmnuErrorsSaveSource.Name = "cmnuErrorsSaveSource";
            this.cmnuErrorsSaveSource.Size = new System.Drawing.Size(227, 22);
            this.cmnuErrorsSaveSource.Text = "Save source as ...";
            // 
            // cmnuErrorsSaveGenSrc
            // 
            this.cmnuErrorsSaveGenSrc.Name = "cmnuErrorsSaveGenSrc";
            this.cmnuErrorsSaveGenSrc.Size = new System.Drawing.Size(227, 22);
            this.cmnuErrorsSaveGenSrc.Text = "Save Generated source as ...";
            // 
            // cmnuErrorsSaveAssembly
            // 
            this.cmnuErrorsSaveAssembly.Name = "cmnuErrorsSaveAssembly";
            this.cmnuErrorsSaveAssembly.Size = new System.Drawing.Size(227, 22);
            this.cmnuErrorsSaveAssembly.Text = "Save Assembly as ...";
            // 
            // cmnuErrorsSaveErrors
            // 
            this.cmnuErrorsSaveErrors.Name = "cmnuErrorsSaveErrors";
            this.cmnuErrorsSaveErrors.Size = new System.Drawing.Size(227, 22);
            this.cmnuErrorsSaveErrors.Text = "Save errors as ...";
            // 
            // mnuReal
            // 
            this.mnuReal.Location = new System.Drawing.Point(0, 0);
            this.mnuReal.Name = "mnuReal";
            this.mnuReal.Size = new System.Drawing.Size(603, 24);
            this.mnuReal.TabIndex = 3;
            this.mnuReal.Text = "menuStrip1";
            this.mnuReal.Visible = false;
            // 
            // mnuRealBuild
            // 
            this.mnuRealBuild.Name = "mnuRealBuild";
            this.mnuRealBuild.ShortcutKeys = System.Windows.Forms.Keys.F5;
            this.mnuRealBuild.Size = new System.Drawing.Size(41, 20);
            this.mnuRealBuild.Text = "Build";
            this.mnuRealBuild.Click += new System.EventHandler(this.mnuRealBuild_Click);
            // 
            // mnuRealRun
            // 
            this.mnuRealRun.Name = "mnuRealRun";
            this.mnuRealRun.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.F5)));
            this.mnuRealRun.Size = new System.Drawing.Size(38, 20);
            this.mnuRealRun.Text = "Run";
            this.mnuRealRun.Click += new System.EventHandler(this.mnuRealRun_Click);
            this.mnuReal.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuRealBuild,
            this.mnuRealRun});
            // 
            // ofdOpen
            // 
            this.ofdOpen.Filter = "C# files and VB files|*.cs;*.vb";
            this.ofdOpen.Title = "Open user source";
            // 
            // sfdSave
            // 
            this.sfdSave.DefaultExt = "exe";
            this.sfdSave.Title = "Save compiled Assembly";
            // 
            // frmTestBed
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(603, 404);
            this.Controls.Add(this.tcTabs);
            this.Controls.Add(this.mnuMain);
            this.Controls.Add(this.mnuReal);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(611, 438);
            this.Name = "frmTestBed";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Code Test Bed";
            this.mnuMain.ResumeLayout(false);
            this.mnuMain.PerformLayout();
            this.tcTabs.ResumeLayout(false);
            this.tpUserSrc.ResumeLayout(false);
            this.cmnuUserCode.ResumeLayout(false);
            this.tpGenSrc.ResumeLayout(false);
            this.cmnuGenCode.ResumeLayout(false);
            this.tpErr.ResumeLayout(false);
            this.cmnuErrors.ResumeLayout(false);
            this.mnuReal.ResumeLayout(false);
            this.mnuReal.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region Initialization Code

        /// <summary>
        /// Marked unsafe because the font bytes are pinned with fixed to pass a raw pointer to
        /// AddMemoryFont. InitializeComponent must run first, since every step below uses the
        /// controls it creates.
        /// </summary>
        public unsafe frmTestBed()
        {
            InitializeComponent();

            // add the language support information
            mnuLanguage.Items.Add("C#");
            mnuLanguage.Items.Add("VB");
            // ProcessCompile and SaveSource call SelectedItem.ToString(), so a selection is made
            // here before either can run.
            mnuLanguage.SelectedIndex = 0;

            _PFC = new PrivateFontCollection();
            Stream font_file;
            byte[] font_data;

            // Each font resource is read whole into a byte array sized from the stream length,
            // then the stream is closed before the bytes are registered.
            font_file = GetType().Assembly.GetManifestResourceStream("Testbed.Fonts.Anonymous Pro B.ttf");
            font_data = new byte[font_file.Length];
            font_file.Read(font_data, 0, (int)font_file.Length);
            font_file.Close();
            // fixed pins the array so the pointer stays valid for the length of the AddMemoryFont
            // call.
            fixed (byte* pFontData = font_data)
            {
                _PFC.AddMemoryFont((IntPtr)pFontData, font_data.Length);
            }

            // Same load and register steps, repeated for each of the other three embedded font
            // files.
            font_file = GetType().Assembly.GetManifestResourceStream("Testbed.Fonts.Anonymous Pro BI.ttf");
            font_data = new byte[font_file.Length];
            font_file.Read(font_data, 0, (int)font_file.Length);
            font_file.Close();
            fixed (byte* pFontData = font_data)
            {
                _PFC.AddMemoryFont((IntPtr)pFontData, font_data.Length);
            }

            font_file = GetType().Assembly.GetManifestResourceStream("Testbed.Fonts.Anonymous Pro I.ttf");
            font_data = new byte[font_file.Length];
            font_file.Read(font_data, 0, (int)font_file.Length);
            font_file.Close();
            fixed (byte* pFontData = font_data)
            {
                _PFC.AddMemoryFont((IntPtr)pFontData, font_data.Length);
            }

            font_file = GetType().Assembly.GetManifestResourceStream("Testbed.Fonts.Anonymous Pro.ttf");
            font_data = new byte[font_file.Length];
            font_file.Read(font_data, 0, (int)font_file.Length);
            font_file.Close();
            fixed (byte* pFontData = font_data)
            {
                _PFC.AddMemoryFont((IntPtr)pFontData, font_data.Length);
            }

            // set various RTBs to our default font
            rtbError.Font = new System.Drawing.Font(_PFC.Families[0].Name, 10);
            // Families[0] needs at least one font to have loaded; all three boxes get the same
            // 10-point face.
            rtbGenSrc.Font = new System.Drawing.Font(_PFC.Families[0].Name, 10);
            rtbUserSrc.Font = new System.Drawing.Font(_PFC.Families[0].Name, 10);

            // set the custom tab stops for proper code formatting
            // calculate character size and tab stop spacings
            rtbError.Text = "a\tb";
            // Index 1 is the tab and index 2 is the 'b', so the X difference is the pixel width
            // the tab occupies under the box's default stops.
            Point p1 = rtbError.GetPositionFromCharIndex(1);
            Point p2 = rtbError.GetPositionFromCharIndex(2);
            // For example, a 49-pixel tab gives (49 + 1) / 2 = 25 with integer division, so
            // _CWidth is 25.
            _CWidth = p2.X - p1.X + 1;
            _CWidth /= 2;
            // Removes the probe text so the Errors tab starts empty.
            rtbError.Clear();
            rtbError.Invalidate();

            // Twenty stops at multiples of _CWidth; with 25 they fall at 0, 25, 50 and so on up to
            // 475.
            int[] Tabs = new int[20];
            for (int i = 0; i < 20; i++)
            {
                Tabs[i] = _CWidth * i;
            }

            // modify each RTB control
            rtbUserSrc.SelectionTabs = Tabs;
            // All three boxes share the same stop array.
            rtbGenSrc.SelectionTabs = Tabs;
            rtbError.SelectionTabs = Tabs;

            // set up event linkage between the controls and id's
            this.Load += new System.EventHandler(this.frmTestBed_Load);
            // Context menu items are wired here rather than in InitializeComponent; the Cut, Copy
            // and Paste items route through CutFrom, CopyFrom and PasteTo.
            this.cmnuErrorsCopy.Click += new System.EventHandler(this.ErrorsCopy_Click);
            this.cmnuGenCodeCopy.Click += new System.EventHandler(this.GenSourceCopy_Click);
            this.cmnuUserCodeCopy.Click += new System.EventHandler(this.UserCodeCopy_Click);
            this.cmnuUserCodeCut.Click += new System.EventHandler(this.UserCodeCut_Click);
            this.cmnuUserCodePaste.Click += new System.EventHandler(this.UserCodePaste_Click);
            // save assembly
            this.cmnuErrorsSaveAssembly.Click += new System.EventHandler(this.SaveAssembly_Click);
            // Each save action uses one shared handler for all three context menus, so its result
            // does not depend on which tab the menu was opened from.
            this.cmnuGenCodeSaveAssembly.Click += new System.EventHandler(this.SaveAssembly_Click);
            this.cmnuUserCodeSaveAssembly.Click
                    += new System.EventHandler(this.SaveAssembly_Click);
            // save errors
            this.cmnuErrorsSaveErrors.Click += new System.EventHandler(this.SaveErrors_Click);
            this.cmnuGenCodeSaveErrors.Click
                    += new System.EventHandler(this.SaveErrors_Click);
            this.cmnuUserCodeSaveErrors.Click
                    += new System.EventHandler(this.SaveErrors_Click);
            // save gen source
            this.cmnuErrorsSaveGenSrc.Click += new System.EventHandler(this.SaveGenSrc_Click);
            this.cmnuGenCodeSaveGenSrc.Click
                    += new System.EventHandler(this.SaveGenSrc_Click);
            this.cmnuUserCodeSaveGenSource.Click
                    += new System.EventHandler(this.SaveGenSrc_Click);
            // save user source
            this.cmnuErrorsSaveSource.Click += new System.EventHandler(this.SaveSource_Click);
            this.cmnuGenCodeSaveSource.Click
                    += new System.EventHandler(this.SaveSource_Click);
            this.cmnuUserCodeSaveSource.Click
                    += new System.EventHandler(this.SaveSource_Click);

            // enable drag and drop for the user source
            this.rtbUserSrc.AllowDrop = true;
            // Drag and drop on the user source accepts files and plain text; DragEnter decides
            // which drags are allowed.
            this.rtbUserSrc.DragDrop
                    += new System.Windows.Forms.DragEventHandler(this.rtbUserSrc_DragDrop);
            this.rtbUserSrc.DragEnter
                    += new System.Windows.Forms.DragEventHandler(this.rtbUserSrc_DragEnter);

            // system button icons
            Icon icon;
            Assembly thisExe;

            // The toolbar images loaded from resx in InitializeComponent are replaced here with
            // bitmaps made from embedded icons. ToBitmap makes a new bitmap, so the icon and its
            // stream can be released right after.
            thisExe = Assembly.GetExecutingAssembly();
            Stream file;

            file = thisExe.GetManifestResourceStream("Testbed.Images.Build.ico");
            icon = new Icon(file);
            mnuBuild.Image = icon.ToBitmap();
            icon.Dispose();
            file.Close();

            file = thisExe.GetManifestResourceStream("Testbed.Images.File.ico");
            icon = new Icon(file);
            mnuFile.Image = icon.ToBitmap();
            icon.Dispose();
            file.Close();

            file = thisExe.GetManifestResourceStream("Testbed.Images.Execute.ico");
            icon = new Icon(file);
            mnuRun.Image = icon.ToBitmap();
            icon.Dispose();
            file.Close();

            // Created before any Build can run, because Build stays disabled until the user source
            // has text.
            _DC = new DynComp.DynComp();
            // The open dialog starts in a Samples folder beside the executable.
            ofdOpen.InitialDirectory = string.Format("{0}\\{1}",
                                                        System.IO.Path.GetDirectoryName(thisExe.Location),
                                                        "Samples");

            // Attached after setup, so every later change to the user text runs the Build and Run
            // enabling logic, including text loaded by OpenUserSource or inserted by a drop.
            this.rtbUserSrc.TextChanged += new System.EventHandler(this.rtbUserSrc_TextChanged);

            // now override the framework on the tpUserSrc.GotFocus event
            this.tpUserSrc.GotFocus += new EventHandler(this.tpUserSrc_GotFocus);
        }

        /// <summary>
        /// A file drop is handled first and uses only the first of the dropped paths; a text drop
        /// is handled only when no file list is present. Both insert at the caret through PasteTo.
        /// </summary>
        private void rtbUserSrc_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                string[] strs = (string[])e.Data.GetData(DataFormats.FileDrop, true);

                // The whole file is read as text, whatever its extension; the language selection
                // is not changed here.
                FileStream fs = new FileStream(strs[0], FileMode.Open, FileAccess.Read);
                StreamReader sr = new StreamReader(fs);
                string Txt = sr.ReadToEnd();
                sr.Close();

                // The dropped text goes through the clipboard so that PasteTo inserts it at the
                // caret like a normal paste. This replaces whatever the user had on the clipboard.
                // The clipboard takes no empty text, so an empty file inserts nothing.
                if (Txt.Length == 0) return;
                Clipboard.SetText(Txt);
                PasteTo(rtbUserSrc);
                return;
            }
            if (e.Data.GetDataPresent(DataFormats.Text, false))
            {
                // Dropped text also replaces the clipboard contents before it is pasted.
                string Txt = (string)e.Data.GetData(DataFormats.Text, false);
                Clipboard.SetText(Txt);
                PasteTo(rtbUserSrc);
            }
        }

        /// <summary>
        /// Offers Copy only for file lists or text; with None the drop is refused and DragDrop is
        /// not raised.
        /// </summary>
        private void rtbUserSrc_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true) ||
                e.Data.GetDataPresent(DataFormats.Text, false))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        // not sure why, but this takes a little while, so let the window get activated and then set the focus
        private void frmTestBed_Load(object sender, EventArgs e)
        {
            this.tcTabs.SelectTab(this.tpUserSrc);
            // The lookup uses the control's Name string, so it depends on the name set in
            // InitializeComponent.
            this.tpUserSrc.Controls["rtbUserSrc"].Select();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Any edit disables Run, because the last built assembly no longer matches the text. Build
        /// is enabled only when text other than whitespace remains; for example, "  \n" trims to
        /// empty and disables Build.
        /// </summary>
        private void rtbUserSrc_TextChanged(object sender, EventArgs e)
        {
            this.mnuRun.Enabled = false;
            if (this.rtbUserSrc.Text.Trim().Length > 0)
            {
                this.mnuBuild.Enabled = true;
            }
            else
            {
                this.mnuBuild.Enabled = false;
            }
        }

        private void tpUserSrc_GotFocus(object sender, EventArgs e)
        {
            // Sends focus from the tab page to the editor inside it, found by its Name.
            tpUserSrc.Controls["rtbUserSrc"].Focus();
        }

        // menu items everyone
        private void mnuFileOpenSrc_Click(object sender, EventArgs e)
        {
            OpenUserSource();
        }

        private void mnuFileSaveSrc_Click(object sender, EventArgs e)
        {
            SaveUserSource();
        }

        private void mnuFileSaveGenSrc_Click(object sender, EventArgs e)
        {
            SaveGeneratedSource();
        }

        private void mnuFileSaveGenAssm_Click(object sender, EventArgs e)
        {
            SaveAssembly();
        }

        private void mnuSaveErrors_Click(object sender, EventArgs e)
        {
            SaveErrorFile();
        }

        private void mnuFileQuit_Click(object sender, EventArgs e)
        {
            // Application.Exit closes every open form and ends the message loop.
            Application.Exit();
        }

        /// <summary>
        /// The toolbar is disabled while compiling so a second Build or Run cannot start before
        /// this one finishes. The Errors tab is shown whether or not the compile fails, before
        /// it is written, so the colours written to it are kept.
        /// </summary>
        private void mnuBuild_Click(object sender, EventArgs e)
        {
            this.mnuMain.Enabled = false;
            tcTabs.SelectTab(tpErr);
            ProcessCompile();
            this.mnuMain.Enabled = true;
        }

        /// <summary>
        /// RunCode executes on the UI thread, so the toolbar stays disabled until it returns.
        /// </summary>
        private void mnuRun_Click(object sender, EventArgs e)
        {
            this.mnuMain.Enabled = false;
            ProcessRun();
            this.mnuMain.Enabled = true;
        }

        /// <summary>
        /// The hidden menu strip exists only to carry the F5 and Shift+F5 shortcuts, which a
        /// ToolStrip button cannot hold. Its handlers forward to the toolbar handlers, Run only
        /// while the toolbar's Run is enabled.
        /// </summary>
        private void mnuRealBuild_Click(object sender, EventArgs e)
        {
            mnuBuild_Click(sender, e);
        }

        private void mnuRealRun_Click(object sender, EventArgs e)
        {
            if (mnuRun.Enabled) mnuRun_Click(sender, e);
        }

        private void SaveAssembly_Click(object sender, EventArgs e)
        {
            SaveAssembly();
        }

        private void SaveSource_Click(object sender, EventArgs e)
        {
            // Every "Save source" item saves the user box, whichever tab's menu it came from.
            SaveSource(rtbUserSrc);
        }

        private void SaveGenSrc_Click(object sender, EventArgs e)
        {
            SaveSource(rtbGenSrc);
        }

        private void SaveErrors_Click(object sender, EventArgs e)
        {
            SaveErrorFile();
        }

        private void UserCodeCopy_Click(object sender, EventArgs e)
        {
            CopyFrom(rtbUserSrc);
        }

        private void UserCodeCut_Click(object sender, EventArgs e)
        {
            CutFrom(rtbUserSrc);
        }

        private void UserCodePaste_Click(object sender, EventArgs e)
        {
            PasteTo(rtbUserSrc);
        }

        private void GenSourceCopy_Click(object sender, EventArgs e)
        {
            CopyFrom(rtbGenSrc);
        }

        private void ErrorsCopy_Click(object sender, EventArgs e)
        {
            CopyFrom(rtbError);
        }

        #endregion

        #region Routines

        private void ProcessCompile()
        {
            // Both output panes are cleared first, so a blank source leaves them empty and leaves
            // Run and _HasErrors as they were.
            this.rtbError.Clear();
            this.rtbGenSrc.Clear();

            // convert text to string
            string srctxt = this.rtbUserSrc.Text.Trim();

            if (srctxt.Length > 0)
            {
                // Language and source must be set before CompileSource; the language passed is the
                // combo's text, "C#" or "VB".
                _DC.ProviderLanguage = mnuLanguage.SelectedItem.ToString();
                _DC.Source = srctxt;
                _DC.CompileSource();

                // The generated source is shown even when the compile failed.
                this.rtbGenSrc.Text = _DC.GeneratedSource;
                if (_DC.Results.Errors.Count > 0)
                {
                    this.mnuRun.Enabled = false;
                    _HasErrors = true;

                    for (int i = 0; i < _DC.Results.Errors.Count; i++)
                    {
                        // Each error becomes one line: the index padded to three digits, then the
                        // error number in brackets, then the text. Error 7 with number CS1002
                        // starts "007 : [CS1002] ". Indexes of 1000 or more print four digits.
                        rtbError.Write(string.Format("{0:000}", i), Color.Tomato);
                        rtbError.Write(" : ", Color.Black);
                        rtbError.Write(string.Format("[{0}] ", _DC.Results.Errors[i].ErrorNumber),
                                            Color.Blue);
                        rtbError.WriteLine(_DC.Results.Errors[i].ErrorText, Color.Black);
                    }
                }
                else
                {
                    // Run is enabled only here, after a compile with no errors.
                    this.mnuRun.Enabled = true;
                    _HasErrors = false;
                    rtbError.WriteLine("*** No errors detected.", Color.Green);
                }
            }
        }

        private void ProcessRun()
        {
            // Runs whatever _DC last compiled; the toolbar only allows this after a clean build
            // with no edits since.
            _DC.RunCode();
        }

        // opens a C# or VB source file
        private void OpenUserSource()
        {
            // On OK all three boxes are cleared before the new file is read.
            if (ofdOpen.ShowDialog(this) == DialogResult.OK)
            {
                this.rtbUserSrc.Clear();
                this.rtbGenSrc.Clear();
                this.rtbError.Clear();

                string srcname = ofdOpen.FileName;

                // set the language correctly
                if (".cs".Equals(System.IO.Path.GetExtension(srcname),
                                StringComparison.OrdinalIgnoreCase))
                {
                    this.mnuLanguage.SelectedItem = "C#";
                }
                else
                {
                    this.mnuLanguage.SelectedItem = "VB";
                }

                // file was found, open it and read the text
                Stream file = new FileStream(srcname, FileMode.Open, FileAccess.Read);
                StreamReader reader = new StreamReader(file);
                // Setting Text raises TextChanged, so Run is disabled and Build follows whether
                // the file has text.
                this.rtbUserSrc.Text = reader.ReadToEnd();

                // Closing the reader also closes the underlying FileStream.
                reader.Close();
            }
        }

        private void SaveAssembly()
        {
            // The shared save dialog keeps its Filter and Title between uses. Each save routine
            // therefore sets its own filter and title first.
            sfdSave.Filter = "Exe files|*.exe";
            sfdSave.Title = "Save compiled Assembly";
            sfdSave.FilterIndex = 1;

            if (sfdSave.ShowDialog(this) == DialogResult.OK)
            {
                string SaveFileName = sfdSave.FileName;
                // StoreCopy reports failure by returning false, which is shown to the user rather
                // than thrown.
                if (!_DC.StoreCopy(SaveFileName))
                {
                    MessageBox.Show(this, "Unable to save a copy of the assembly.",
                                                "Error during save", MessageBoxButtons.OK);
                }
            }
        }

        private void SaveGeneratedSource()
        {
            SaveSource(rtbGenSrc);
        }

        private void SaveUserSource()
        {
            SaveSource(rtbUserSrc);
        }

        /// <summary>
        /// The filter and title follow the current language selection, not which box is being
        /// saved, so generated source is also offered a .cs or .vb name.
        /// </summary>
        private void SaveSource(RTBExt Src)
        {
            // figure out the language of the source file
            if (this.mnuLanguage.SelectedItem.ToString() == "C#")
            {
                sfdSave.Filter = "C# files|*.cs";
                sfdSave.Title = "Save C# source file";
            }
            else
            {
                sfdSave.Filter = "VB files|*.vb";
                sfdSave.Title = "Save VB source file";
            }

            if (sfdSave.ShowDialog(this) == DialogResult.OK)
            {
                string SaveFileName = sfdSave.FileName;

                // FileMode.Create overwrites an existing file from the start.
                Stream file = new FileStream(SaveFileName, FileMode.Create);
                StreamWriter writer = new StreamWriter(file);
                writer.Write(Src.Text);
                writer.Flush();
                writer.Close();
            }
        }
        /// <summary>
        /// Writes the errors box's plain Text, so the colours added by ProcessCompile are not
        /// saved.
        /// </summary>
        private void SaveErrorFile()
        {
            sfdSave.Filter = "Error files|*.err";
            sfdSave.Title = "Save errors to file";
            sfdSave.FilterIndex = 1;

            if (sfdSave.ShowDialog(this) == DialogResult.OK)
            {
                string SaveFileName = sfdSave.FileName;

                Stream file = new FileStream(SaveFileName, FileMode.Create);
                StreamWriter writer = new StreamWriter(file);
                writer.Write(rtbError.Text);
                writer.Flush();
                writer.Close();
            }
        }

        private void CopyFrom(RTBExt Src)
        {
            // Acts on the current selection of the given box.
            Src.Copy();
        }

        private void CutFrom(RTBExt Src)
        {
            Src.Cut();
        }

        private void PasteTo(RTBExt Tgt)
        {
            // Inserts the clipboard text at the caret, replacing any selection; the drag-drop
            // handler also inserts its text through this method.
            Tgt.Paste();
        }
        #endregion
    }
}
