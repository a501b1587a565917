/*
 * Enumerates four XML document kinds: WebConfig, AppConfig, NHibernate and XmlDoc.
 */
namespace EVMETOR.UpgradeTool
{
    public enum XMLType
    {
        WebConfig,
        AppConfig,
        NHibernate,
        XmlDoc
    }
}
