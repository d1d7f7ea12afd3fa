/*
 * A load state that shows a host-migration message for five seconds before running the normal
 * load. That load's SetupLoadingScreen then replaces these texts with the level's own.
 */
using Roost;
using System.Collections;
using UnityEngine;

public class GameState_HostMigration : GameState_Load
{
    public GameState_HostMigration()
    { }

    protected override IEnumerator Load()
    {
        if ( m_loadingScreen != null )
        {
            m_loadingScreen.TitlePreface.text = "请等待";
            m_loadingScreen.Title.text = "正在迁移主机";
            m_loadingScreen.Description.text = "前主机已断开，正在迁移新主机";

            yield return new WaitForSeconds( 5.0f );
        }

        yield return m_coroutineKeeper.StartCoroutine( base.Load() );
    }
}
