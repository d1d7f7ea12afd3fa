/*
 * Reuses the loading screen as a title screen: Initialize shows only the logo on a black
 * background, hiding the header, image background and spinner and blanking the tip.
 */
using UnityEngine;

public class TitleController : PanelController
{
    public TitleController(LoadingScreen loadingScreen)
        : base(loadingScreen)
    {
        m_loadingScreen = loadingScreen;
    }

    public override void Initialize()
    {
        base.Initialize();

        Roost.Debug.Assert(m_loadingScreen != null);

        m_loadingScreen.Header.SetActive(false);
        m_loadingScreen.Tip.text = string.Empty;
        m_loadingScreen.BlackBackground.gameObject.SetActive(true);
        m_loadingScreen.ImageBackground.gameObject.SetActive(false);
        m_loadingScreen.Logo.gameObject.SetActive(true);
        m_loadingScreen.Spinner.SetActive(false);
    }

    private readonly LoadingScreen m_loadingScreen;
}
