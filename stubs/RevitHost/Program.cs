// Runner that plays Revit with the stand-in of its API: starts the launcher, lists the ribbon buttons it made,
// opens a model file, sets the selection, the picks and the active view, asks the availability class of one
// command and runs it, and prints what changed in the model.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var positional = args.Where((a, i) => !a.StartsWith("--") && (i == 0 || !args[i - 1].StartsWith("--"))).ToList();
            string Option(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
            List<ElementId> Ids(string name) => (Option(name) ?? string.Empty)
                .Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => new ElementId(long.Parse(s))).ToList();
            if (positional.Count < 2)
            {
                Console.WriteLine("RevitHost <launcher.dll> <model.json> [<command class>] [--select 1,2] [--pick 3,4] [--view 5] [--save out.json]");
                return 1;
            }

            try
            {
                return Run(positional[0], positional[1], positional.ElementAtOrDefault(2), Ids("--select"), Ids("--pick"), Ids("--view"), Option("--save"));
            }
            catch (Exception exception)
            {
                Console.WriteLine($"Error: {exception.GetType().Name}: {exception.Message}");
                if (Environment.GetEnvironmentVariable("REVITHOST_TRACE") != null)
                    Console.WriteLine(exception);
                return 1;
            }
        }

        private static int Run(string launcherPath, string modelPath, string commandClass, List<ElementId> select, List<ElementId> picks, List<ElementId> view, string savePath)
        {
            var directories = new List<string> { Path.GetDirectoryName(Path.GetFullPath(launcherPath)) };
            AppDomain.CurrentDomain.AssemblyResolve += (_, e) =>
            {
                var name = new AssemblyName(e.Name).Name + ".dll";
                var file = directories.Select(d => Path.Combine(d, name)).FirstOrDefault(File.Exists);
                return file == null ? null : Assembly.LoadFrom(file);
            };

            var application = new Application { DocumentLoader = ModelFile.Load, DocumentSaver = (d, p) => ModelFile.Save(d, p) };
            var uiApplication = new UIApplication(application);
            var controlledApplication = new UIControlledApplication(uiApplication);

            // Start-up, as Revit does with the class the manifest names
            var launcher = Assembly.LoadFrom(Path.GetFullPath(launcherPath));
            // Revit starts the class that the add-in manifest names as FullClassName. This runner
            // instead starts the first non-abstract IExternalApplication type that the launcher
            // assembly yields.
            var appType = launcher.GetTypes().First(t => typeof(IExternalApplication).IsAssignableFrom(t) && !t.IsAbstract);
            var externalApplication = (IExternalApplication)Activator.CreateInstance(appType);
            // Revit calls OnShutdown when it closes; this runner never calls it.
            Console.WriteLine($"Started {appType.FullName} of {Path.GetFileName(launcherPath)}: {externalApplication.OnStartup(controlledApplication)}");
            // Revit raises Idling over and over while it waits for the user. Here it is raised
            // only twice: after start-up and after the model, view and selection are set.
            uiApplication.RaiseIdling();

            var buttons = uiApplication.GetRibbonPanels("ModPlus").SelectMany(p => p.GetItems()).OfType<PushButton>().ToList();
            Console.WriteLine($"Ribbon tab ModPlus: {buttons.Count} buttons");
            foreach (var button in buttons)
            {
                Console.WriteLine($"  {button.Name}: {button.ClassName} ({Path.GetFileName(button.AssemblyName)})" +
                                  (string.IsNullOrEmpty(button.AvailabilityClassName) ? string.Empty : $", availability {button.AvailabilityClassName}"));
                directories.Add(Path.GetDirectoryName(button.AssemblyName));
            }

            // The model, its active view and selection
            var uiDocument = uiApplication.OpenAndActivateDocument(modelPath);
            var doc = uiDocument.Document;
            if (view.Count > 0)
                uiDocument.ActiveView = (View)doc.GetElement(view[0]);
            if (select.Count > 0)
                uiDocument.Selection.SetElementIds(select);
            foreach (var pick in picks)
                uiDocument.Selection.Picks.Enqueue(pick);
            uiApplication.RaiseIdling();
            Console.WriteLine($"Model {doc.Title}: {ModelFile.AllElements(doc).Count()} elements, active view {uiDocument.ActiveView?.Name ?? "none"}, " +
                              $"{uiDocument.Selection.GetElementIds().Count} selected");
            if (string.IsNullOrEmpty(commandClass))
                return 0;

            var commandButton = buttons.Where(b => b.ClassName == commandClass || b.ClassName.EndsWith("." + commandClass)).ToList();
            if (commandButton.Count != 1)
            {
                Console.WriteLine($"No single button runs {commandClass}");
                return 2;
            }

            var commandAssembly = Assembly.LoadFrom(commandButton[0].AssemblyName);
            if (!string.IsNullOrEmpty(commandButton[0].AvailabilityClassName))
            {
                var availability = (IExternalCommandAvailability)Activator.CreateInstance(commandAssembly.GetType(commandButton[0].AvailabilityClassName, true));
                var categories = new CategorySet();
                foreach (var id in uiDocument.Selection.GetElementIds())
                {
                    if (doc.GetElement(id)?.Category is { } category)
                        categories.Insert(category);
                }

                var isAvailable = availability.IsCommandAvailable(uiApplication, categories);
                Console.WriteLine($"Availability {commandButton[0].AvailabilityClassName}: {(isAvailable ? "available" : "not available")}");
                if (!isAvailable)
                    return 2;
            }

            var before = ModelFile.AllElements(doc).ToDictionary(e => e.Id.Value, ModelFile.Describe);
            var command = (IExternalCommand)Activator.CreateInstance(commandAssembly.GetType(commandButton[0].ClassName, true));
            Console.WriteLine($"Command {commandButton[0].ClassName}");
            var message = string.Empty;
            var result = Result.Failed;
            try
            {
                result = command.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet());
                Console.WriteLine($"Result: {result}{(string.IsNullOrEmpty(message) ? string.Empty : " - " + message)}");
            }
            catch (Exception exception)
            {
                var inner = exception is TargetInvocationException { InnerException: { } e } ? e : exception;
                Console.WriteLine($"The command stopped: {inner.GetType().Name}: {inner.Message}");
            }

            foreach (var shown in TaskDialog.Shown)
                Console.WriteLine($"Task dialog: {shown}");
            if (uiDocument.Selection.Picks.Count > 0)
                Console.WriteLine($"{uiDocument.Selection.Picks.Count} picks were left unused.");

            PrintChanges(before, ModelFile.AllElements(doc).ToDictionary(e => e.Id.Value, ModelFile.Describe));
            if (!string.IsNullOrEmpty(savePath))
            {
                ModelFile.Save(doc, savePath);
                Console.WriteLine($"Saved {savePath}");
            }

            return result == Result.Failed ? 1 : 0;
        }

        private static void PrintChanges(Dictionary<long, Dictionary<string, string>> before, Dictionary<long, Dictionary<string, string>> after)
        {
            var lines = new List<string>();
            foreach (var (id, state) in after.Where(a => !before.ContainsKey(a.Key)))
                lines.Add($"  added {state["Class"]} {id} \"{state["Name"]}\": " + string.Join(", ", state.Where(p => p.Key != "Class" && p.Key != "Name" && p.Value != string.Empty).Select(p => $"{p.Key} {p.Value}")));
            foreach (var (id, state) in before.Where(b => !after.ContainsKey(b.Key)))
                lines.Add($"  deleted {state["Class"]} {id} \"{state["Name"]}\"");
            foreach (var (id, state) in after.Where(a => before.ContainsKey(a.Key)))
            {
                var old = before[id];
                foreach (var key in state.Keys.Union(old.Keys))
                {
                    state.TryGetValue(key, out var newValue);
                    old.TryGetValue(key, out var oldValue);
                    if (newValue != oldValue)
                        lines.Add($"  {state["Class"]} {id}: {key} \"{oldValue}\" -> \"{newValue}\"");
                }
            }

            Console.WriteLine(lines.Count == 0 ? "No changes." : "Changes:");
            lines.ForEach(Console.WriteLine);
        }
    }
}
