// The headless phone: runs the app with no renderer and reads commands, one a line, from a file or standard input.
using System;
using System.Collections.Generic;
using System.IO;

namespace CaldaRio.Host
{
    public static class Program
    {
        /// <summary>
        /// This returns 2 for an unknown option and 0 after the input ends.
        /// </summary>
        public static int Main(string[] args)
        {
            var options = new PhoneOptions();
            string file = null;
            for (var i = 0; i < args.Length; i++)
            {
                // A value option given last gets the value "". The i++ then moves past the end and
                // ends the loop.
                var value = i + 1 < args.Length ? args[i + 1] : "";
                switch (args[i])
                {
                    case "--server": options.Server = value; i++; break;
                    case "--data": options.Data = value; i++; break;
                    case "--out": options.Out = value; i++; break;
                    case "--printer":
                        // The argument is split at '='. Without an '=' the value is "", and
                        // anything after a second '=' is dropped.
                        var parts = value.Split('=');
                        options.Printers.Add(new KeyValuePair<string, string>(parts[0], parts.Length > 1 ? parts[1] : ""));
                        i++;
                        break;
                    default:
                        // Any argument that isn't an option names the command file. If several are
                        // given, the last one is used.
                        if (args[i].StartsWith("--"))
                        {
                            Console.Error.WriteLine("usage: CaldaRio.Host [--server URL] [--data DIR] [--printer NAME=MAC]... [--out DIR] [FILE]");
                            return 2;
                        }
                        file = args[i];
                        break;
                }
            }
            var input = file == null ? Console.In : new StreamReader(file);
            using (var phone = Phone.Start(options))
            {
                // The output of start-up is printed before the first command runs.
                phone.Started.ForEach(Console.WriteLine);
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    // Everything from '#' to the end of a line is a comment. Blank lines are
                    // skipped, and each command is echoed with "> " before its output.
                    var hash = line.IndexOf('#');
                    line = (hash < 0 ? line : line.Substring(0, hash)).Trim();
                    if (line.Length == 0)
                        continue;
                    Console.WriteLine("> " + line);
                    phone.Run(line).ForEach(Console.WriteLine);
                }
            }
            return 0;
        }
    }
}
