using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace FuncE {
	class Program 
	{
		static string version = "v0.2";
		public static string libPath;
		static void Main(string[] args)
		{
			libPath = System.Reflection.Assembly.GetEntryAssembly().Location;
			// The lib folder is expected next to the executable, with paths separated by
			// the platform's separator.
			libPath = Path.Combine(Path.GetDirectoryName(libPath), "lib") + Path.DirectorySeparatorChar;

			Interpreter interpreter = new Interpreter();
			Console.WriteLine("FuncE Interpreter " + version);
			
			if (args.Length > 0)
			{
				string file = args[0];
				Console.WriteLine(file);
				
				// The script is stored as the global "main" and run through the same lookup as any
				// user function.
				Interpreter.globalScope.vars["main"] = File.ReadAllText(file);
				Console.WriteLine(interpreter.exec("main"));
			}

			while (true)
			{
				Console.Write(">>> ");
				Interpreter.globalScope.vars["main"] = Console.ReadLine();
				if (Interpreter.globalScope.vars["main"] == null) break;
				// A line that fails, such as math on text that isn't a number, is reported and the
				// loop goes on.
				try
				{
					Console.WriteLine(interpreter.exec("main"));
				}
				catch (Exception e)
				{
					Console.WriteLine(e.Message);
				}
			}
		}
	}
	class Interpreter 
	{
		// A static list of the string values that represent a boolean of false
		static string[] falsey = { "", "false", "0" };
		// A static scope value to hold the top level (i.e. can be accessed from ANYWHERE)
		public static Scope globalScope;

		// Constructor method: Setups the interpreter with its initial instance variables I.E. Global Scope and BuitIn functions
		public Interpreter()
		{
			// A new Interpreter replaces the static global scope, discarding every variable set
			// through an earlier instance.
			globalScope = new Scope("globalScope", null, null);
			// The global scope calls itself so that a lookup reaching it still finds a non-null
			// calling scope whose args it can check.
			globalScope.calling = globalScope;
			globalScope.vars = BuiltIns.predef();
		}

		// Executes a given function (of name func) in the global scope and returns the output of that function as a string
		public string exec(string func)
		{
			return exec(func, new string[0], globalScope, globalScope);
		}

		// The recursive exec function which takes a function and an arguments and scopes to reference
		public string exec(string func, string[] args, Scope callingScope, Scope parentScope)
		{
			Scope scope = new Scope(func, callingScope, parentScope);
			string ret = null;
			Scope defScope = globalScope;

			// Lookup through the scope chain, found necessary arguments or variables to execute the function
			for (Scope s = scope; s.parent != null && ret == null; s = s.parent)
			{
				if (s.calling.args.ContainsKey(func))
				{
					ret = s.calling.args[func];
					defScope = s.calling;
				}
				else if (s.parent.vars.ContainsKey(func))
				{
					ret = s.parent.vars[func];
				}
			}

			if (ret == null)
			{
				// Then we are executing a builtin function Call
				return BuiltIns.exec(this, func, args, scope);
			}
			else
			{
				// Then we need to process the return from the variable lookup as a new function call
				ret = ret.Trim();
				int funcStart = ret.IndexOf('(');

				// A body with no '(' is returned as its trimmed text, so plain values work as
				// variables.
				if (funcStart == -1) return ret; // Not a function, just a constant or variable

				string[] inputArgs;
				// This function has input arguments, must be processed separately
				if (ret[0] == '[')
				{
					// The input list runs up to the first ']'. For example "[out]setio(std,out())"
					// gives inputArgs {"out"} and the body "setio(std,out())".
					int argsEnd = ret.IndexOf(']');
					inputArgs = ret.Substring(1, argsEnd - 1).Split(',');
					ret = ret.Substring(argsEnd + 1); // Input args removed, the function may proceed as normal
				}
				else inputArgs = new string[0];

				funcStart = ret.IndexOf('(');

				//Pass the input function inputs to args (In order from 0 ...)
				for (int i = 0; i < inputArgs.Length; i++)
				{
					// Named inputs are bound to the caller's positional args in order. The caller
					// must pass at least as many args as names, otherwise args[i] throws.
					scope.args[inputArgs[i]] = args[i];
				}

				string bodyFunc = ret.Substring(0, funcStart);
				// This assumes the body ends with ')' and drops that last character. For example
				// "print(x)" gives bodyFunc "print" and the argument text "x".
				string[] currArgs = parseArgs(ret.Substring(funcStart + 1, ret.Length - funcStart - 2));

				// Executes the function
				return exec(bodyFunc, currArgs, scope, defScope);
			}
		}

		// Function to parse function inputs from a given input string
		private string[] parseArgs(string argStr)
		{
			int opens = 0;
			List<string> args = new List<string>();
			string currArg = "";

			// Commas split arguments only at depth zero. For example "a,f(b,c),d" gives "a",
			// "f(b,c)" and "d". An empty string still yields one empty argument.
			foreach (char c in argStr)
			{
				if (c == '(' || c == '[') opens += 1;
				if (c == ')' || c == ']') opens -= 1;
				if (c == ',' && opens == 0)
				{
					args.Add(currArg);
					currArg = "";
				}
				else currArg += c.ToString();
			}

			args.Add(currArg);
			return args.ToArray();
		}

		// A function which retrieves the value of a variable in the given scope and its parent scopes
		public string GetVar(string var, Scope scope) 
		{
			// Like the lookup in exec, this returns the nearest match. An unknown name yields ""
			// rather than an error.
			for (Scope s = scope; s.parent != null; s = s.parent)
			{
				if (s.calling.args.ContainsKey(var))
				{
					return s.calling.args[var];
				}
				if (s.parent.vars.ContainsKey(var))
				{
					return s.parent.vars[var];
				}
			}
			return "";
		}

		// A function which sets a variable in scope to val
		// I.E. If the variable is not defined: will define it in (its parent scope). If it is defined elsewhere will re-assign
		public void SetVar(string var, string val, Scope scope)
		{
			// Reassigns the nearest existing binding, whether it is an argument or a variable.
			// Only when no binding exists does it define one in the direct parent.
			for (Scope s = scope; s.parent != null; s = s.parent)
			{
				if (s.calling.args.ContainsKey(var))
				{
					s.calling.args[var] = val;
					return;
				}
				else if (s.parent.vars.ContainsKey(var))
				{
					s.parent.vars[var] = val;
					return;
				}
			}
			SetParentVar(var, val, scope);
		}

		// A function which sets a value in the given scope's parent directly, without searching the scope chain
		public void SetParentVar(string var, string val, Scope scope)
		{
			scope.parent.vars[var] = val;
		}

		// Sets a value in the global scope (I.E. a global variable)
		public void SetGlobalVar(string var, string val)
		{
			globalScope.vars[var] = val;
		}

		// Evaluates a string as a boolean expression returning the boolean result
		public bool evalBool(string exp)
		{
			// The comparison is case-insensitive, so "False" and "FALSE" are also false. Every
			// other string, including "no", is true.
			return !falsey.Contains(exp.ToLower());
		}
	}
	class Scope 
	{
		public string func;
		public Scope calling;
		public Scope parent;
		public Dictionary<string, string> args = new Dictionary<string, string>();
		public Dictionary<string, string> vars = new Dictionary<string, string>();

		public Scope(string func, Scope calling, Scope parent)
		{
			this.func = func;
			this.calling = calling;
			this.parent = parent;
		}


	}
	class BuiltIns
	{
		
		// Sets up the initial runtime environment provinding some useful function
		public static Dictionary<string, string> predef()
		{
			return new Dictionary<string, string>()
			{
				{
					"for",
					"[start,end,func](\r\nsetn(i,start()),\r\nsetn(end,end()),\r\nwhile(comp(get(i),<,get(end)),(\r\n    func(get(i)),\r\n    set(i,math(get(i),+,1))\r\n))\r\n)"
				},
				{
					"input",
					"getio(std)"
				},
				{
					"print",
					"[out]setio(std,out())"
				}
			};
		}

		// A function to return the function evalutating version of a given argument's value, to pass to a function call
		public static string execArg(int arg, Interpreter self, Scope scope)
		{
			// The digit name resolves to the argument text stored in scope.args, and that text is
			// then executed like a function body.
			return self.exec(arg.ToString(), new string[0], scope, Interpreter.globalScope);
		}

		// Executes a builtin function (by matching the input "func") with the given arguemnts "args", in the scope "currScope". 
		// Allows Lazy execution of arguments through use of the "execArg" function to replace argument fetching and evaluation
		// Returns output logic of a builtin function
		public static string exec(Interpreter self, string func, string[] args, Scope currScope)
		{
			string ret = "";
			// Pre-defining variables amkes things looked neater
			double v1, v2;
			// Setup scope arguments named by their position: "0", "1", ...
			for (int i = 0; i < args.Length; i++) currScope.args[i.ToString()] = args[i];
		
			switch(func)
			{
				// A call with an empty name, such as "(a,b)", runs each argument in order and
				// returns the last result. Loop bodies use this to sequence steps.
				case "":
					for (int i = 0; i < args.Length; i++)
					{
						ret = execArg(i, self, currScope);
					}
					return ret;
				case "get":
					return self.GetVar(execArg(0, self, currScope), currScope);
				case "set":
					self.SetVar(execArg(0, self, currScope), execArg(1, self, currScope), currScope);
					return "";
				case "setf":
					// setf and setfg store the raw argument text without executing it, so the
					// stored value acts as a function body.
					self.SetVar(execArg(0, self, currScope), args[1], currScope);
					return "";
				case "setn":
					self.SetParentVar(execArg(0, self, currScope), execArg(1, self, currScope), currScope);
					return "";
				case "setg":
					self.SetGlobalVar(execArg(0, self, currScope), execArg(1, self, currScope));
					return "";
				case "setfg":
					self.SetGlobalVar(execArg(0, self, currScope), args[1]);
					return "";
				case "getio":
					switch (execArg(0, self, currScope))
					{
						case "std":
							return System.Console.ReadLine();
						case "file":
							return System.IO.File.ReadAllText(execArg(1, self, currScope));
					}
					return "";
				case "setio":
					switch (execArg(0, self, currScope))
					{
						case "std":
							System.Console.WriteLine(execArg(1, self, currScope));
							break;
						case "file":
							System.IO.File.WriteAllText(execArg(1, self, currScope), execArg(2, self, currScope));
							break;
					}
					return "";
				case "while":
					// Starting an interesting thing here: exec-ing boolean expressions lazy
					while (self.evalBool(execArg(0, self, currScope)))
					{
						ret = execArg(1, self, currScope);
					}
					return ret;
				case "math":
					v1 = Double.Parse(execArg(0, self, currScope));
					v2 = Double.Parse(execArg(2, self, currScope));

					switch (execArg(1, self, currScope))
					{
						case "+":
							return (v1 + v2).ToString();
						case "-":
							return (v1 - v2).ToString();
						case "*":
							return (v1 * v2).ToString();
						case "/":
							return (v1 / v2).ToString();
						case "^":
							return Math.Pow(v1, v2).ToString();
						case "%":
							return (v1 % v2).ToString();
					}
					break;
				case "comp":
					// Logic expression (including equals observation)
					args[0] = execArg(0, self, currScope);
					args[1] = execArg(1, self, currScope);
					args[2] = execArg(2, self, currScope);

					// Checking string equality + negation
					if (args[1] == "==")
					{
						if (args[0] == args[2]) return "true";
						else return "false";
					}
					if (args[1] == "!=")
					{
						if (args[0] != args[2]) return "true";
						else return "false";
					}

					// Performing floating point comparisons
					v1 = Double.Parse(args[0]);
					v2 = Double.Parse(args[2]);
					bool truth = false;
					switch (args[1])
					{
						case "=":
							truth = v1 == v2;
							break;
						case "/=":
							truth = v1 != v2;
							break;
						case "<":
							truth = v1 < v2;
							break;
						case "<=":
							truth = v1 <= v2;
							break;
						case ">=":
							truth = v1 >= v2;
							break;
						case ">":
							truth = v1 > v2;
							break;
					}
					if (truth) return "true";
					else return "false";
				case "if":
					if (self.evalBool(execArg(0, self, currScope))) return execArg(1, self, currScope);
					else if (args.Length > 2) return execArg(2, self, currScope);
					break;
				case "str":
					switch (execArg(0, self, currScope))
					{
						case "substr":
							if (args.Length < 4) return execArg(1, self, currScope).Substring(Int32.Parse(execArg(2, self, currScope)));
							else return execArg(1, self, currScope).Substring(Int32.Parse(execArg(2, self, currScope)), Int32.Parse(execArg(3, self, currScope)));
						case "length":
							return execArg(1, self, currScope).Length.ToString();
						case "concat":
							for (int i = 1; i < args.Length; i++)
							{
								ret += execArg(i, self, currScope);
							}
							return ret;
					}
					return "";
				case "bool":
					// Boolean logic operators!
					string mode = execArg(0, self, currScope);
					ret = "false";
					if (mode == "and") ret = "true";

					for(int i = 1; i < args.Length; i++)
					{
						bool val = self.evalBool(execArg(i, self, currScope));
						switch(mode)
						{
							case "and":
								if (!val) ret = "false";
								break;
							case "or":
								if (val) ret = "true";
								break;
							// Each true value flips the result, so xor is true when an odd number
							// of arguments are true.
							case "xor":
								if (val)
								{
									if (self.evalBool(ret)) ret = "false";
									else ret = "true";
								}
								break;
							// Each argument overwrites the result, so only the last argument
							// decides "not".
							case "not":
								if (val) ret = "false";
								else ret = "true";
								break;
						}
					}
					return ret;
				case "include":
					string file = execArg(0, self, currScope);
					// A file in the working directory takes precedence over one of the same name
					// in the lib folder.
					if(System.IO.File.Exists(file + ".fe"))
					{
						// The library is loaded by overwriting "main" and running it in the global
						// scope. Definitions it makes with setg stay afterwards.
						Interpreter.globalScope.vars["main"] = System.IO.File.ReadAllText(file + ".fe");
						self.exec("main");
					}
					else if(System.IO.File.Exists(Program.libPath + file + ".fe"))
					{
						Interpreter.globalScope.vars["main"] = System.IO.File.ReadAllText(Program.libPath + file + ".fe");
						self.exec("main");
					}
					break;
				// These names return the characters that parseArgs and exec would otherwise treat
				// as structure.
				case "\\":
					// ESCAPING! A simple arguments which can disobey our protected scheme!
					switch (execArg(0, self, currScope))
					{
						case "comma":
							return ",";
						case "lb":
							return "[";
						case "rb":
							return "]";
						case "lp":
							return "(";
						case "rp":
							return ")";
					}
					break;
				default:
					System.Console.WriteLine("No BuiltIn of name: " + func);
					break;
			}
			return "";
		}
	}
}
