/*
 * Swaps a TextureRepeater to a given texture while the character message is playing and can
 * restore the default afterwards. Each frame, the server copies IsPlaying into m_messagePlaying,
 * and Photon sends that flag to the clients. Every peer's Update then applies or reverts the
 * texture when the flag changes.
 */
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class TexturedCharacterMessageAction : CharacterMessageAction
{
    [Header("Texture")]
    [SerializeField]
    private PhotonView m_photonView;

    [SerializeField]
	private Texture m_texture;

	[SerializeField]
	private TextureRepeater m_textureRepeater;

	[SerializeField]
	private bool m_returnToDefaultTexture = true;

    /// <summary>
    /// Ensures the texture is set once per playback instead of every frame.
    /// </summary>
    private bool m_textureSwitched;

    private bool m_messagePlaying;

    private void Awake()
    {
        Roost.Debug.Assert(m_textureRepeater != null);

        // Falls back to the PhotonView on this object when none is assigned.
        if(m_photonView == null)
        {
            m_photonView = GetComponent<PhotonView>();
        }
        Roost.Debug.Assert(m_photonView != null);
        Roost.Util.SetupPhotonView(this, m_photonView, ViewSynchronization.Unreliable);
    }

	private void Update()
    {
        if(ConnectionManager.Instance.IsServer)
        {
            m_messagePlaying = IsPlaying;
        }
        
		if (m_messagePlaying)
        {
			if (!m_textureSwitched && m_textureRepeater != null)
            {
				m_textureRepeater.SetTexture(m_texture);
				m_textureSwitched = true;
			}
        }
        else
        {
            // With m_returnToDefaultTexture off, m_textureSwitched stays true, so the new texture
            // remains and later playbacks don't set it again.
            if(m_returnToDefaultTexture)
			{
                if(m_textureSwitched && m_textureRepeater != null)
				{
					m_textureRepeater.RevertToDefaultTexture();
					m_textureSwitched = false;
				}
            }
        }
    }

    private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(m_messagePlaying);
        }
        else
        {
            m_messagePlaying = (bool)stream.ReceiveNext();
        }
    }
}
