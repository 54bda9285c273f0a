/*
 * Holds one boolean user setting, IsOnlyUsedViewTemplates.
 */
namespace mprViewTemplateManager
{
    public class UserConfig
    {
        public bool IsOnlyUsedViewTemplates { get; set; }
    }
}
