/*
 * Shows a first-launch consent window and records acceptance in PlayerPrefs, so later launches
 * skip the window. All state is static. ShowUI builds the window and wires its buttons. Link
 * clicks fetch a detail text over HTTP into a scrolling page. Confirming disposes the window and
 * moves on to the config download. Controller c1 switches pages: 0 is the main page, 1 the detail
 * text, and 2 the page that btn_sure opens.
 */
using FairyGUI;
using UnityEngine;


public class XXAgreementView
{
    private static GComponent view;

    private static GTextField lbl_tip;

    private static GComponent lbl_info;

    private static GTextField lbl_info_title;


    public static bool CheckAgreement()
    {
        // For this game type the agreement is never shown.
        if (XXConst.gameType == (int)XXMain.GameType.魔力)
        {
            return true;
        }
        // Only onClickConfirm sets this value, to 1, so acceptance lasts across launches.
        if (PlayerPrefs.GetInt("acceptStart", 0) > 0)
        {
            return true;
        }
        return false;
    }

    public static void ShowUI()
    {
        // The BeforeLoading package must already be loaded before this call.
        view = UIPackage.CreateObject("BeforeLoading", "AgreementWindow").asCom;
        view.MakeFullScreen();
        GRoot.inst.AddChild(view);
        view.xy = Vector2.zero;
        lbl_tip = view.GetChild("tip").asCom.GetChild("title").asTextField;
        lbl_info = view.GetChild("info").asCom;
        lbl_info_title = lbl_info.GetChild("title").asTextField;
        lbl_tip.onClickLink.Add((sender) => {
            onClickTip(sender);
        });
        view.GetChild("btn_sure").onClick.Add(() => {
            view.GetController("c1").selectedIndex = 2;
        });
        view.GetChild("btn_back").onClick.Add(() => {
            Application.Quit();
        });
        view.GetChild("close").onClick.Add(() => {
            view.GetController("c1").selectedIndex = 0;
        });
        view.GetChild("btn_confirm").onClick.Add(() => {
            onClickConfirm();
        });
        //加载用户协议
        SetTipText(lbl_tip, "ProtectGuide");
    }

    private static void onClickTip(EventContext eventContext) {
        var url = "";
        // Link data "1" and "2" choose which agreement text is fetched into the detail page.
        if (eventContext.data.ToString() == "1")
            url = "fuwuxieyi";
        else if (eventContext.data.ToString() == "2")
            url = "yinsixieyi";

        // The download is asynchronous, so the page switches at once and the text arrives later.
        SetTipText(lbl_info_title, url);
        lbl_info.scrollPane.ScrollTop();
        view.GetController("c1").selectedIndex = 1;
    }

    private static void onClickConfirm()
    {
        GRoot.inst.RemoveChild(view);
        view.Dispose();
        // Saved after the window is disposed; StartDownloadConfig then hands control to
        // XXUpdateView's config download.
        PlayerPrefs.SetInt("acceptStart", 1);
        XXUpdateView.StartDownloadConfig();
    }

    /// <summary>
    /// 设置协议文本
    /// </summary>
    /// <param name="label"></param>
    /// <param name="txtType"></param>
    private static void SetTipText(GTextField label,string txtType)
    {
        string agreementName = XXConst.AgreementName;
        string pathUrl = string.Format("https://agreement-cdn.example/agreement/{0}_{1}.txt", agreementName, txtType);
        XXDownload.DownloadFile(pathUrl, "", delegate (XXDownload.XXDownEnum result, byte[] _data) {
            // On a failed download the label keeps its previous text.
            if (result == XXDownload.XXDownEnum.error)
            {
                return;
            }
            label.text = System.Text.Encoding.Default.GetString(_data);
        }, 100, true);
    }

   
}
