/*
 * Keeps one blip widget on a minimap for each active MinimapBlipTarget and places it by the
 * target's offset from the local player, as seen from the player camera. Update does nothing
 * without a local player. Otherwise it first creates blips for targets that have none, then
 * destroys blips whose targets are null or inactive and repositions the rest. CleanUp destroys
 * every blip and empties the map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MinimapController
{
	private readonly Minimap m_minimap;
	/// <summary>
	/// Keys are the blip widgets and values are their targets, so finding a target's blip uses
	/// ContainsValue, a linear scan for each target.
	/// </summary>
	private Dictionary<MinimapBlip, MinimapBlipTarget> m_blips = new Dictionary<MinimapBlip, MinimapBlipTarget>();

	// Constructor

	public MinimapController( Minimap minimap )
	{
		this.m_minimap = minimap;

		Roost.Debug.Assert( m_minimap.Center != null );
		Roost.Debug.Assert( m_minimap.Border != null );
		Roost.Debug.Assert( m_minimap.Mask != null );
	}

	// Public Functions

	public void Update()
	{
		if( null == GameManager.Instance.LocalPlayer )
		{
			return;
		}

		foreach( MinimapBlipTarget blipTarget in MinimapBlipTarget.ActiveBlipTargets )
		{
			Roost.Debug.Assert( blipTarget != null );

			if( !m_blips.ContainsValue( blipTarget ) )
			{
				Roost.Debug.Assert( null != blipTarget.BlipPrefab );
				MinimapBlip newBlip = UIManager.Instance.CreateWidget<MinimapBlip>( blipTarget.BlipPrefab, m_minimap.Center );
				Roost.Debug.Assert( newBlip != null );
				m_blips[newBlip] = blipTarget;
			}
		}

		// The keys are copied because the loop removes entries, and a Dictionary cannot change
		// while it is enumerated.
		List<MinimapBlip> blipsToCleanUp = new List<MinimapBlip>( m_blips.Keys );

		foreach( MinimapBlip blip in blipsToCleanUp )
		{
			Roost.Debug.Assert( blip != null );
			MinimapBlipTarget blipTarget = m_blips[blip];

			if( blipTarget == null || !MinimapBlipTarget.IsBlipTargetActive( blipTarget ) )
			{
				// The entry is removed before Destroy, and continue skips positioning, so a
				// dropped blip is not touched again.
				m_blips.Remove( blip );
				GameObject.Destroy( blip.gameObject );
				continue;
			}

			Roost.Debug.Assert( blipTarget != null );
			Roost.Debug.Assert( blip != null );
			UpdateBlip( blipTarget, blip );
		}
	}

	// Private Functions

	private void UpdateBlip( MinimapBlipTarget target, MinimapBlip blip )
	{
		Roost.Debug.Assert( target != null );
		Roost.Debug.Assert( blip != null );

		if( target.ShowOrientation )
		{
			float targetYaw = target.transform.eulerAngles.y;
			float cameraYaw = GameManager.Instance.PlayerCamera.transform.eulerAngles.y;
			Vector3 newBlipEulerAngles = blip.transform.eulerAngles;
			// The blip's roll is camera yaw minus target yaw. For example, a camera at 90 and a
			// target at 30 give z = 60, and a target facing the camera's heading gives 0.
			newBlipEulerAngles.z = cameraYaw - targetYaw;
			blip.transform.eulerAngles = newBlipEulerAngles;
		}

		Vector3 blipPos = TransformToMinimapSpace( target.transform.position );
		// Example: a Width of 200 gives a radius of 100. An always-visible target mapped to (150,
		// 0) moves under Border and is pulled to a radius of (Border width − BorderThickness) / 2,
		// such as (260 − 30) / 2 = 115, in the same direction.
		if( target.AlwaysVisible && blipPos.magnitude >= m_minimap.Width * 0.5f )
		{
			blip.transform.SetParent( m_minimap.Border, true );
			blipPos = blipPos.normalized * ( ( m_minimap.Border.GetComponent<RectTransform>().sizeDelta.x - m_minimap.BorderThickness ) * 0.5f );
		}
		else
		{
			blip.transform.SetParent( m_minimap.Center, true );
		}

		// localPosition is relative to whichever parent was just chosen, Border or Center.
		blip.transform.localPosition = blipPos;
	}

	private Vector3 TransformToMinimapSpace( Vector3 worldPosition )
	{
		// Convert the world position to the camera's local frame
		Vector3 cameraSpacePosition = GameManager.Instance.PlayerCamera.transform.InverseTransformPoint( worldPosition );

		// Get the local player's position in camera space
		Vector3 cameraSpacePlayerPos = GameManager.Instance.PlayerCamera.transform.InverseTransformPoint( GameManager.Instance.LocalPlayer.transform.position );

		// Convert the quad in to a 2D quad ignoring the camera's y position
		Vector2 quadSpacePosition = new Vector2( cameraSpacePosition.x - cameraSpacePlayerPos.x, cameraSpacePosition.z - cameraSpacePlayerPos.z );

		// Scale the point down to map the size of the quad to minimap size
		quadSpacePosition.x *= m_minimap.Scale / m_minimap.Width;
		// Both axes are scaled by Scale / Width. For example, Scale 500 and Width 250 double the
		// offsets. x is camera-right and y is camera-forward, so the map turns with the camera and
		// the player sits at the center.
		quadSpacePosition.y *= m_minimap.Scale / m_minimap.Width;

		// The Vector2 converts to a Vector3 with z = 0.
		return quadSpacePosition;
	}

	public void CleanUp()
	{
		foreach( MinimapBlip blip in m_blips.Keys )
		{
			Roost.Debug.Assert( blip != null );
			// Each blip's whole GameObject is destroyed, and the map is cleared only after the
			// loop so it is not changed while being enumerated.
			GameObject.Destroy( blip.gameObject );
		}

		m_blips.Clear();
	}
}
