using FairyGUI;
using UnityEngine;

/// <summary>
/// This is the loader extension that XXMain registers: it loads a ui:// URL's texture from its own
/// bundle, or from Resources in local mode.
/// </summary>
public class XXGLoader : GLoader
{
    protected override void LoadExternal()
    {
        XXUrl xxUrl = XXUtil.DecodeUrl(url);
        Texture2D texture = null;
        if (XXConst.isLocal)
        {
            texture = Resources.Load(xxUrl.pkgPath + "/" + xxUrl.pkgName, typeof(Texture2D)) as Texture2D;
        }
        else
        {
            AssetBundle bundle = AssetBundle.LoadFromFile(XXPath.resourcePath + xxUrl.abName);
            if (bundle != null)
            {
                texture = bundle.LoadAsset<Texture2D>(xxUrl.pkgName);
            }
        }
        if (texture != null)
        {
            onExternalLoadSuccess(new NTexture(texture));
        }
        else
        {
            onExternalLoadFailed();
        }
    }
}
