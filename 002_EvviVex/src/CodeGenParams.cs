/*
 * Turns command-line arguments into generator options. Load treats each argument starting with -
 * or / as a switch and stores the out and mcgen values or the help flag. Other arguments and
 * unknown switches are ignored, and a later switch overwrites an earlier one.
 */
using System;

namespace EvviVex
{
	public class CodeGenParams
	{
		public CodeGenParams()
		{
		}
		public static CodeGenParams Load(string[] args)
		{
			CodeGenParams param = new CodeGenParams();

			if (args.Length == 0)
				param.ShowHelp = true;

			int index = 0;
			string switchName = string.Empty;
			string switchValue = string.Empty;
			string quotes = "'\"";

			foreach (string arg in args)
			{
				if (arg.Length >= 1 &&
				(arg[0] == '-' || arg[0] == '/'))
				{
					// It is a switch
					index = arg.IndexOf(":", 1);
					if (index < 0)
						index = arg.Length;
					// Requiring index above 1 skips switches with an empty name, such as "-" or
					// "-:x".
					if (index > 1)
					{
						switchName = arg.Substring(1, index - 1);
						switchValue = index < arg.Length ? arg.Substring(index + 1) : string.Empty;

						// take off the quotes
						if (switchValue.Length >= 2 && quotes.IndexOf(switchValue[0]) >= 0 && switchValue[switchValue.Length - 1] == switchValue[0])
							switchValue = switchValue.Substring(1, switchValue.Length - 2);

						// An empty value, as in "-out:", stores null rather than an empty string.
						if (switchValue.Length == 0)
							// No value specified
							switchValue = null;
						switch (switchName.ToLower())
						{
							case "out":
								param.OutputFile = switchValue;
								break;
							case "mcgen":
								param.McGenFile = switchValue;
								break;
							// This parameter doesn't have values
							case "?":
							case "help":
								param.ShowHelp = true;
								break;
						}
					}
				}
			}

			return param;
		}

		#region Properties
		private string _outFile = string.Empty;
		public string OutputFile
		{
			get { return _outFile; }
			set { _outFile = value; }
		}

		private string _mcGenFile = string.Empty;
		public string McGenFile
		{
			get { return _mcGenFile; }
			set { _mcGenFile = value; }
		}
		private bool _showHelp = false;
		public bool ShowHelp
		{
			get { return _showHelp; }
			set { _showHelp = value; }
		}
		#endregion
	}
}
