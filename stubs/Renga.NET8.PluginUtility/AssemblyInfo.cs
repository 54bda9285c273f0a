// Stand-in of Renga's plug-in utility for .NET 8 plug-ins: the connector program of 023 reads only its file version.
[assembly: System.Reflection.AssemblyDescription("Stand-in of Renga.NET8.PluginUtility: its file version is the Renga API version that the attached plug-in requires")]
