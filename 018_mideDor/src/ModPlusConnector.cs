  namespace mideDor;

  using System.Collections.Generic;
  using ModPlusAPI.Abstractions;
  using ModPlusAPI.Enums;
  using ModPlusAPI.IO;
  using RenbeRia.Abstractions;

  /// <summary>
  /// Module connection class
  /// </summary>
  public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
  {
      /// <inheritdoc />
      public SupportedProduct SupportedProduct => SupportedProduct.Revit;

      /// <inheritdoc />
      public string Name => "mideDor";

      /// <inheritdoc />
      public string Price => "1";

      /// <inheritdoc />
      public string AvailProductExternalVersion => "2022";

      /// <inheritdoc />
      public string FullClassName => "mideDor.Commands.PrintCommand";

      /// <inheritdoc />
      public bool CanAddToRibbon => true;

      /// <inheritdoc />
      public string ToolTipHelpImage => string.Empty;

      /// <inheritdoc />
      public List<string> SubPluginsNames => new List<string>();

      /// <inheritdoc />
      public List<string> SubHelpImages => new List<string>();

      /// <inheritdoc />
      public List<string> SubClassNames => new List<string>();

      /// <inheritdoc />
      public string AvailabilityClassName => "mideDor.Commands.CommandAvailability";

      /// <inheritdoc />
      public List<string> AvailabilityClassNameForSubCommands => new List<string>();

      /// <inheritdoc />
      public bool BuildOnlySubCommands => false;
  }
