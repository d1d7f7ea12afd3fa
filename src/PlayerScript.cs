/*
 * Each frame, moves the locally controlled player from shaped stick input through the
 * CharacterController, relative to the camera's flattened axes, and broadcasts jumps to every
 * client over Photon. Turning and moving stop while the base character is in an action or being
 * hit, and light actions stop only the movement. When OnDeath runs, a coroutine waits for landing
 * before it plays the knockout fall animation.
 */
using System.Collections;
using UnityEngine;
using Roost;
using System.Collections.Generic;
using Debug = Roost.Debug;

public class PlayerScript : BaseCharacterController<PlayerCharacter>
{
	const int kVelocityQueueSize = 15;

    /// <summary>
    /// Viewport space spans 0 to 1, so this accepts a 10% margin past each screen edge; z below
    /// zero means the point is behind the camera.
    /// </summary>
    bool IsPositionWithinViewFrustum(Vector3 position)
    {
        var viewportPosition = GameManager.Instance.PlayerCamera.Camera.WorldToViewportPoint(position);
        return viewportPosition.x >= -0.1f && viewportPosition.x <= 1.1f && viewportPosition.y >= -0.1f && viewportPosition.y <= 1.1f && viewportPosition.z >= 0.0f;
    }

    [SerializeField]
	private Animation m_animation;

    [SerializeField]
    private AnimationClip m_jumpAnimation;

    [SerializeField]
    private AnimationClip m_koFallAnimation;

    CharacterController m_characterController;

    [SerializeField]
    private AnimationCurve m_inputCurve = new AnimationCurve();

    [SerializeField]
    private float m_jumpHeight = 30f;

    Vector3 m_moveDirection = Vector3.zero;

    private float m_scaler = 1.0f;

    protected override void Awake()
	{
		base.Awake();

		Debug.Assert(m_animation != null);

		m_characterController = GetComponent<CharacterController>();
		Debug.Assert(m_characterController != null);

        // Both clips must be assigned, because their names index the Animation component here.
        m_animation[m_koFallAnimation.name].layer = (int)AnimationLayer.BasicActions;
        m_animation[m_jumpAnimation.name].layer = (int)AnimationLayer.Gravity;
	}

	public override Vector3 GetDesiredDirection()
	{
		Debug.Assert(m_base.IsControlledLocally);

		if (IsDirectionIndicated())
		{
            float moveX = ApplicationManager.Instance.PlayerInput.Move.X;
            float moveY = ApplicationManager.Instance.PlayerInput.Move.Y;

            Vector3 camForward = Camera.main.transform.TransformDirection(Vector3.forward);
            camForward.y = 0;
            camForward.Normalize();

            Vector3 camRight = Camera.main.transform.TransformDirection(Vector3.right);
            camRight.y = 0;
            camRight.Normalize();

			return (camForward * moveY + camRight * moveX).normalized;
		}
		
		return base.GetDesiredDirection();
	}

	public override bool IsDirectionIndicated()
	{
		Debug.Assert(m_base.IsControlledLocally);

        // Sums the absolute axes instead of taking the vector length: a diagonal of 0.4, 0.4 sums
        // to 0.8 and counts, but 0.7 on one axis alone does not.
        return Mathf.Abs(ApplicationManager.Instance.PlayerInput.Move.X) + Mathf.Abs(ApplicationManager.Instance.PlayerInput.Move.Y) > 0.75f;
	}

	void Update()
	{
        if (m_base.IsControlledLocally)
        {
			if (GameManager.Instance.AllowPlayerControl)
			{
				float moveX = ApplicationManager.Instance.PlayerInput.Move.X;
				float moveY = ApplicationManager.Instance.PlayerInput.Move.Y;

				Vector2 moveInput = new Vector2(moveX, moveY);
				// Clamps the stick length to 1, remaps it through the curve, then applies it to
				// the original direction: input (0.3, 0.4) has length 0.5 and becomes direction
				// (0.6, 0.8) scaled by the curve's value at 0.5.
				float magnitude = Mathf.Clamp01(moveInput.magnitude);
				magnitude = m_inputCurve.Evaluate(magnitude);
				moveInput = moveInput.normalized * magnitude;
				moveX = moveInput.x;
				moveY = moveInput.y;

				// If our cameras are pointing at the same angle as us, then we use this for our orientation
				Vector3 camForward = Camera.main.transform.TransformDirection(Vector3.forward);
				camForward.y = 0;
				camForward.Normalize();

				Vector3 camRight = Camera.main.transform.TransformDirection(Vector3.right);
				camRight.y = 0;
				camRight.Normalize();

				m_moveDirection = new Vector3(moveX, 0, moveY);
				m_moveDirection.y = 0; // Alway keep 'y' at zero

				Vector3 finalForward = Vector3.zero;
				Vector3 finalSideways = Vector3.zero;

				if (!m_base.InAction && !m_base.IsHit && m_moveDirection != Vector3.zero)
				{
					Vector3 targetRotation = Quaternion.LookRotation(m_moveDirection).eulerAngles;
					// The input heading is relative to the camera, so adding the camera's yaw
					// turns it into a world heading.
					targetRotation = new Vector3(0, targetRotation.y + Camera.main.transform.eulerAngles.y, 0);

					Vector3 newDirection = this.transform.eulerAngles;
					// A lerp factor of 10 × deltaTime closes about a sixth of the remaining angle
					// per frame at 60 fps.
					newDirection.y = Mathf.LerpAngle(this.transform.eulerAngles.y, targetRotation.y, 10.0f * Time.deltaTime);
					this.transform.eulerAngles = newDirection;

					if (!m_base.InLightAction)
					{
						finalForward = m_scaler * camForward * (m_base.MovementSpeed * m_base.MovementSpeedModifier) * moveY;
						finalSideways = m_scaler * camRight * (m_base.MovementSpeed * m_base.MovementSpeedModifier) * moveX;

						m_characterController.Move(finalForward * Time.deltaTime);
						m_characterController.Move(finalSideways * Time.deltaTime);
					}
				}
				else
				{
					m_moveDirection = Vector3.zero;
				}

				if (!m_base.InAction && m_base.IsGrounded && !m_base.IsHit && ApplicationManager.Instance.PlayerInput.Jump.WasPressed && !GameManager.Instance.State.ForcePlayerWalking() && GameManager.Instance.PlayerCamera.LockOnTarget == null)
				{
					// Sent to all clients, this one included, so the jump itself runs only through
					// the Jump RPC.
					m_base.PhotonView.RPC("Jump", PhotonTargets.All, m_jumpHeight);
				}
			}
        }
	}

    [PunRPC]
    void Jump(float height)
    {
        m_base.Cancel();
		m_base.CancelFunctions();
        m_base.Gravity = height;
        // Stopping first rewinds the clip, so the crossfade restarts the jump from its beginning.
        m_animation.Stop(m_jumpAnimation.name);
        m_animation.CrossFade(m_jumpAnimation.name, 0.1f);
        m_base.NotifyCamera();
    }

    void OnDeath()
    {
        StartCoroutine(OnDeath_Coroutine());
    }

    IEnumerator OnDeath_Coroutine()
    {
        m_base.FX.DeathSound();
        while (!m_base.IsGrounded)
        {
            // Checks once per frame, so the fall animation starts on landing rather than in
            // mid-air.
            yield return new WaitForEndOfFrame();
        }

        m_animation.CrossFade(m_koFallAnimation.name, 0.1f);
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
    }
}
