/*
 * Trigger volume that registers itself with the player camera while the local player is inside it,
 * and lets the server switch the volume off on every client over Photon.
 */
using Roost;
using UnityEngine;

[RequireComponent(typeof(Collider), typeof(PhotonView))]
public class CombatVolume : Photon.MonoBehaviour {
	private void OnTriggerEnter(Collider other) {
		BaseEntity entity = other.GetComponentInParent<BaseEntity>();
		if (entity != null && entity == GameManager.Instance.LocalPlayer) {
			GameManager.Instance.PlayerCamera.RegisterCombatVolume(transform);
		}
	}

	private void OnTriggerExit(Collider other) {
		BaseEntity entity = other.GetComponentInParent<BaseEntity>();
		if (entity != null && entity == GameManager.Instance.LocalPlayer) {
			GameManager.Instance.PlayerCamera.DeregisterCombatVolume(transform);
		}
	}

	/// <summary>
	/// Deregistering on disable and on destroy keeps the camera from holding a volume the player
	/// can no longer leave through a trigger exit.
	/// </summary>
	private void OnDisable() {
		GameManager.Instance.PlayerCamera.DeregisterCombatVolume(transform);
	}


	private void OnDestroy() {
		GameManager.Instance.PlayerCamera.DeregisterCombatVolume(transform);
	}

	/// <summary>
	/// Only the server sends the RPC; on clients this call does nothing.
	/// </summary>
	public void Deactivate() {
		if (ConnectionManager.Instance.IsServer) {
			photonView.RPC("Deactivate_RPC", PhotonTargets.All);
		}
	}

	[PunRPC]
	private void Deactivate_RPC() {
		gameObject.SetActive(false);
	}
}
