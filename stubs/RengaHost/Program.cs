// The Renga runner: plays Renga for one plug-in, one model file and one action, and prints what the action changed.
namespace RengaHost
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text.Json;
    using System.Xml.Linq;
    using Renga;
    using Renga.Host;

    /// <summary>
    /// Reads the .rndesc file, opens the model file, loads the plug-in and starts it as Renga does, selects
    /// the given objects, triggers the action the plug-in put into the UI (by its text or number) and prints
    /// what changed; the model can be saved afterwards. Exits with 0 when done, 1 on an error and 2 when no
    /// single enabled action fits.
    /// </summary>
    public static class Program
    {
        private const string Usage =
            "usage: RengaHost <plugin.rndesc> <model.json> <action text or number> [--select id,id,...] [--save model.json]";

        public static int Main(string[] args)
        {
            var positional = new List<string>();
            string select = null;
            string save = null;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--select" && i + 1 < args.Length)
                    select = args[++i];
                else if (args[i] == "--save" && i + 1 < args.Length)
                    save = args[++i];
                else
                    positional.Add(args[i]);
            }

            if (positional.Count != 3)
            {
                Console.Error.WriteLine(Usage);
                return 1;
            }

            try
            {
                return Run(positional[0], positional[1], positional[2], select, save);
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception);
                return 1;
            }
        }

        private static int Run(string rndescPath, string modelPath, string actionName, string select, string save)
        {
            // The plug-in's folder is the one of its description; the file it names may stand elsewhere.
            rndescPath = Path.GetFullPath(rndescPath);
            var description = XElement.Load(rndescPath);
            string Value(string name) => description.Element(name)?.Value;
            var pluginFolder = Path.GetDirectoryName(rndescPath);
            var pluginFile = Path.Combine(pluginFolder, Value("PluginFilename"));
            Console.WriteLine($"Plug-in {Value("Name")} {Value("Version")} (API {Value("RequiredAPIVersion")}, {Value("PluginType")}): {pluginFile}");

            var application = new ApplicationClass();
            var project = ModelFile.Load(modelPath);
            application.OpenProject(project);

            var plugin = CreatePlugin(pluginFile);
            if (!plugin.Initialize(pluginFolder))
            {
                Console.Error.WriteLine("The plug-in did not start.");
                return 1;
            }

            try
            {
                if (select != null)
                    application.Selection.SetSelectedObjects(select.Split(',').Select(int.Parse).ToArray());

                var ui = (UI)application.UI;
                var actions = ui.GetActions()
                    .Select(a => a.Action)
                    .Where(a => a.Id.ToString() == actionName || string.Equals(a.DisplayName, actionName, StringComparison.OrdinalIgnoreCase))
                    .Distinct()
                    .ToList();
                if (actions.Count != 1)
                {
                    Console.Error.WriteLine(actions.Count == 0 ? $"No action \"{actionName}\" in the UI; it has:" : $"Several actions are \"{actionName}\":");
                    foreach (var (path, action) in ui.GetActions())
                        Console.Error.WriteLine($"  {action.Id}: {path} > {action.DisplayName}");
                    return 2;
                }

                var before = Snapshot(project);
                var selectionBefore = Selected(application);
                Console.WriteLine($"Action {actions[0].Id}: {actions[0].DisplayName}");
                if (!actions[0].Trigger())
                {
                    Console.Error.WriteLine("The action is disabled.");
                    return 2;
                }

                PrintChanges(before, Snapshot(project), selectionBefore, Selected(application));
                if (save != null)
                    ModelFile.Save(project, save);
                return 0;
            }
            finally
            {
                application.CloseProject();
                plugin.Stop();
            }
        }

        /// <summary>
        /// Loads the plug-in's assembly (its references resolve from its folder) and makes its class that
        /// implements <see cref="IPlugin"/>; types that fail to load are passed over.
        /// </summary>
        private static IPlugin CreatePlugin(string path)
        {
            var assembly = Assembly.LoadFrom(path);
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                types = exception.Types.Where(t => t != null).ToArray();
            }

            var type = types.FirstOrDefault(t => t.IsClass && !t.IsAbstract && typeof(IPlugin).IsAssignableFrom(t))
                       ?? throw new InvalidOperationException($"{path} has no class that implements Renga.IPlugin.");
            return (IPlugin)Activator.CreateInstance(type);
        }

        private static string Selected(IApplication application) =>
            string.Join(", ", (int[])application.Selection.GetSelectedObjects());

        /// <summary>
        /// Every object of the project by id: how it is named in the output, and its values as text.
        /// </summary>
        private static Dictionary<int, (string Label, Dictionary<string, string> Values)> Snapshot(Project project)
        {
            var file = ModelFile.From(project);
            return new[] { (Place: string.Empty, file.Objects) }
                .Concat(file.Drawings.Concat(file.Assemblies).Select(m => (Place: $" in {m.Name}", m.Objects)))
                .SelectMany(m => m.Objects.Select(o => (m.Place, Object: o)))
                .ToDictionary(
                    x => x.Object.Id.Value,
                    x => ($"object {x.Object.Id} ({x.Object.Type} \"{x.Object.Name}\"){x.Place}", Values(x.Object)));
        }

        private static Dictionary<string, string> Values(ModelFile.ObjectData o)
        {
            string Text(object value) => JsonSerializer.Serialize(value);
            var values = new Dictionary<string, string>
            {
                ["name"] = Text(o.Name),
                ["type"] = o.Type,
                ["material"] = Text(o.MaterialId),
                ["layered material"] = Text(o.LayeredMaterialId) + "/" + Text(o.LayeredMaterialGroupId)
            };
            if (o.Text != null)
                values["text"] = Text(o.Text.Select(p => string.Concat(p.EnumerateArray().Select(t => t.GetProperty("Text").GetString()))));
            foreach (var parameter in o.Parameters)
                values["parameter " + parameter.Name] = Text(parameter.Value);
            foreach (var property in o.Properties)
                values["property " + property.Name] = Text(property.Value);
            foreach (var quantity in o.Quantities)
                values["quantity " + quantity.Name] = Text(quantity.Value);
            return values;
        }

        private static void PrintChanges(
            Dictionary<int, (string Label, Dictionary<string, string> Values)> before,
            Dictionary<int, (string Label, Dictionary<string, string> Values)> after,
            string selectionBefore,
            string selectionAfter)
        {
            var changes = new List<string>();
            foreach (var id in before.Keys.Union(after.Keys).OrderBy(id => id))
            {
                if (!after.TryGetValue(id, out var now))
                {
                    changes.Add($"removed {before[id].Label}");
                }
                else if (!before.TryGetValue(id, out var old))
                {
                    changes.Add($"added {now.Label}");
                }
                else
                {
                    foreach (var key in old.Values.Keys.Union(now.Values.Keys))
                    {
                        var oldValue = old.Values.GetValueOrDefault(key, "none");
                        var newValue = now.Values.GetValueOrDefault(key, "none");
                        if (oldValue != newValue)
                            changes.Add($"{old.Label}: {key}: {oldValue} -> {newValue}");
                    }
                }
            }

            if (selectionBefore != selectionAfter)
                changes.Add($"selection: [{selectionBefore}] -> [{selectionAfter}]");

            Console.WriteLine(changes.Count == 0 ? "No changes." : "Changes:");
            foreach (var change in changes)
                Console.WriteLine("  " + change);
        }
    }
}
