/*
 * Helpers shared by the Renga tests. Open writes the JSON to a temporary file, loads it, opens the
 * project in a new ApplicationClass and deletes the file whether or not loading succeeds.
 * UseLanguage writes a language file and makes it current, and ResetLanguage goes back to the
 * default; test constructors and Dispose call them in pairs. Text reads an attribute's value as a
 * string.
 */
namespace LanleTro.Tests.RengaPlugins
{
    using System;
    using System.IO;
    using ModPlusAPI;
    using Renga;
    using Renga.Host;
    using RengaHost;

    /// <summary>
    /// A model opened in the Renga stand-in from the runner's JSON form, and the language whose items the
    /// launcher and the add-in read (conjunctions and units of the object filter), current while a test runs.
    /// </summary>
    internal static class TestModel
    {
        public const string LanguageName = "en-XX";

        public static Project Open(string json)
        {
            // A GUID in the name keeps repeated or parallel opens from writing to the same file.
            var file = Path.Combine(Path.GetTempPath(), "LanleTro.Tests.model." + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(file, json);
            try
            {
                var project = ModelFile.Load(file);
                new ApplicationClass().OpenProject(project);
                return project;
            }
            finally
            {
                // The file is deleted in finally, whether the load and open succeed or throw.
                File.Delete(file);
            }
        }

        public static void UseLanguage()
        {
            // The file is written into the languages directory under LanguageName, the same name
            // that SetCurrentLanguage is given next.
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, LanguageName + ".xml"),
                "<ModPlus><Common><and>and</and><or>or</or><m>m</m><cm>cm</cm><mm>mm</mm><g>g</g><kg>kg</kg><ton>t</ton>" +
                "<yes>yes</yes><no>no</no><property>property</property><parameter>parameter</parameter></Common></ModPlus>");
            Language.SetCurrentLanguage(LanguageName);
        }

        public static void ResetLanguage() => Language.SetCurrentLanguage(Language.DefaultLanguageName);

        /// <summary>
        /// Parameters are searched before properties, so a parameter wins when both share the name.
        /// The result is null when neither has it.
        /// </summary>
        public static string Text(this ModelObject modelObject, string parameterOrProperty)
        {
            foreach (var parameter in modelObject.Parameters.Items)
            {
                if (parameter.Name == parameterOrProperty)
                    return parameter.GetStringValue();
            }

            foreach (var property in modelObject.Properties.Items)
            {
                if (property.Name == parameterOrProperty)
                    return property.GetStringValue();
            }

            return null;
        }
    }
}
