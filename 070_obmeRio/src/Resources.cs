namespace obmeRio
{
    /// <summary>
    /// Keys of the add-in's language items that the handlers name through nameof; the texts are in the language files.
    /// </summary>
    internal static class Resources
    {
        public const string handlerCannotLinkDocumentToItself = nameof(handlerCannotLinkDocumentToItself);
        public const string handlerLinkFileNotFoundFormat = nameof(handlerLinkFileNotFoundFormat);
        public const string linkWorksetsLinkNotFoundWarningFormat = nameof(linkWorksetsLinkNotFoundWarningFormat);
        public const string linkWorksetsMultipleOpenDocumentsError = nameof(linkWorksetsMultipleOpenDocumentsError);
        public const string linkWorksetsNestedNotSupportedError = nameof(linkWorksetsNestedNotSupportedError);
        public const string linkWorksetsNotWorksharedInfoFormat = nameof(linkWorksetsNotWorksharedInfoFormat);
        public const string linkWorksetsReadErrorWarningFormat = nameof(linkWorksetsReadErrorWarningFormat);
    }
}
