/*
 * Takes a board file path and a variant name, clears stale lock files and earlier PDF outputs next
 * to the board, then starts Eagle with a command script that prints the schematic and the board to
 * two PDFs and quits. Main waits for Eagle to exit before returning. Deleting the old outputs
 * before the launch means any PDF found afterwards came from this run.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace Generate_Diagrams
{
    class Program
    {
        /// <summary>
        /// The EAGLE_EXE environment variable overrides the fixed fallback path. The path is
        /// checked before any file is touched, and the program exits with -2 if the file is
        /// missing.
        /// </summary>
        private static string EagleExePath = Environment.GetEnvironmentVariable("EAGLE_EXE") ?? @"C:\EAGLE-7.6.0\bin\eagle.exe";

        static void Main(string[] args)
        {
            // With fewer than two arguments, the usage text (which ends in a key prompt) is shown,
            // and the program waits for a key and exits with -1.
            if (args.Length < 2)
            {
                Usage();
                Console.ReadKey();
                Environment.Exit(-1);
            }

            if (!File.Exists(EagleExePath))
            {
                Console.WriteLine("Eagle not found @ " + EagleExePath);
                Environment.Exit(-2);
            }

            var boardFile = args[0];
            var variantName = args[1];

            var fileDirectory = Path.GetDirectoryName(boardFile);
            var fileName = Path.GetFileNameWithoutExtension(boardFile);
            // This stays empty when the variant name is blank, so the output names get no suffix.
            // For example, "Amp.brd" with variant "A" gives "Amp - Schematic (A).pdf".
            var variantString = "";

            Console.Write("Generating schematic & assembly diagram");
            if (!String.IsNullOrWhiteSpace(variantName))
            {
                variantString = $" ({variantName})";
                Console.Write($" for variant \"{variantName}\"");
            }
            Console.WriteLine();

            // Lock files are named with a leading dot, the board's base name and the extension
            // plus ".lck", in the board's directory.
            var schLckFilePath = Path.Combine(fileDirectory, $".{fileName}.sch.lck");
            if (File.Exists(schLckFilePath))
            {
                Console.WriteLine("> Deleting .sch lock file");
                File.Delete(schLckFilePath);
            }
            var brdLckFilePath = Path.Combine(fileDirectory, $".{fileName}.brd.lck");
            if (File.Exists(brdLckFilePath))
            {
                Console.WriteLine("> Deleting .brd lock file");
                File.Delete(brdLckFilePath);
            }

            var schFilePath = Path.Combine(fileDirectory, $"{fileName} - Schematic{variantString}.pdf");
            if (File.Exists(schFilePath))
            {
                Console.WriteLine("> Deleting existing schematic file");
                File.Delete(schFilePath);
            }

            var brdFilePath = Path.Combine(fileDirectory, $"{fileName} - Assembly Diagram{variantString}.pdf");
            if (File.Exists(brdFilePath))
            {
                Console.WriteLine("> Deleting existing assembly diagram file");
                File.Delete(brdFilePath);
            }

            // The schematic steps run first and the board steps second. The final SET CONFIRM NO
            // and QUIT let Eagle close on its own, which WaitForExit relies on.
            var cmds = new[]
            {
                $"EDIT .sch;",
                $"VARIANT '{variantName}';",
                $"SET VECTOR_FONT OFF;",
                $"PRINT 0.95 - PAPER Letter LANDSCAPE SHEETS ALL FILE '{schFilePath}';",

                $"EDIT .brd;",
                $"DISPLAY NONE;",
                $"DISPLAY 17 20 21 25 51;",
                $"PRINT 999 -1 - PAPER Ledger PORTRAIT SHEETS ALL FILE '{brdFilePath}';",

                $"SET CONFIRM NO;",
                $"QUIT;",
            };
            // All the commands are joined into one quoted -C argument, the variant goes after -A,
            // and the board file comes last.
            var procStartInfoArgs = new[]
            {
                 "-A",
                 $"\"{variantName}\"",
                 "-C", $"\"{String.Join(" ", cmds)}\"",
                 $"\"{boardFile}\""
            };

            var procStartInfo = new ProcessStartInfo();
            procStartInfo.FileName = EagleExePath;
            procStartInfo.Arguments = String.Join(" ", procStartInfoArgs);
            var proc = new Process();
            proc.StartInfo = procStartInfo;
            proc.Start();
            proc.WaitForExit();
        }

        private static void Usage()
        {
            Console.Write("Usage: *.exe [board file] [variant name]\n\nPress any key to exit");
        }
    }
}
