/// <summary>
/// This holds a ui:// URL as XXUtil.DecodeUrl splits it.
/// </summary>
public class XXUrl
{
    public string originUrl;
    public string pkgPath;
    public string pkgName;
    public string abName;
}
