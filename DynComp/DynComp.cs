using System;
using System.IO;
using System.Text;
using System.CodeDom.Compiler;
using System.CodeDom;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace DynComp {
	public class DynComp {
		#region Members
		/// <summary>
		/// Null until a compile succeeds, and reset to null whenever a compile reports errors.
		/// </summary>
		private System.Reflection.Assembly _Assembly = null;
		/// <summary>
		/// Directory of the executing assembly; the output paths below are built from it, so it is
		/// declared before them.
		/// </summary>
		private static string _Location = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
		/// <summary>
		/// These paths are static, so every instance compiles to, runs and copies the same
		/// UserCode.exe next to this assembly. Only the instance that compiled last deletes it.
		/// </summary>
		private static string _OutAssm = string.Format("{0}\\{1}.exe", _Location, _UserMethod);
		/// <summary>
		/// Debug symbols are requested in SetCompilerParms, so this file is produced next to the
		/// exe and CleanTemps deletes both.
		/// </summary>
		private static string _OutAssmPDB = string.Format("{0}\\{1}.pdb", _Location, _UserMethod);
		/// <summary>
		/// Built by PrepSource and compiled by CompileSource; each new Source replaces it whole.
		/// </summary>
		private CodeCompileUnit _CCU = null;
		/// <summary>
		/// Counts compiles across all instances, bumped atomically in CompileSource.
		/// </summary>
		private static int _Compiles = 0;
		/// <summary>
		/// This instance's number from _Compiles at its latest compile; the finalizer compares the
		/// two to tell whether this instance compiled last.
		/// </summary>
		private int _Compile = 0;
		/// <summary>
		/// Namespace, class and method names written into the generated program; _UserMethod also
		/// names the output files.
		/// </summary>
		private const string _Namespace = "OpGenGo";
		private const string _Classname = "OpGenCompGo";
		private const string _UserMethod = "UserCode";
		/// <summary>
		/// Banner lines written as comments around the user statements in UserCode, so the user's
		/// part is easy to find in GeneratedSource.
		/// </summary>
		private const string CMT_TRC = "*********************************";
		private const string CMT_UC_BEG = "* B E G I N   U S E R   C O D E *";
		private const string CMT_UC_END = "*   E N D   U S E R   C O D E   *";
		private CompilerResults _Results;
		/// <summary>
		/// Checked with CodeDomProvider.IsDefinedLanguage, and a name it doesn't know falls back to
		/// C#; only the exact value "VB" turns on the semicolon stripping in PrepSource.
		/// </summary>
		private string _ProviderLanguage = "C#";
		private string _Source;
		/// <summary>
		/// Text of the generated program, refreshed by every PrepSource.
		/// </summary>
		private string _SourceGen;
		#endregion

		#region Ctor & Dtor
		/// <summary>
		/// Leaves Source unset, so set Source or call a CompileSource overload that takes source
		/// before the parameterless CompileSource.
		/// </summary>
		public DynComp() { }
		/// <summary>
		/// The language is stored before CompileSource runs, because the Source setter inside it
		/// calls PrepSource, which reads the language.
		/// </summary>
		public DynComp(string Source, string Language) {
			_Source = Source;
			_ProviderLanguage = Language;
			CompileSource(Source);
		}
		/// <summary>
		/// The pause gives a console window launched by RunCode time to release the exe before the
		/// shared files are deleted. They are deleted only if no other instance has compiled since
		/// this one, as an unused or older instance would delete another instance's exe.
		/// </summary>
		~DynComp() {
			//Delayed cleanup, in case things are still running
			Thread.Sleep(2000);
			if (_Compile == _Compiles) CleanTemps();
		}
		#endregion

		#region Properties
		/// <summary>
		/// Null before any compile and after a compile with errors; Results holds the messages.
		/// </summary>
		public System.Reflection.Assembly Compiled {
			get { return _Assembly; }
		}
		public string GeneratedSource {
			get { return _SourceGen; }
		}
		/// <summary>
		/// Matches the ResolveEventHandler signature and answers with the assembly of the type that
		/// Type.GetType finds under the generated namespace and class name.
		/// </summary>
		private System.Reflection.Assembly AssemblyResolution(object sender, ResolveEventArgs e) {
			//-----------------------------------------------------------------
			//It handles the problem loading the self-defined assemblies.
			//-----------------------------------------------------------------
			return Type.GetType(string.Format("{0}.{1}", _Namespace, _Classname)).Assembly;
		}
		public string ProviderLanguage {
			get { return _ProviderLanguage; }
			set { _ProviderLanguage = value; }
		}
		public CompilerResults Results {
			get { return _Results; }
		}
		/// <summary>
		/// Assigning runs PrepSource at once, which rebuilds the compile unit and deletes the
		/// previously compiled exe and pdb.
		/// </summary>
		public string Source {
			get { return _Source; }
			set {
				_Source = value;
				PrepSource();
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Compiles the unit from the last PrepSource. The counter is bumped even when the compile
		/// fails, so a failed compile still makes this instance the one that cleans up.
		/// </summary>
		public void CompileSource() {
			CompilerParameters CP = SetCompilerParms();
			CodeDomProvider CDP = CodeDomProvider.IsDefinedLanguage(_ProviderLanguage) ? CodeDomProvider.CreateProvider(_ProviderLanguage) : null;
			// If no provider is defined for the language, C# is used, matching the fallback in
			// PrepSource.
			if (CDP == null) {
				CDP = CodeDomProvider.CreateProvider("C#");
			}
			// Writes to the shared _OutAssm path, replacing whatever another instance compiled
			// there.
			_Results = CDP.CompileAssemblyFromDom(CP, _CCU);
			// Interlocked keeps the count correct when instances compile on separate threads; the
			// returned value becomes this compile's number.
			_Compile = Interlocked.Increment(ref _Compiles);
			if (_Results.Errors.HasErrors) {
				_Assembly = null;
			} else {
				_Assembly = _Results.CompiledAssembly;
			}
		}
		/// <summary>
		/// Goes through the Source setter so the unit is rebuilt before compiling.
		/// </summary>
		public void CompileSource(string Source) {
			this.Source = Source;
			CompileSource();
		}
		/// <summary>
		/// The language is set first, since the Source setter reads it while building the unit.
		/// </summary>
		public void CompileSource(string Source, string Language) {
			this.ProviderLanguage = Language;
			this.Source = Source;
			CompileSource();
		}
		/// <summary>
		/// Starts the compiled exe through the shell so it gets its own console, and blocks until
		/// it exits; the generated Main waits for a key press before ending.
		/// </summary>
		public void RunCode() {
			ProcessStartInfo PSI = new ProcessStartInfo();
			PSI.CreateNoWindow = false;
			PSI.FileName = _OutAssm;
			PSI.Arguments = string.Empty;
			PSI.UseShellExecute = true;
			PSI.WorkingDirectory = _Location;
			Process P = new Process();
			P.StartInfo = PSI;
			P.Start();
			P.WaitForExit();
			P.Dispose();
		}
		/// <summary>
		/// Returns true when Destination exists after the copy; File.Copy throws if there is no
		/// compiled exe to copy.
		/// </summary>
		public bool StoreCopy(string Destination) {
			bool Result = false;
			// An existing Destination is overwritten.
			File.Copy(_OutAssm, Destination, true);
			if (File.Exists(Destination)) Result = true;
			return Result;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Deletes the shared exe and pdb if present. A failure, such as a file still in use, shows
		/// a message box instead of throwing, even when this runs from the finalizer.
		/// </summary>
		private static void CleanTemps() {
			try {
				if (File.Exists(_OutAssm)) File.Delete(_OutAssm);
				if (File.Exists(_OutAssmPDB)) File.Delete(_OutAssmPDB);
			}
			catch (Exception e) {
				MessageBox.Show(e.Message, "Exception during cleanup", MessageBoxButtons.OK);
			}
		}
		/// <summary>
		/// Renders the compile unit as tab-indented source in the given provider's language. It
		/// first deletes the old output files, so an earlier compile's exe is gone once new source
		/// is prepared.
		/// </summary>
		private string GetCode(CodeDomProvider CDP) {
			CleanTemps();
			CodeGeneratorOptions CGO = new CodeGeneratorOptions();
			CGO.IndentString = "\t";
			StringBuilder SB = new StringBuilder();
			StringWriter SW = new StringWriter(SB);
			CDP.GenerateCodeFromCompileUnit(_CCU, SW, CGO);
			return SB.ToString();
		}
		/// <summary>
		/// Lines of _Source that begin with a using or Imports statement become namespace imports.
		/// All other lines are pasted into UserCode as snippets without being parsed, so syntax
		/// errors only show up when CompileSource runs.
		/// </summary>
		private void PrepSource() {
			//-----------------------------------------------
			//Prepare code in containers
			_CCU = new CodeCompileUnit();
			CodeNamespace CNS = new CodeNamespace(_Namespace);
			CNS.Imports.Add(new CodeNamespaceImport("System"));
			CNS.Imports.Add(new CodeNamespaceImport("System.Collections.Generic"));
			CNS.Imports.Add(new CodeNamespaceImport("System.Text"));
			CodeTypeDeclaration CTD = new CodeTypeDeclaration("Program");
			CTD.Attributes = (MemberAttributes.Private | MemberAttributes.Final);
			CTD.IsClass = true;
			SetSummaryComment(CTD, "Driver to execute the user entered code");
			CNS.Types.Add(CTD);

			CodeMemberMethod CMM = new CodeMemberMethod();
			SetSummaryComment(CMM, "Program Entry Point");
			CMM.Name = "Main";
			CMM.Attributes = (MemberAttributes.Static | MemberAttributes.Public);
			// Array rank 1 makes the parameter type string[].
			CodeTypeReference CTR = new CodeTypeReference("System.String", 1);
			CodeParameterDeclarationExpression CPDE = new CodeParameterDeclarationExpression(CTR, "args");
			CPDE.Direction = FieldDirection.In;
			CPDE.Name = "args";
			CMM.Parameters.Add(CPDE);
			CTD.Members.Add(CMM);

			//Set-up the Application Domain event handler(s)
			CodeDelegateCreateExpression CDCE = new CodeDelegateCreateExpression();
			// Builds AppDomain.CurrentDomain.UnhandledException += new
			// UnhandledExceptionEventHandler(OpGenGo.Program.OnUnhandledException) as the first
			// statement of Main, so exceptions not caught by the try block below still get their
			// message printed.
			CodeTypeReference tgtRef = new CodeTypeReference();
			tgtRef.BaseType = "UnhandledExceptionEventHandler";
			CDCE.DelegateType = tgtRef;
			CodeVariableReferenceExpression tgtObj = new CodeVariableReferenceExpression();
			// A variable reference is used to emit the qualified class name as the delegate
			// target, since OnUnhandledException is static.
			tgtObj.VariableName = "OpGenGo.Program";
			CDCE.TargetObject = tgtObj;
			CDCE.MethodName = "OnUnhandledException";
			CodeAttachEventStatement CAES = new CodeAttachEventStatement();
			CodeEventReferenceExpression CER = new CodeEventReferenceExpression();
			CER.EventName = "UnhandledException";
			CodePropertyReferenceExpression CPO = new CodePropertyReferenceExpression();
			CPO.PropertyName = "CurrentDomain";
			CodeVariableReferenceExpression ADomain = new CodeVariableReferenceExpression();
			ADomain.VariableName = "AppDomain";
			CPO.TargetObject = ADomain;
			CER.TargetObject = CPO;
			CAES.Event = CER;
			CAES.Listener = CDCE;
			CMM.Statements.Add(CAES);

			//Instantiate the user code class and execute its method
			CodeTryCatchFinallyStatement CTCFS = new CodeTryCatchFinallyStatement();
			// Generated body: try { OpGenCompGo uc = new OpGenCompGo(); uc.UserCode(); }, with a
			// catch for Exception that prints a heading and a line built from ex.Message instead
			// of ending the program.
			CodeVariableDeclarationStatement CVDS = new CodeVariableDeclarationStatement();
			CodeObjectCreateExpression CONE = new CodeObjectCreateExpression();
			CodeTypeReference CTR1 = new CodeTypeReference(_Classname);
			CONE.CreateType = CTR1;
			CVDS.InitExpression = CONE;
			CVDS.Name = "uc";
			CVDS.Type = CTR1;
			CTCFS.TryStatements.Add(CVDS);
			CodeExpressionStatement CES = new CodeExpressionStatement();
			CodeMethodInvokeExpression CMIE = new CodeMethodInvokeExpression();
			CodeMethodReferenceExpression CMRE = new CodeMethodReferenceExpression();
			CMRE.MethodName = _UserMethod;
			CodeVariableReferenceExpression CVRE = new CodeVariableReferenceExpression();
			CVRE.VariableName = "uc";
			CMRE.TargetObject = CVRE;
			CMIE.Method = CMRE;
			CES.Expression = CMIE;
			CTCFS.TryStatements.Add(CES);

			//Catch Exception
			CodeCatchClause CCC = new CodeCatchClause();
			CCC.LocalName = "ex";
			CodeTypeReference CTR2 = new CodeTypeReference("Exception");
			CCC.CatchExceptionType = CTR2;
			// An empty string makes SetWriteLine emit Console.WriteLine() with no argument, giving
			// a blank line.
			CCC.Statements.Add(SetWriteLine(string.Empty));
			CCC.Statements.Add(SetWriteLine(">> Exception during processing of user code:"));
			CodeMethodInvokeExpression CMIE1 = new CodeMethodInvokeExpression();
			CodePropertyReferenceExpression CPRE = new CodePropertyReferenceExpression();
			CPRE.PropertyName = "Message";
			CodeVariableReferenceExpression CVRE1 = new CodeVariableReferenceExpression();
			CVRE1.VariableName = "ex";
			CPRE.TargetObject = CVRE1;
			CMIE1.Parameters.Add(CPRE);
			CCC.Statements.Add(SetWriteLine(CMIE1));
			CCC.Statements.Add(SetWriteLine(string.Empty));
			CTCFS.CatchClauses.Add(CCC);
			CMM.Statements.Add(CTCFS);

			//Exit routine, wait for the user before closing
			CMM.Statements.Add(SetWriteLine(string.Empty));
			CMM.Statements.Add(SetWriteLine(">> Press any key to continue <<"));
			CMM.Statements.Add(SetWriteLine(string.Empty));
			// ReadKey(true) keeps the console open until a key is pressed, without echoing the
			// key.
			CMM.Statements.Add(SetReadKey(true));
			SetRegionDirectives(CMM, "> Module Entry Point <");

			//Application Domain Exception handler
			CodeMemberMethod CMM1 = new CodeMemberMethod();
			CMM1.Attributes = (MemberAttributes.Static | MemberAttributes.Public);
			CMM1.Name = "OnUnhandledException";
			CodeTypeReference CTR3 = new CodeTypeReference("System.Object");
			CodeParameterDeclarationExpression CPDE1 = new CodeParameterDeclarationExpression();
			CPDE1.Type = CTR3;
			CPDE1.Direction = FieldDirection.In;
			CPDE1.Name = "sender";
			CMM1.Parameters.Add(CPDE1);
			CTR3 = new CodeTypeReference("UnhandledExceptionEventArgs");
			CPDE1 = new CodeParameterDeclarationExpression();
			CPDE1.Type = CTR3;
			CPDE1.Direction = FieldDirection.In;
			CPDE1.Name = "e";
			CMM1.Parameters.Add(CPDE1);
			SetSummaryComment(CMM1, "Application Domain exception handler for *any* unhandled exceptions.");
			SetRegionDirectives(CMM1, "> Application Domain Unhandled Exception Handler <");
			CTD.Members.Add(CMM1);

			// Handler body casts e.ExceptionObject to System.Exception into uex and prints its
			// message between blank lines.
			CodeVariableDeclarationStatement CVDS1 = new CodeVariableDeclarationStatement();
			CodeCastExpression CCE = new CodeCastExpression();
			CodePropertyReferenceExpression CPRE2 = new CodePropertyReferenceExpression();
			CPRE2.PropertyName = "ExceptionObject";
			CodeVariableReferenceExpression CVRE3 = new CodeVariableReferenceExpression();
			CVRE3.VariableName = "e";
			CPRE2.TargetObject = CVRE3;
			CCE.Expression = CPRE2;
			CodeTypeReference CTR4 = new CodeTypeReference("System.Exception");
			CCE.TargetType = CTR4;
			CVDS1.InitExpression = CCE;
			CVDS1.Name = "uex";
			CodeTypeReference CTR5 = new CodeTypeReference("System.Exception");
			CVDS1.Type = CTR5;
			CMM1.Statements.Add(CVDS1);

			CMM1.Statements.Add(SetWriteLine(string.Empty));
			CMM1.Statements.Add(SetWriteLine(">> Unhandled Exception during processing:"));
			CodeMethodInvokeExpression CMIE2 = new CodeMethodInvokeExpression();
			CodePropertyReferenceExpression CPRE1 = new CodePropertyReferenceExpression();
			CPRE1.PropertyName = "Message";
			CodeVariableReferenceExpression CVRE2 = new CodeVariableReferenceExpression();
			CVRE2.VariableName = "uex";
			CPRE1.TargetObject = CVRE2;
			CMIE2.Parameters.Add(CPRE1);
			CMM1.Statements.Add(SetWriteLine(CMIE2));
			CMM1.Statements.Add(SetWriteLine(string.Empty));

			//-----------------------------------------------
			//Add using's to name space
			//
			string[] Entries = _Source.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			// The source was split on CR and LF with empty entries dropped, so blank lines vanish
			// and each remaining line is one entry. For VB, one trailing semicolon is cut from
			// every line, so C#-style line endings don't reach the VB compiler.
			if (_ProviderLanguage == "VB") {
				for (int i = 0; i < Entries.Length; i++) {
					if (Entries[i].EndsWith(";")) Entries[i] = Entries[i].Substring(0, Entries[i].Length - 1);
				}
			}
			// Start walks forward through the leading import lines; whatever remains from Start to
			// Stop becomes the method body.
			int Start = 0, Stop = Entries.Length - 1;
			CodeTypeDeclaration CTD1 = new CodeTypeDeclaration(_Classname);
			CTD1.Attributes = (MemberAttributes.Public | MemberAttributes.Assembly | MemberAttributes.Final);
			CTD1.IsClass = true;
			SetSummaryComment(CTD1, "Class to encapsulate the execution of the user entered code.");
			CNS.Types.Add(CTD1);
			// Because the test is Start < Stop, the last line is never read as an import, and a
			// one-line source always goes into UserCode. Scanning stops at the first line that is
			// not an import.
			while (Start < Stop) {
				// "using " is matched case-sensitively, "Imports " without regard to case.
				if (Entries[Start].StartsWith("using ") || Entries[Start].StartsWith("Imports ", StringComparison.OrdinalIgnoreCase)) {
					// The namespace runs from after the first space up to the first semicolon, or
					// to the end of the line. Example: "using System.IO;" gives startpos 6, endpos
					// 15 and ns "System.IO"; "Imports System.IO" has no semicolon and also gives
					// "System.IO".
					int startpos = Entries[Start].IndexOf(' ') + 1;
					int endpos = Entries[Start].IndexOf(';');
					string ns = string.Empty;
					if (endpos < 0) {
						ns = Entries[Start].Substring(startpos);
					} else {
						ns = Entries[Start].Substring(startpos, endpos - startpos);
					}
					// The three default imports are skipped, ignoring case, so they aren't listed
					// twice; any other repeated namespace is added again.
					if (ns.Equals("system", StringComparison.OrdinalIgnoreCase) || ns.Equals("system.collections.generic", StringComparison.OrdinalIgnoreCase) || ns.Equals("system.text", StringComparison.OrdinalIgnoreCase)) {
					} else {
						CNS.Imports.Add(new CodeNamespaceImport(ns));
					}
					Start += 1;
				} else {
					break;
				}
			}

			//-----------------------------------------------
			//Create a method named "UserCode" to the parent class
			//
			CodeMemberMethod CMM2 = new CodeMemberMethod();
			CMM2.Name = _UserMethod;
			CMM2.Attributes = (MemberAttributes.Public | MemberAttributes.Final);
			SetSummaryComment(CMM2, "User entered code execution.");
			SetRegionDirectives(CMM2, "> Public Methods <");
			CMM2.Statements.Add(new CodeCommentStatement(CMT_TRC));
			CMM2.Statements.Add(new CodeCommentStatement(CMT_UC_BEG));
			CMM2.Statements.Add(new CodeCommentStatement(CMT_TRC));
			// Each remaining line is emitted as written after three tabs, so the generated class
			// compiles only when the lines are valid statements in the provider's language.
			while (Start <= Stop) {
				//Add the remaining lines of user entered code
				CodeSnippetStatement CSS = new CodeSnippetStatement(string.Format("{0}{1}", new string('\t', 3), Entries[Start]));
				CMM2.Statements.Add(CSS);
				Start += 1;
			}
			CMM2.Statements.Add(new CodeCommentStatement(CMT_TRC));
			CMM2.Statements.Add(new CodeCommentStatement(CMT_UC_END));
			CMM2.Statements.Add(new CodeCommentStatement(CMT_TRC));
			CTD1.Members.Add(CMM2);

			_CCU.Namespaces.Add(CNS);
			// Same fallback to C# as CompileSource, so GeneratedSource is in the language that
			// will actually be compiled.
			CodeDomProvider CDP = CodeDomProvider.IsDefinedLanguage(_ProviderLanguage) ? CodeDomProvider.CreateProvider(_ProviderLanguage) : null;
			if (CDP == null) {
				CDP = CodeDomProvider.CreateProvider("C#");
			}
			_SourceGen = GetCode(CDP);
		}
		/// <summary>
		/// Asks for an executable at the shared _OutAssm path with debug symbols, referencing only
		/// System.dll and System.Windows.Forms.dll for the user code.
		/// </summary>
		private static CompilerParameters SetCompilerParms() {
			CompilerParameters CP = new CompilerParameters();
			CP.GenerateExecutable = true;
			CP.GenerateInMemory = true;
			CP.OutputAssembly = _OutAssm;
			CP.IncludeDebugInformation = true;
			CP.ReferencedAssemblies.Add("System.dll");
			CP.ReferencedAssemblies.Add("System.Windows.Forms.dll");
			return CP;
		}
		/// <summary>
		/// Builds the statement Console.ReadKey(InterceptKey).
		/// </summary>
		private CodeExpressionStatement SetReadKey(bool InterceptKey) {
			CodeExpressionStatement CES = new CodeExpressionStatement();
			CodeMethodInvokeExpression CMIE = new CodeMethodInvokeExpression();
			CodeMethodReferenceExpression CMRE = new CodeMethodReferenceExpression();
			CMRE.MethodName = "ReadKey";
			CodeVariableReferenceExpression CVRE = new CodeVariableReferenceExpression();
			CVRE.VariableName = "Console";
			CodePrimitiveExpression CPE = new CodePrimitiveExpression();
			CPE.Value = InterceptKey;
			CMRE.TargetObject = CVRE;
			CMIE.Method = CMRE;
			CMIE.Parameters.Add(CPE);
			CES.Expression = CMIE;
			return CES;
		}
		/// <summary>
		/// Wraps the member in a start and end region directive with the given title.
		/// </summary>
		private void SetRegionDirectives(CodeTypeMember Tgt, string RegionTitle) {
			CodeRegionDirective CRD = new CodeRegionDirective();
			CRD.RegionMode = CodeRegionMode.Start;
			CRD.RegionText = RegionTitle;
			Tgt.StartDirectives.Add(CRD);
			CRD = new CodeRegionDirective();
			CRD.RegionMode = CodeRegionMode.End;
			Tgt.EndDirectives.Add(CRD);
		}
		/// <summary>
		/// Adds three ordinary comment lines, not doc comments, so the summary tags appear as plain
		/// comment text in GeneratedSource.
		/// </summary>
		private void SetSummaryComment(CodeTypeMember Tgt, string CommentData) {
			Tgt.Comments.Add(new CodeCommentStatement("<summary>"));
			Tgt.Comments.Add(new CodeCommentStatement(CommentData));
			Tgt.Comments.Add(new CodeCommentStatement("</summary>"));
		}
		/// <summary>
		/// Builds Console.WriteLine(Msg); an empty Msg gives Console.WriteLine() with no argument.
		/// </summary>
		private CodeExpressionStatement SetWriteLine(string Msg) {
			CodeExpressionStatement CES = new CodeExpressionStatement();
			CodeMethodInvokeExpression CMIE = new CodeMethodInvokeExpression();
			CodeMethodReferenceExpression CMRE = new CodeMethodReferenceExpression();
			CMRE.MethodName = "WriteLine";
			CodeVariableReferenceExpression CVRE = new CodeVariableReferenceExpression();
			CVRE.VariableName = "Console";
			CMRE.TargetObject = CVRE;
			CMIE.Method = CMRE;
			if (Msg.Length > 0) {
				CodePrimitiveExpression CPE = new CodePrimitiveExpression();
				CPE.Value = Msg;
				CMIE.Parameters.Add(CPE);
			}
			CES.Expression = CMIE;
			return CES;
		}
		/// <summary>
		/// Builds Console.WriteLine with the given expression as its only argument; the exception
		/// handlers use it to print messages.
		/// </summary>
		private CodeExpressionStatement SetWriteLine(CodeMethodInvokeExpression Expr) {
			CodeExpressionStatement CES = new CodeExpressionStatement();
			CodeMethodInvokeExpression CMIE = new CodeMethodInvokeExpression();
			CodeMethodReferenceExpression CMRE = new CodeMethodReferenceExpression();
			CMRE.MethodName = "WriteLine";
			CodeVariableReferenceExpression CVRE = new CodeVariableReferenceExpression();
			CVRE.VariableName = "Console";
			CMRE.TargetObject = CVRE;
			CMIE.Method = CMRE;
			CMIE.Parameters.Add(Expr);
			CES.Expression = CMIE;
			return CES;
		}
		#endregion

	}
}
