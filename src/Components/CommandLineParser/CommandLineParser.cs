namespace ZalbeLio.Components.CommandLineParser
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Reflection;
	using System.Threading.Tasks;
	using ZalbeLio.Helpers;

	/// <summary>
	/// Tags a handler for one switch; with containsThisCommand false it runs with null parameters
	/// only when the switch is absent.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class CommandLineFunctionAttribute : Attribute
	{
		public readonly string Command;
		public readonly bool ContainsThisCommand;
		public readonly RunLevel RunLevel;
		public readonly string CommandSeparator;

		/// <param name="command">The command that has to be called by the executable</param>
		/// <param name="runLevel">The run levels of the program when this command will be executed</param>
		/// <param name="containsThisCommand">By setting this to false the command function will be executed with a parameter set of null</param>
		/// <param name="commandSeparator">The command separator is by default '/'</param>
		public CommandLineFunctionAttribute(string command, RunLevel runLevel = RunLevel.All, bool containsThisCommand = true, string commandSeparator = @"/")
		{
			Command = command;
			RunLevel = runLevel;
			ContainsThisCommand = containsThisCommand;
			CommandSeparator = commandSeparator;
		}
	}

	/// <summary>
	/// Tags a handler for switches no CommandLineFunction matches; notHandledInOtherRunLevels lets
	/// it run also when the switch is matched only at another run level.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class UnhandledCommandLineFunctionAttribute : Attribute
	{
		public readonly RunLevel RunLevel;
		public readonly bool NotHandledInOtherRunLevels;

		public UnhandledCommandLineFunctionAttribute(RunLevel runLevel = RunLevel.All, bool notHandledInOtherRunLevels = true)
		{
			NotHandledInOtherRunLevels = notHandledInOtherRunLevels;
			RunLevel = runLevel;
		}
	}

	/// <summary>
	/// Function attribute for command line functions that take the whole command line without
	/// doing any command evaluation.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ForwardCommandLineFunctionAttribute : Attribute
	{
		public readonly RunLevel RunLevel;
		public readonly string CommandSeparator;

		/// <summary>
		/// Tags a handler that gets every switch with its name, separator and parameters.
		/// </summary>
		public ForwardCommandLineFunctionAttribute(RunLevel runLevel = RunLevel.All, string commandSeparator = @"/")
		{
			RunLevel = runLevel;
			CommandSeparator = commandSeparator;
		}
	}

	/// <summary>
	/// Function attribute for command line functions that are executed when no command
	/// line parameter was given
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class CommandLineDefaultFunctionAttribute : Attribute
	{
		public readonly RunLevel RunLevel;

		public CommandLineDefaultFunctionAttribute(RunLevel runLevel = RunLevel.Running)
		{
			RunLevel = runLevel;
		}
	}

	/// <summary>
	/// This class parses the command line and executes all commands with appropriate parameters in the order of appearance
	/// in the command line parameters. Callback functions are tagged with attributes in advance to tell this command line
	/// parser which function to be called for which command.
	/// </summary>
	public class CommandLineParser
	{
		private readonly object _handler;

		/// <summary>
		/// Handler methods are found by reflection on this object's type, public or not.
		/// </summary>
		public CommandLineParser(object commandLineHandler)
		{
			_handler = commandLineHandler;
		}

		/// <summary>
		/// Runs one command on the given handler, then the absent-switch handlers with no switches
		/// counted as present.
		/// </summary>
		public static async Task<bool> ForwardCommand(string command, string commandSeparator, List<string> commandParams, RunLevel runLevel, ICollection<string> fullCommandLine, object commandLineHandler)
		{
			var result = await CallCommand(command, commandParams, runLevel, commandSeparator, fullCommandLine, commandLineHandler);
			result &= await CallNonPresentCommands(null, runLevel, commandSeparator, fullCommandLine, commandLineHandler);
			return result;
		}



		/// <summary>
		/// Compares case-insensitively and ignores any values after the switch; example: "/Debug"
		/// matches "debug".
		/// </summary>
		public bool HasCommandLineParameter(string parameter, string commandSeparator = "/", ICollection<string> aCommandLine = null)
		{
			if (string.IsNullOrEmpty(parameter))
			{
				return false;
			}
			if (aCommandLine == null)
			{
				aCommandLine = Environment.GetCommandLineArgs();
			}
			parameter = parameter.ToLower();
			// The first argument is the program path; it only matches when it starts with the
			// separator.
			for (var x = 0; x < aCommandLine.Count; ++x)
			{
				var element = aCommandLine.ElementAt(x);
				if (element.StartsWith(commandSeparator) && element.Substring(commandSeparator.Length).ToLower().Equals(parameter))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The function parses the command line and calls all functions that are attribute tagged with
		/// CommandLineFunctionAttribute with the appropriate parameters.
		/// If no parameter was specified at all the function will only be called without parameters where
		/// it is tagged with the CommandLineDefaultFunctionAttribute
		/// </summary>
		/// <returns>True if the command line is handled as expected, false otherwise</returns>
		public async Task<bool> HandleCommandLine(RunLevel currentRunLevel, string commandSeparator = @"/", ICollection<string> aCommandLine = null)
		{
			if (aCommandLine == null)
			{
				aCommandLine = Environment.GetCommandLineArgs();
			}

			var result = true;

			// Only the program path is present, so the default handlers run with an empty command.
			if (aCommandLine.Count <= 1)
			{
				result = await CallCommand("", null, currentRunLevel, commandSeparator, aCommandLine, _handler);
				result &= await CallNonPresentCommands(null, currentRunLevel, commandSeparator, aCommandLine, _handler);
				return result;
			}

			// contains the commands in the given order
			var commands = new LinkedList<string>();

			for (var x = 0; x < aCommandLine.Count; ++x)
			{
				var element = aCommandLine.ElementAt(x);
				if (element.StartsWith(commandSeparator))
				{
					// detected command
					var command = element.Substring(commandSeparator.Length);
					var commandParams = new List<string>();
					// Values are the following arguments up to the next switch or the first empty
					// one; "/a x y /b" gives a with [x, y] and b with none.
					for (var y = x + 1; y < aCommandLine.Count; ++y)
					{
						var commandParam = aCommandLine.ElementAt(y).Trim();
						if (commandParam.StartsWith(commandSeparator) || string.IsNullOrEmpty(commandParam))
						{
							break;
						}
						if (commandParam.StartsWith("\"") && commandParam.EndsWith("\""))
						{
							// strip quotation marks
							commandParam = commandParam.Length > 1 ? commandParam.Substring(1, commandParam.Length - 2) : string.Empty;
						}
						commandParams.Add(commandParam);
					}
					result &= await CallCommand(command, commandParams, currentRunLevel, commandSeparator, aCommandLine, _handler);
					// Names are stored in lower case to match the lower-cased names in the
					// absent-switch check.
					commands.AddLast(command.ToLower());
				}
			}
			result &= await CallNonPresentCommands(commands, currentRunLevel, commandSeparator, aCommandLine, _handler);
			return result;
		}

		/// <summary>
		/// Once any handler returns false, the later handlers of this call are skipped and the
		/// result stays false.
		/// </summary>
		private static async Task<bool> CallCommand(string command, List<string> commandParams, RunLevel runLevel, string commandSeparator, ICollection<string> fullCommandLine, object commandHandler)
		{
			var result = true;
			var cls = commandHandler.GetType();
			var callerMethods = cls.GetMethods((BindingFlags.FlattenHierarchy |
			                                    BindingFlags.Instance |
			                                    BindingFlags.Public |
			                                    BindingFlags.NonPublic
			                                    ));

			var commandHandled = false;
			var commandHandledInOtherRunLevel = false;
			foreach (var callerMethod in callerMethods)
			{
				// call sequential functions
				var attribs = callerMethod.GetCustomAttributes<CommandLineFunctionAttribute>();
				var defaultCommandLineAttributes = callerMethod.GetCustomAttributes<CommandLineDefaultFunctionAttribute>();
				// A method with several attributes of one kind is ignored.
				if (attribs.Count() == 1)
				{
					var attrib = attribs.ElementAt(0);
					// Names compare ignoring case but separators compare exactly.
					if (attrib.Command.Equals(command, StringComparison.InvariantCultureIgnoreCase) && attrib.ContainsThisCommand && commandSeparator.Equals(attrib.CommandSeparator))
					{
						// Set before the run-level test, so a switch matched only at another level
						// still counts as known.
						commandHandledInOtherRunLevel = true;
						if (attrib.RunLevel == RunLevel.All || attrib.RunLevel == runLevel)
						{
							commandHandled = true;
							try
							{
								if (result)
								{
									var invokeResult = callerMethod.Invoke(commandHandler, new Object[] { commandParams, runLevel, fullCommandLine });
									// Handlers must return bool or Task<bool>; any other type, or
									// a null return, ends in the catch below.
									if (invokeResult is Task<bool>)
									{
										result = await (Task<bool>)invokeResult;
									}
									else
									{
										result = (bool)invokeResult;
									}
								}
							}
							catch (Exception ex)
							{
								// Only the handler named crashtest lets its exception escape; the
								// rest are logged and skipped.
								if (attrib.Command.Equals("crashtest", StringComparison.InvariantCultureIgnoreCase))
								{
									throw ex;
								}
								Debug.WriteLine("Error while executing command line function " + callerMethod.Name);
								Debug.WriteLine(HelperFunctions.GetExceptionDetails(ex));
							}
						}
					}
				}

				// call default commands if commandLine was empty
				if (defaultCommandLineAttributes.Count() == 1 && string.IsNullOrEmpty(command))
				{
					var defaultCommandLineAttribute = defaultCommandLineAttributes.ElementAt(0);
					if (defaultCommandLineAttribute.RunLevel == RunLevel.All || defaultCommandLineAttribute.RunLevel == runLevel)
					{
						try
						{
							if (result)
							{
								var invokeResult = callerMethod.Invoke(commandHandler, new Object[] { commandParams, runLevel, fullCommandLine });
								if (invokeResult is Task<bool>)
								{
									result = await (Task<bool>)invokeResult;
								}
								else
								{
									result = (bool)invokeResult;
								}
							}
						}
						catch (Exception ex)
						{
							Debug.WriteLine("Error while executing command line function " + callerMethod.Name);
							Debug.WriteLine(HelperFunctions.GetExceptionDetails(ex));
						}
					}
				}
			}

			// Forwarding handlers run only for a non-empty command.
			if (!string.IsNullOrWhiteSpace(command))
			{
				foreach (var callerMethod in callerMethods)
				{
					// call forwarding functions only if a command was found
					var attribs = callerMethod.GetCustomAttributes<ForwardCommandLineFunctionAttribute>();
					if (attribs.Count() == 1)
					{
						var attrib = attribs.ElementAt(0);
						// A forwarding handler at RunLevel.All receives every separator, not only
						// its own.
						if (attrib.RunLevel == RunLevel.All || (attrib.RunLevel == runLevel && attrib.CommandSeparator.Equals(commandSeparator)))
						{
							try
							{
								if (result)
								{
									var invokeResult = callerMethod.Invoke(commandHandler, new Object[] { command, commandSeparator, commandParams, runLevel, fullCommandLine });
									if (invokeResult is Task<bool>)
									{
										result = await (Task<bool>)invokeResult;
									}
									else
									{
										result = (bool)invokeResult;
									}
								}
							}
							catch (Exception ex)
							{
								Debug.WriteLine("Error while executing command line function " + callerMethod.Name);
								Debug.WriteLine(HelperFunctions.GetExceptionDetails(ex));
							}
						}
					}
				}
			}

			// Unhandled-command handlers run only when no CommandLineFunction handler matches the
			// name and separator at this run level.
			if (!commandHandled && !string.IsNullOrWhiteSpace(command))
			{
				foreach (var callerMethod in callerMethods)
				{
					// call unhandled command functions
					var attribs = callerMethod.GetCustomAttributes<UnhandledCommandLineFunctionAttribute>();
					if (attribs.Count() == 1)
					{
						var attrib = attribs.ElementAt(0);
						// Without NotHandledInOtherRunLevels, a switch matched at another level
						// does not count as unhandled.
						if ((attrib.RunLevel == RunLevel.All || attrib.RunLevel == runLevel) && (attrib.NotHandledInOtherRunLevels || !commandHandledInOtherRunLevel))
						{
							try
							{
								if (result)
								{
									var invokeResult = callerMethod.Invoke(commandHandler, new Object[] { command, commandSeparator, commandParams, runLevel, fullCommandLine });
									if (invokeResult is Task<bool>)
									{
										result = await (Task<bool>)invokeResult;
									}
									else
									{
										result = (bool)invokeResult;
									}
								}
							}
							catch (Exception ex)
							{
								Debug.WriteLine("Error while executing command line function " + callerMethod.Name);
								Debug.WriteLine(HelperFunctions.GetExceptionDetails(ex));
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Runs handlers whose containsThisCommand is false and whose switch is not in
		/// presentCommands; null counts as none present.
		/// </summary>
		private static async Task<bool> CallNonPresentCommands(IEnumerable<string> presentCommands, RunLevel runLevel, string commandSeparator, ICollection<string> fullCommandLine, object commandHandler)
		{
			var result = true;
			var cls = commandHandler.GetType();
			var callerMethods = cls.GetMethods((BindingFlags.FlattenHierarchy |
			                                    BindingFlags.Instance |
			                                    BindingFlags.Public |
			                                    BindingFlags.NonPublic
			                                    ));

			foreach (var callerMethod in callerMethods)
			{
				// call unhandled functions
				var attribs = callerMethod.GetCustomAttributes<CommandLineFunctionAttribute>();
				if (attribs.Count() == 1)
				{
					var attrib = attribs.ElementAt(0);
					if (!attrib.ContainsThisCommand && attrib.CommandSeparator.Equals(commandSeparator) && (attrib.RunLevel == RunLevel.All || attrib.RunLevel == runLevel) && (presentCommands == null || !presentCommands.Contains(attrib.Command.ToLower())))
					{
						try
						{
							if (result)
							{
								// The null first argument tells the handler its switch was not
								// given.
								var invokeResult = callerMethod.Invoke(commandHandler, new Object[] { null, runLevel, fullCommandLine });
								if (invokeResult is Task<bool>)
								{
									result = await (Task<bool>)invokeResult;
								}
								else
								{
									result = (bool)invokeResult;
								}
							}
						}
						catch (Exception ex)
						{
							Debug.WriteLine("Error while executing command line function " + callerMethod.Name);
							Debug.WriteLine(HelperFunctions.GetExceptionDetails(ex));
						}
					}
				}
			}
			return result;
		}
	}
}
