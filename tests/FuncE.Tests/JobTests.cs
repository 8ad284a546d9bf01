/*
 * Tests for the FuncE interpreter that compare the console text a run produces with the text
 * expected. Most tests go through RunReading, which copies the prompt loop: each line is stored as
 * the global "main" and executed, and its result is written after whatever it printed. Values set
 * by one line stay visible to later lines of the same run, because the global scope is static. One
 * test starts the built program as its own dotnet process, with a script, lib files and piped
 * input.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The global scope and Console are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FuncE.Tests
{
	public class JobTests
	{
		// Runs each line as Program.Main does at the prompt: a new Interpreter, the line stored as
		// "main" and run, its result written after what it prints. Returns the whole output.
		static string RunReading(string input, params string[] lines)
		{
			// With NewLine set to "\n", WriteLine ends lines the same way on every platform, so
			// the expected strings can use "\n" alone.
			StringWriter output = new StringWriter { NewLine = "\n" };
			Console.SetOut(output);
			// input() and getio(std) read from this text, and Run passes an empty string to them.
			Console.SetIn(new StringReader(input));
			Interpreter interpreter = new Interpreter();
			foreach (string line in lines)
			{
				// Each line replaces "main" in the static global scope, so a value set by setg on
				// one line can be read by get on a later line.
				Interpreter.globalScope.vars["main"] = line;
				// An empty result still ends its line, so a line that only prints shows as its
				// text followed by an empty line.
				Console.WriteLine(interpreter.exec("main"));
			}
			return output.ToString();
		}

		static string Run(params string[] lines)
		{
			return RunReading("", lines);
		}

		// Jobs 1-3 and 14: the built program, with a script, a lib folder next to FuncE.dll, a
		// file of the working directory that is taken before lib's, and lines on standard input.
		[Fact]
		public void StartedProgramRunsScriptThenLoopUntilEndOfInput()
		{
			string lib = Path.Combine(AppContext.BaseDirectory, "lib");
			string work = Path.Combine(Path.GetTempPath(), "funce-work");
			Directory.CreateDirectory(lib);
			Directory.CreateDirectory(work);
			File.WriteAllText(Path.Combine(lib, "twice.fe"), "setfg(double,[v]math(v(),*,2))");
			File.WriteAllText(Path.Combine(lib, "pick.fe"), "setg(from,lib)");
			// Both folders hold pick.fe, and the expected "work" shows that the working directory
			// is searched before lib.
			File.WriteAllText(Path.Combine(work, "pick.fe"), "setg(from,work)");
			File.WriteAllText(Path.Combine(work, "hello.fe"), "(setfg(sq,[v]math(v(),*,v())),\n\tprint(sq(7)),\n\tstr(concat,done,!))\n");

			ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "FuncE.dll") + "\" hello.fe")
			{
				WorkingDirectory = work,
				RedirectStandardInput = true,
				RedirectStandardOutput = true
			};
			using Process program = Process.Start(start);
			// The line "math(a,+,1)" gives a number-format message, and include(nosuch) gives an
			// empty result.
			program.StandardInput.Write("math(a,+,1)\ninclude(twice)\ndouble(21)\ninclude(pick)\nget(from)\ninclude(nosuch)\n");
			// Closing standard input ends the input, which ends the loop so the process can exit.
			program.StandardInput.Close();
			// A bounded read, so that a loop which never ends fails the test instead of filling memory.
			char[] buffer = new char[4096];
			string output = new string(buffer, 0, program.StandardOutput.ReadBlock(buffer, 0, buffer.Length));
			// The test waits at most 30 seconds, then kills the process.
			if (!program.WaitForExit(30000)) program.Kill();

			// The expected text is the banner, the script name, the script's print and result,
			// then one ">>> " prompt per input line with its result, and a last prompt when input
			// ends.
			Assert.Equal("FuncE Interpreter v0.2\nhello.fe\n49\ndone!\n>>> The input string 'a' was not in a correct format.\n>>> \n>>> 42\n>>> \n>>> work\n>>> \n>>> ", output.Replace("\r\n", "\n"));
			Assert.Equal(0, program.ExitCode);
		}

		[Fact]
		public void UnknownNameIsReported()
		{
			Assert.Equal("No BuiltIn of name: foo\n\n", Run("foo(1)"));
		}

		[Fact]
		public void VariablesAreSetAndRead()
		{
			// setg and set give empty results, x() reads x like get(x), and an unset name reads as
			// empty.
			Assert.Equal("\n4\n4\n\n8\n\n", Run("setg(x,4)", "get(x)", "x()", "set(y,math(get(x),*,2))", "get(y)", "get(nothing)"));
		}

		[Fact]
		public void FunctionsTakeNamedInputsAndRecurse()
		{
			Assert.Equal("\n7\n\n120\n\n40\n", Run(
				"setfg(add,[a,b]math(a(),+,b()))", "add(add(1,2),4)",
				"setfg(fact,[n]if(comp(n(),<=,1),1,math(n(),*,fact(math(n(),-,1)))))", "fact(5)",
				"setfg(apply,[g,v]g(v()))", "apply([q]math(q(),*,10),4)"));
		}

		[Fact]
		public void NearestBindingOfANameWins()
		{
			// The inner [x] hides the outer x, and globals named out and end leave print and for
			// unchanged.
			Assert.Equal("\n\n3\n\nhi\n\n0\n1\n0\n1\n\n\n0\n1\n2\n\n", Run(
				"setg(x,5)", "setfg(f,[x]x())", "f(3)",
				"setg(out,5)", "print(hi)",
				"for(0,2,[x]for(0,2,[x]print(x())))",
				"setg(end,10)", "for(0,3,[k]print(k()))"));
		}

		[Fact]
		public void MathOperators()
		{
			// "/" gives a fraction (6/4 is 1.5), and an unknown operator such as "?" gives an
			// empty result.
			Assert.Equal("5\n1.5\n1024\n1\n5\n6\n\n", Run("math(7,-,2)", "math(6,/,4)", "math(2,^,10)", "math(7,%,3)", "math(2,+,3)", "math(2,*,3)", "math(2,?,3)"));
		}

		[Fact]
		public void ComparisonsOfTextAndNumbers()
		{
			// comp(10,<,9) is false, so the numbers are compared as values: compared as text, "10"
			// would sort before "9".
			Assert.Equal("true\nfalse\ntrue\nfalse\ntrue\ntrue\nfalse\ntrue\nfalse\n", Run(
				"comp(abc,==,abc)", "comp(abc,!=,abc)", "comp(2,=,2.0)", "comp(2,/=,2)",
				"comp(1,<,2)", "comp(2,<=,2)", "comp(1,>=,2)", "comp(3,>,2)", "comp(10,<,9)"));
		}

		[Fact]
		public void ControlFlow()
		{
			Assert.Equal("yes\nno\n\na\nb\nlast\n2\n3\n4\n\n0\n1\n2\n\n", Run(
				"if(comp(1,<,2),yes,no)", "if(0,yes,no)", "if(False,yes)",
				"(print(a),print(b),last)", "for(2,5,[k]print(k()))",
				"(setg(c,0),while(comp(get(c),<,3),(print(get(c)),setg(c,math(get(c),+,1)))))"));
		}

		[Fact]
		public void BoolModes()
		{
			Assert.Equal("true\nfalse\nfalse\ntrue\ntrue\n", Run("bool(and,true,1,yes)", "bool(and,true,FALSE)", "bool(or,0,,false)", "bool(xor,1,1,1)", "bool(not,0)"));
		}

		[Fact]
		public void FalseValuesInAnyCase()
		{
			// Only the empty string and "false", in any letter case, count as false here: "no" and
			// "0.0" are true.
			Assert.Equal("no\nno\nyes\nyes\n", Run("if(,yes,no)", "if(fAlSe,yes,no)", "if(no,yes,no)", "if(0.0,yes,no)"));
		}

		[Fact]
		public void StringOperations()
		{
			Assert.Equal("ello\nell\n5\nabc\n", Run("str(substr,hello,1)", "str(substr,hello,1,3)", "str(length,hello)", "str(concat,a,b,c)"));
		}

		[Fact]
		public void ConsoleInputAndOutput()
		{
			Assert.Equal("hi\n\nfirst\n\nsecond\n", RunReading("first\nsecond\n", "print(hi)", "print(input())", "getio(std)"));
		}

		[Fact]
		public void FilesAreWrittenAndRead()
		{
			string file = Path.Combine(Path.GetTempPath(), "funce-o.txt");
			// "\\(comma)" in C# becomes \(comma) for FuncE, which puts a comma into the written
			// text without splitting the arguments.
			Assert.Equal("\none,two\n", Run("setio(file," + file + ",str(concat,one,\\(comma),two))", "getio(file," + file + ")"));
			Assert.Equal("one,two", File.ReadAllText(file));
		}

		[Fact]
		public void EscapesGiveStructureCharacters()
		{
			Assert.Equal(",\n[\n]\n(\n)\n(x)\n", Run("\\(comma)", "\\(lb)", "\\(rb)", "\\(lp)", "\\(rp)", "str(concat,\\(lp),x,\\(rp))"));
		}

		[Fact]
		public void ArgumentsSplitOnlyAtDepthZero()
		{
			// The commas inside math(...) and [a,b]... stay in one argument each.
			Assert.Equal("3x\n\nyx\n", Run("str(concat,math(1,+,2),x)", "setfg(two,[f]f(x,y))", "two([a,b]str(concat,b(),a()))"));
		}
	}
}
