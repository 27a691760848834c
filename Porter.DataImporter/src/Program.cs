/*
 * Reads the TestMode setting and either runs every Workday import once or, in test mode, lets an
 * operator pick single imports from a console menu in a loop. Each menu choice becomes a one-item
 * ImportType list plus an action character, which are handed to WorkdayImporter.ImportSelect. The
 * WorkdayImporter instance is shared across all loop passes. Logging is shut down at the end in
 * both modes.
 */
using Porter.DataImporter;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using static Porter.DataImporter.WorkdayImporter;
using ILogger = NLog.ILogger;

namespace Porter.DataImporter
{
    class Program
    {
        private static ILogger _log = NLog.LogManager.GetCurrentClassLogger();
        static void Main(string[] args)
        {
            _log.Info("Starting Workday Import");
            // Boolean.Parse throws if the setting is absent or is not "true" or "false", so a bad
            // config stops the program before any import runs.
            var testMode = Boolean.Parse(ConfigurationManager.AppSettings["TestMode"]);
            var importer = new WorkdayImporter();

            if (testMode)
            {
                var running = true;
                while (running)
                {
                    var importSelection = 'X';
                    // Defaults to '2' because the exit check below reads this value even when the
                    // action menu is skipped; with a default of '0', choosing Purge would end the
                    // session instead of purging.
                    var doImportSelection = '2';
                    //Choose Entitiy to Pull and/or Load
                    do
                    {
                        Console.WriteLine("Which Import Would You Like To Run?");
                        Console.WriteLine("1) Purge Workday Staging Data");
                        Console.WriteLine("2) Import Academic Units");
                        Console.WriteLine("3) Import Persons FAS");
                        Console.WriteLine("4) Import Persons Non-FAS");
                        Console.WriteLine("5) Import Leaves");
                        Console.WriteLine("6) Import Schools");
                        Console.WriteLine("0) Exit");
                        // ReadKey takes a single keystroke without Enter, and the surrounding loop
                        // shows the menu again for any key outside 0 to 6.
                        importSelection = Console.ReadKey().KeyChar;
                    } while (!"0123456".Contains(importSelection));
                    // Purge and Exit skip the action menu, so only choices 2 to 6 ask whether to
                    // merge.
                    if ("23456".Contains(importSelection))
                    {
                        Console.WriteLine(Environment.NewLine);
                        //Choose Pull in Data, or Pull and Merge
                        do
                        {
                            Console.WriteLine("Which Action Would You Like To Run?");
                            Console.WriteLine("1) Pull Workday Data Only");
                            Console.WriteLine("2) Pull Workday Data AND Merge With DB");
                            Console.WriteLine("0) Exit");
                            doImportSelection = Console.ReadKey().KeyChar;
                        } while (!"012".Contains(doImportSelection));
                    }
                    Console.WriteLine(Environment.NewLine);
                    // A '0' in either menu ends the whole session; the action menu's Exit does not
                    // return to the first menu.
                    if (importSelection == '0' || doImportSelection == '0')
                        running = false;
                    else
                        switch (importSelection)
                        {
                            case '1':
                                // Purge ignores the action menu and always passes '2', so it
                                // behaves as the pull-and-merge action.
                                importer.ImportSelect(new List<ImportType> { ImportType.PurgeWorkdayStagingData }, '2');
                                break;
                            case '2':
                                importer.ImportSelect(new List<ImportType> { ImportType.AcademicUnits }, doImportSelection);
                                break;
                            case '3':
                                importer.ImportSelect(new List<ImportType> { ImportType.PersonsFAS }, doImportSelection);
                                break;
                            case '4':
                                importer.ImportSelect(new List<ImportType> { ImportType.PersonsNonFAS }, doImportSelection);
                                break;
                            case '5':
                                importer.ImportSelect(new List<ImportType> { ImportType.Leaves }, doImportSelection);
                                break;
                            case '6':
                                importer.ImportSelect(new List<ImportType> { ImportType.Schools }, doImportSelection);
                                break;
                            case '0':
                                running = false;
                                break;
                        }
                }
            }
            else
            {
                //run all imports
                importer.ImportAll();
            }
            // Runs after either branch so NLog can flush buffered log targets before the process
            // exits.
            NLog.LogManager.Shutdown();
        }
    }
}
