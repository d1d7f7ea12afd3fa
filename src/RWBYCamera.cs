/*
 * Drives a third-person camera rig that follows a target entity every frame. LateUpdate picks one
 * of five camera profiles (stationary, explore, minor combat, combat, locked-on) from the lock
 * state, sprinting, nearby living Grimm, registered combat volumes, recent targeted abilities and
 * player speed. TransitionState then blends toward that profile through a CameraTransition, which
 * interpolates the boom position and rotation along a curve chosen for that pair of profiles. The
 * rig's own transform carries yaw and pitch, driven by mouse or stick input or by auto-assist
 * swing velocities; the child camera then sits on the blended boom direction and is pulled in when
 * terrain blocks it. Nothing happens until SetFollowTarget supplies a target, and Shake adds a
 * coroutine-driven jitter on top.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Roost;
using UnityEngine;
using Debug = Roost.Debug;

public class RWBYCamera : MonoBehaviour
{
  /// <summary>
  /// Shared by the three lock events; the end event is always raised with null.
  /// </summary>
  public delegate void CameraLockDelegate(BaseEntity lockTarget);

  /// <summary>
  /// Raised from LateUpdate on a frame where a lock target exists but the current profile is not
  /// yet the locked-on one, so it fires once per entry into lock.
  /// </summary>
  public event CameraLockDelegate event_OnBeginLock;

  /// <summary>
  /// Raised by SetLockState only when one non-null target is replaced by a different non-null
  /// target.
  /// </summary>
  public event CameraLockDelegate event_OnChangeLockTarget;

  /// <summary>
  /// Raised from LateUpdate once the lock target is null while the locked-on profile is still
  /// current.
  /// </summary>
  public event CameraLockDelegate event_OnEndLock;

  [HeaderAttribute("Camera Data")]
  [SerializeField] private CameraData m_stationaryCameraData = new CameraData();

  [SerializeField] private CameraData m_exploreCameraData = new CameraData();

  [SerializeField] private CameraData m_minorCombatCameraData = new CameraData();

  [SerializeField] private CameraData m_combatCameraData = new CameraData();

  [SerializeField] private CameraData m_lockedOnCameraData = new CameraData();

  [HeaderAttribute("Transitions")]
  [SerializeField] private TransitionData m_stationaryToExplore = new TransitionData();

  [SerializeField] private TransitionData m_stationaryToCombat = new TransitionData();

  [SerializeField] private TransitionData m_exploreToStationary = new TransitionData();

  [SerializeField] private TransitionData m_exploreToCombat = new TransitionData();

  [SerializeField] private TransitionData m_combatToStationary = new TransitionData();

  [SerializeField] private TransitionData m_combatToExplore = new TransitionData();

  /// <summary>
  /// Used for every change into the locked-on profile, whatever the profile before it.
  /// </summary>
  [SerializeField] private TransitionData m_beginLockOn = new TransitionData();

  /// <summary>
  /// Used for every change out of the locked-on profile, whatever the profile after it.
  /// </summary>
  [SerializeField] private TransitionData m_endLockOn = new TransitionData();

  [HeaderAttribute("Centering")]
  [SerializeField][TooltipAttribute("The speed at which the camera will rotate its yaw while centering")] private float m_centeringYawVelocity = 540f;

  /// <summary>
  /// LateUpdate compares this value with the scaled centering yaw velocity. With the defaults of
  /// 540 and 10, that velocity drops below 1 once the remaining angle is under 10/540, about 0.02
  /// degrees.
  /// </summary>
  [SerializeField][TooltipAttribute("The angular distance between the camera and center direction yaws that will cause the centering to stop")] private float m_centeringYawDiffThreshold = 1f;

  [SerializeField][TooltipAttribute("The angular distance between the camera and center direction yaws that will cause the centering to slow down")] private float m_centeringYawDiffSlowdown = 10f;

  /// <summary>
  /// The nearby-enemy query takes at most this many Grimm. With the default of 2 and recent combat,
  /// one Grimm gives the minor combat profile and two or more give full combat.
  /// </summary>
  [SerializeField][TooltipAttribute("Camera will use minor combat boom if the number of detected enemies is FEWER than this number.")] private int m_minorCombatEnemyThreshold = 2;

  [HeaderAttribute("Terrain Adjustment")]
  [SerializeField][TooltipAttribute("Radius of the spherecast that tests for terrain between the camera and player.")] private float m_sphereCastRadius = 0.3f;

  /// <summary>
  /// SmoothDamp time for easing the camera back out; pulling in happens at once.
  /// </summary>
  [SerializeField][TooltipAttribute("Time taken to zoom back out when no longer cliping.")] private float m_returnSeconds = 0.4f;

  /// <summary>
  /// Layers tested by the pivot linecast, the overlap test and the boom casts.
  /// </summary>
  [SerializeField] private LayerMask m_layerMask = default(LayerMask);

  /// <summary>
  /// Measured from the rig's position, which lags the target slightly.
  /// </summary>
  [SerializeField] private float m_enemyDetectionDistance = 10f;

  [HeaderAttribute("Other Stuff")]
  [SerializeField] private Camera m_camera;

  /// <summary>
  /// With Time.deltaTime, this gives one speed sample per frame.
  /// </summary>
  private Vector3 m_previousTargetPosition = Vector3.zero;

  /// <summary>
  /// Holds up to the last five speed samples; their average smooths the speed used for profile
  /// choice and velocity assist.
  /// </summary>
  private Queue<float> m_velocityQueue = new Queue<float>();

  [SerializeField] private DepthOfFieldScatter m_depthOfField;

  [SerializeField] private SSAOPro m_ssao;

  [SerializeField] private FastBloom m_bloom;

  /// <summary>
  /// Supplies the forward direction for speed and repulsion and raises the jarring-action event.
  /// </summary>
  private BaseEntity m_targetEntity;

  /// <summary>
  /// The point the rig follows; LateUpdate does nothing while it is null.
  /// </summary>
  private Transform m_targetTransform;

  private BaseEntity m_lockOnTarget;

  /// <summary>
  /// Created in Awake; Shake starts its coroutines on it rather than on this component.
  /// </summary>
  private CoroutineKeeper m_shakeCoroutineKeeper;

  /// <summary>
  /// Non-null only while the camera waits, slow and idle, to fall back to stationary. Every
  /// TransitionState call sets it to null, so the wait starts over after any profile request.
  /// </summary>
  private Roost.Timer m_inactivityTimer;

  /// <summary>
  /// Set to 3 seconds by targeted abilities; combat counts as active until it has elapsed.
  /// </summary>
  private Roost.Timer m_combatTimer;

  /// <summary>
  /// Time of the last manual input or finished centering; auto-assist waits
  /// GlobalSettings.TimeBeforeCameraAutoAdjustSeconds after it.
  /// </summary>
  private float m_lastCameraAdjustmentTime;

  /// <summary>
  /// Degrees per second added to the rig's yaw by centering or auto-assist, damped toward zero each
  /// frame.
  /// </summary>
  private float m_swingYawVelocity;

  /// <summary>
  /// Degrees per second added to the rig's pitch by auto-assist, damped toward zero each frame.
  /// </summary>
  private float m_swingPitchVelocity;

  private bool m_isCentering;

  /// <summary>
  /// Flat direction the centering swing turns toward, set by CenterCamera.
  /// </summary>
  private Vector3 m_centeringDirection = Vector3.zero;

  /// <summary>
  /// SmoothDamp state for easing the boom back out after clipping.
  /// </summary>
  private float m_cameraDistanceSmoothVelocity;

  /// <summary>
  /// SmoothDamp state for the rig following the target.
  /// </summary>
  private Vector3 m_smoothFollowVelocity = Vector3.zero;

  /// <summary>
  /// As a set, a volume registered twice counts once and a single deregistration removes it. Any
  /// entry forces the full combat profile unless locked on or sprinting.
  /// </summary>
  private HashSet<Transform> m_combatVolumesContainingPlayer =
    new HashSet<Transform>();

  /// <summary>
  /// Data is the destination profile, and it supplies every tuning value even while the blend is
  /// only partway done.
  /// </summary>
  private CameraTransition m_currentTransition;

  public Camera Camera
  {
      get
      {
          return m_camera;
      }
  }

  public DepthOfFieldScatter DepthOfField
  {
      get
      {
          return m_depthOfField;
      }
  }

  public BaseEntity LockOnTarget
  {
      get
      {
          return m_lockOnTarget;
      }
  }

  public SSAOPro SSAO
  {
      get
      {
          return m_ssao;
      }
  }

  public FastBloom Bloom
  {
      get
      {
          return m_bloom;
      }
  }

  /// <summary>
  /// Keeps the rig alive across scene loads and seeds a transition, so m_currentTransition is set
  /// before any target exists.
  /// </summary>
  private void Awake()
  {
      UnityEngine.Object.DontDestroyOnLoad(gameObject);

      m_shakeCoroutineKeeper = CoroutineKeeper.Create();

      // Stationary to stationary, so the boom pose is the stationary one whatever the progress.
      m_currentTransition = new CameraTransition(
          m_exploreToStationary,
          m_stationaryCameraData,
          m_stationaryCameraData,
          0.0f);
      Compiler.Unused(m_currentTransition != null);
  }

  /// <summary>
  /// Re-enables the component and moves the rig to the scene root if it was parented. Unity also
  /// calls a method with this name when the component is reset in the editor.
  /// </summary>
  public void Reset()
  {
      enabled = true;
      if (transform.parent != null)
      {
          transform.SetParent(null);
      }
  }

  /// <summary>
  /// Moves the camera onto a new entity. It swaps the event subscriptions from the old target to
  /// the new one and then snaps the rig onto it.
  /// </summary>
  public void SetFollowTarget(BaseEntity targetEntity, Transform targetTransform)
  {
      Debug.Assert(targetEntity != null);
      Debug.Assert(targetTransform != null);

      // The old target's events are unhooked first, so a retarget does not leave jarring actions
      // or abilities from the previous entity still moving the camera.
      if (m_targetEntity != null)
      {
          m_targetEntity.event_OnJarringCameraAction -=
              OnJarringCameraAction;
          PlayerCharacter oldPlayerCharacter = m_targetEntity as PlayerCharacter;
          if (oldPlayerCharacter != null)
          {
              oldPlayerCharacter.event_OnAbilityActivated -=
                  OnPlayerAbilityActivated;
          }
      }

      m_targetEntity = targetEntity;
      m_targetTransform = targetTransform;
      // Jarring actions bump a stationary camera into explore via OnJarringCameraAction.
      m_targetEntity.event_OnJarringCameraAction +=
          OnJarringCameraAction;

      PlayerCharacter playerCharacter = m_targetEntity as PlayerCharacter;
      if (playerCharacter != null)
      {
          // Only player characters start the combat timer through their abilities.
          playerCharacter.event_OnAbilityActivated +=
              OnPlayerAbilityActivated;
      }

      // Snaps the camera at once, so it does not glide over from the old target's position.
      InstantCenterCameraOnPlayer();
  }

  public void RegisterCombatVolume(Transform volume)
  {
      m_combatVolumesContainingPlayer.Add(volume);
  }

  public void DeregisterCombatVolume(Transform volume)
  {
      m_combatVolumesContainingPlayer.Remove(volume);
  }

  /// <summary>
  /// Stores the lock target; null ends the lock. LateUpdate detects the start and end of a lock by
  /// comparing against the current profile, while a change of target is reported here straight
  /// away.
  /// </summary>
  public void SetLockState(BaseEntity lockTarget)
  {
      if (m_lockOnTarget != lockTarget &&
          m_lockOnTarget != null &&
          lockTarget != null &&
          event_OnChangeLockTarget != null)
      {
          event_OnChangeLockTarget(lockTarget);
      }

      m_lockOnTarget = lockTarget;
  }

  /// <summary>
  /// Starts a yaw swing toward the local player's facing, flattened onto the horizontal plane,
  /// which LateUpdate runs until the swing velocity falls under the threshold. It uses the local
  /// player, not the follow target.
  /// </summary>
  public void CenterCamera()
  {
      m_isCentering = true;
      m_centeringDirection =
          Vector3.ProjectOnPlane(
              GameManager.Instance.LocalPlayer.transform.forward,
              Vector3.up);
  }

  /// <summary>
  /// Sets the stationary profile at full progress and puts the rig at the target's pose and the
  /// camera at the stationary boom, with no blending.
  /// </summary>
  public void InstantCenterCameraOnPlayer()
  {
      Debug.Assert(m_targetEntity != null);
      Debug.Assert(m_targetTransform != null);

      m_currentTransition = new CameraTransition(
          m_exploreToStationary,
          m_stationaryCameraData,
          m_stationaryCameraData,
          1f);

      transform.position = m_targetTransform.position;
      transform.rotation = m_targetTransform.rotation;

      m_camera.transform.position = m_currentTransition.BoomPosition;
      m_camera.transform.rotation = m_currentTransition.BoomRotation;

      // Without this reset and the queue clear, the teleport would be sampled as a huge speed on
      // the next frame.
      m_previousTargetPosition = m_targetTransform.position;
      m_velocityQueue.Clear();
  }

  /// <summary>
  /// Runs after movement each frame. In order, it samples speed, chooses a profile, reads input,
  /// works out centering or assist swing, follows the target, clips the pivot and boom, and then
  /// places the camera.
  /// </summary>
  private void LateUpdate()
  {
      if (m_targetTransform == null)
      {
          return;
      }

      float deltaYaw = 0.0f;
      float deltaPitch = 0.0f;

      Vector3 playerVelocity = Vector3.zero;

      m_velocityQueue.Enqueue(
          ((m_targetTransform.position - m_previousTargetPosition) /
              Time.deltaTime).magnitude);

      m_previousTargetPosition = m_targetTransform.position;
      // Caps the queue at five, so the average covers at most the last five frames.
      if (m_velocityQueue.Count > 5)
      {
          m_velocityQueue.Dequeue();
      }

      // The direction is the target's flat facing, not its actual motion, and the length is the
      // averaged speed. For example, samples 4, 4, 6, 6 and 5 give length 5 along the facing.
      playerVelocity =
          Vector3.ProjectOnPlane(
              m_targetEntity.transform.forward,
              Vector3.up).normalized * m_velocityQueue.Average();

      // Ending a lock first requests explore; the branch below may request another profile in the
      // same frame.
      if (m_lockOnTarget == null &&
          m_currentTransition.Data == m_lockedOnCameraData)
      {
          if (event_OnEndLock != null)
          {
              event_OnEndLock(null);
          }

          TransitionState(m_exploreCameraData);
      }

      if (m_lockOnTarget != null)
      {
          if (m_currentTransition.Data != m_lockedOnCameraData &&
              event_OnBeginLock != null)
          {
              event_OnBeginLock(m_lockOnTarget);
          }

          TransitionState(m_lockedOnCameraData);
      }
      else
      {
          PlayerCharacter player = GameManager.Instance.LocalPlayer;
          Debug.Assert(player != null);
          // Sprinting forces explore ahead of all combat checks.
          if (player.IsSprinting)
          {
              TransitionState(m_exploreCameraData);
          }
          else
          {
              bool isInCombat = m_combatTimer != null &&
                  !m_combatTimer.HasElapsed;

              // The query runs lazily: Take stops it at the threshold, and Count and Any each run
              // it again.
              var nearbyEnemies = GameManager.Instance.Entities
                  .Where(entity => entity is GrimmCharacter)
                  .Where(entity => entity.IsAlive)
                  .Where(
                      entity =>
                      Vector3.Distance(
                          entity.transform.position,
                          transform.position) < m_enemyDetectionDistance)
                  .Take(m_minorCombatEnemyThreshold);

              // A registered combat volume alone is enough for full combat. Otherwise the capped
              // count must reach the threshold during recent combat.
              if (m_combatVolumesContainingPlayer.Count > 0 ||
                  ((nearbyEnemies.Count() ==
                          m_minorCombatEnemyThreshold) &&
                      isInCombat))
              {
                  TransitionState(m_combatCameraData);
              }
              else if (nearbyEnemies.Any() && isInCombat)
              {
                  TransitionState(m_minorCombatCameraData);
              }
              else if (playerVelocity.magnitude >=
                  GameManager.Instance.LocalPlayer.WalkSpeed)
              {
                  TransitionState(m_exploreCameraData);
              }
              else if (m_currentTransition.Data ==
                  m_minorCombatCameraData ||
                  m_currentTransition.Data == m_combatCameraData)
              {
                  TransitionState(m_stationaryCameraData);
              }
              else if (m_inactivityTimer == null)
              {
                  m_inactivityTimer =
                      new Roost.Timer(GlobalSettings
                          .StationaryCameraInactivityTimeSeconds);
              }

              // After the wait, the camera switches to stationary. TransitionState clears the
              // timer, so the next idle frame starts a new one.
              if (m_inactivityTimer != null && m_inactivityTimer.HasElapsed)
              {
                  TransitionState(m_stationaryCameraData);
              }
          }
      }

      // Adjust Transform based on swing velocity
      Vector3 euler = transform.rotation.eulerAngles;

      // eulerAngles gives 0 to 360, and this maps values above 180 to negatives so they can be
      // compared with the signed pitch bounds. For example, 350 becomes -10.
      if (euler.x > 180.0f)
      {
          euler.x -= 360.0f;
      }

      if (GameManager.Instance.State.AllowPlayerControl())
      {
          // Each sensitivity setting chooses a point between its min and max via Lerp, and this
          // constant then scales it.
          float sensitivityConstant = 30.0f;

          // Flips the sign of pitch input for both mouse and gamepad when the profile setting is
          // on.
          float invertValue =
              ApplicationManager.Instance.Profile.Settings.InvertCamera
              ?
              -1.0f
              :
              1.0f;

          // The mouse and gamepad checks are separate, so both can add to the same frame's deltas.
          if (ApplicationManager.Instance.PlayerInput
              .IsUsingKeyboardAndMouse)
          {
              float sensitivity = Mathf.Lerp(
                  GlobalSettings.MinMouseLookSensitivity,
                  GlobalSettings.MaxMouseLookSensitivity,
                  ApplicationManager.Instance.Profile.Settings
                      .CameraMouseSensitivity);
              deltaYaw += (ApplicationManager.Instance.PlayerInput
                  .MouseCamera.X * sensitivity *
                  sensitivityConstant);
              deltaPitch += (ApplicationManager.Instance.PlayerInput
                  .MouseCamera.Y * -sensitivity *
                  sensitivityConstant * invertValue);
          }

          if (ApplicationManager.Instance.PlayerInput
              .IsUsingGamepad)
          {
              float sensitivity =
                  Mathf.Lerp(GlobalSettings.MinAnalogLookSensitivity,
                      GlobalSettings.MaxAnalogLookSensitivity,
                      ApplicationManager.Instance.Profile.Settings
                          .CameraAnalogSensitivity);
              deltaYaw +=
                  ApplicationManager.Instance.PlayerInput.AnalogCamera.X *
                  sensitivity * sensitivityConstant;
              deltaPitch +=
                  ApplicationManager.Instance.PlayerInput.AnalogCamera.Y *
                  -sensitivity * sensitivityConstant *
                  invertValue;
          }

          // While locked on, pitch input is dropped and yaw input is kept.
          if (m_lockOnTarget != null)
          {
              deltaPitch = 0.0f;
          }
      }

      // The camera's flat forward is the reference for every yaw angle and turn direction below.
      Vector3 projectedForward =
          Vector3.ProjectOnPlane(
              m_camera.transform.forward,
              Vector3.up).normalized;

      // Centering replaces both input and assist until it finishes.
      if (m_isCentering)
      {
          float totalDeltaEulerAngle = Vector3.Angle(
              projectedForward,
              m_centeringDirection);

          // The sign of the cross product's y picks the turn direction. For example, 5 degrees
          // left with the defaults gives 540 × 0.5 = 270 degrees per second.
          m_swingYawVelocity = Mathf.Lerp(
              0.0f,
              m_centeringYawVelocity,
              totalDeltaEulerAngle / m_centeringYawDiffSlowdown) *
          Mathf.Sign(Vector3.Cross(
                  projectedForward,
                  m_centeringDirection)
              .y);

          if (Math.Abs(m_swingYawVelocity) < m_centeringYawDiffThreshold)
          {
              m_swingYawVelocity = 0.0f;
          }

          deltaYaw = m_swingYawVelocity;
          deltaPitch = 0.0f;

          // Stopping stamps the adjustment time, so auto-assist waits its usual delay after
          // centering.
          if (deltaYaw == 0.0f && deltaPitch == 0.0f)
          {
              m_isCentering = false;
              m_lastCameraAdjustmentTime = Time.time;
          }
      }
      else
      {
          if (deltaPitch != 0.0f || deltaYaw != 0.0f)
          {
              m_lastCameraAdjustmentTime = Time.time;
          }

          // Within the delay after manual input, swing is zeroed so assist does not fight the
          // player.
          if (m_lastCameraAdjustmentTime >
              Time.time - GlobalSettings.TimeBeforeCameraAutoAdjustSeconds)
          {
              m_swingYawVelocity = 0.0f;
              m_swingPitchVelocity = 0.0f;
          }
          else
          {
              // Pull based on player velocity
              switch (m_currentTransition.Data.YawAssist)
              {
                  // Turns yaw toward the player's facing-based velocity, only when the angle lies
                  // between the min and max assist angles and the speed reaches the threshold.
                  case CameraData.YawAssistType.Velocity:
                      float totalDeltaEulerAngle = Vector3.Angle(
                          projectedForward,
                          playerVelocity);

                      if (totalDeltaEulerAngle <
                              m_currentTransition.Data
                                  .MaxAutoAssistAngle &&
                          totalDeltaEulerAngle >
                              m_currentTransition.Data.MinAutoAssistAngle &&
                          playerVelocity.magnitude >=
                              m_currentTransition.Data
                                  .AssistVelocityThreshhold)
                      {
                          // An exponent of 1 makes this linear. For example, an angle of 80 with a
                          // max of 160 gives 0.5.
                          float angularMultiplier =
                              Mathf.Pow(
                                  totalDeltaEulerAngle /
                                      m_currentTransition.Data
                                          .MaxAutoAssistAngle,
                                  1.0f);
                          // Squared fraction of full movement speed. At half speed this gives
                          // 0.25, so with YawAcceleration 900 and the 0.5 above, 112.5 × deltaTime
                          // is added.
                          float velocityMultiplier =
                              Mathf.Pow(
                                  playerVelocity.magnitude /
                                      GameManager.Instance.LocalPlayer
                                          .MovementSpeed,
                                  2);

                          float desiredPlayerVelocityForce =
                              Mathf.Sign(
                                  Vector3.Cross(
                                          projectedForward,
                                          playerVelocity)
                                      .y) *
                              m_currentTransition.Data.YawAcceleration *
                              angularMultiplier *
                              velocityMultiplier;

                          m_swingYawVelocity +=
                              desiredPlayerVelocityForce *
                              Time.deltaTime;
                      }
                      break;

                  case CameraData.YawAssistType.Enemy:
                      // Turns yaw toward the weighted enemies: the repulsion points away from
                      // them, and its negation points toward them.
                      var enemies = GameManager.Instance.Entities;

                      Vector3 enemyRepulsingForce =
                          -GetSurroundingEnemyRepulsingForce(
                              enemies);
                      // Zero when no Grimm is within 25 units, and then the swing stops outright.
                      if (enemyRepulsingForce == Vector3.zero)
                      {
                          m_swingYawVelocity = 0.0f;
                      }
                      else
                      {
                          float enemyDeltaEulerAngle =
                              Vector3.Angle(
                                  projectedForward,
                                  enemyRepulsingForce);

                          // Squared fraction of 180 degrees, so enemies behind the camera pull
                          // hardest. At 90 degrees this gives 0.25.
                          float angularMultiplier = Mathf.Pow(
                              enemyDeltaEulerAngle / 180.0f,
                              2);

                          // When player is in an animation, dampen auto look
                          float dampingMultiplier =
                              GameManager.Instance.LocalPlayer.InAction ?
                              0.5f : 1.0f;

                          float desiredForce =
                              Mathf.Sign(
                                  Vector3.Cross(
                                          projectedForward,
                                          enemyRepulsingForce)
                                      .y) *
                              m_currentTransition.Data.YawAcceleration *
                              angularMultiplier * dampingMultiplier;

                          // Only set if they haven't hit an enemy in some amount of time.
                          if (Time.time -
                              GameManager.Instance.LocalPlayer
                                  .LastTimeHitEnemy > 0.25f)
                          {
                              m_swingYawVelocity +=
                                  desiredForce * Time.deltaTime;
                          }
                      }
                      break;

                  case CameraData.YawAssistType.Lock:
                      // Lock assist turns toward the single lock target, with the same squared
                      // angular scaling as the enemy assist.
                      Debug.Assert(m_lockOnTarget != null);

                      Vector3 lockOnRepulsingForce =
                          -GetRepulsingForce(
                              new BaseEntity[]
                              {
                                  m_lockOnTarget
                              });

                      float lockTotalDeltaEulerAngle = Vector3.Angle(
                          projectedForward,
                          lockOnRepulsingForce);

                      float lockAngularMultiplier = Mathf.Pow(
                          lockTotalDeltaEulerAngle / 180.0f,
                          2);

                      float desiredLockForce =
                          Mathf.Sign(
                              Vector3.Cross(
                                      projectedForward,
                                      lockOnRepulsingForce)
                                  .y) *
                          m_currentTransition.Data.YawAcceleration *
                          lockAngularMultiplier;

                      // Add in lock
                      m_swingYawVelocity +=
                          desiredLockForce * Time.deltaTime;
                      break;
              }

              // A spring toward the resting pitch, normalized by half the pitch range. For
              // example, resting 10, current -10 and bounds -20 to 45 give 20 / 32.5 ≈ 0.62, times
              // 300 ≈ 185.
              float pitchRestingAngleDist =
                  m_currentTransition.Data
                      .RestingPitchDegrees - euler.x;
              float normalizedPitchDesire =
                  pitchRestingAngleDist /
                  ((m_currentTransition.Data.MaxPitchDegrees -
                          m_currentTransition.Data.MinPitchDegrees) *
                      0.5f);
              float desiredPitchForce =
                  normalizedPitchDesire *
                  m_currentTransition.Data.PitchAcceleration;

              m_swingPitchVelocity = Mathf.Clamp(
                  m_swingPitchVelocity +
                  desiredPitchForce * Time.deltaTime,
                  -m_currentTransition.Data.MaxPitchVelocity,
                  m_currentTransition.Data.MaxPitchVelocity);

              // Yaw is clamped only here, after assist has accumulated.
              m_swingYawVelocity = Mathf.Clamp(
                  m_swingYawVelocity,
                  -m_currentTransition.Data.MaxYawVelocity,
                  m_currentTransition.Data.MaxYawVelocity);

              // Without a gamepad, assist results are thrown away, so auto-adjust only turns the
              // camera for gamepad play.
              if (
                  !ApplicationManager.Instance.PlayerInput
                      .IsUsingGamepad)
              {
                  m_swingYawVelocity = 0.0f;
                  m_swingPitchVelocity = 0.0f;
              }

              deltaYaw = m_swingYawVelocity;
              deltaPitch = m_swingPitchVelocity;
          }

          // Lerping by 1 - d^dt leaves v × d^dt, which is independent of frame rate. With damping
          // 0.01, a tenth of the velocity is left after half a second and a hundredth after one
          // second.
          m_swingYawVelocity = Mathf.Lerp(
              m_swingYawVelocity,
              0.0f,
              1.0f -
              Mathf.Pow(
                  m_currentTransition.Data.YawVelocityDamping,
                  Time.deltaTime));

          m_swingPitchVelocity = Mathf.Lerp(
              m_swingPitchVelocity,
              0.0f,
              1.0f -
              Mathf.Pow(
                  m_currentTransition.Data.PitchVelocityDamping,
                  Time.deltaTime));
      }

      // The 0.1 second smooth time makes the rig trail the target slightly.
      transform.position = Vector3.SmoothDamp(
          transform.position,
          m_targetTransform.position,
          ref m_smoothFollowVelocity,
          0.1f);

      // Clipping to terrain
      RaycastHit hitInfo_pivot = new RaycastHit();
      // If geometry lies between the trailing rig and the target, the pivot jumps to the hit point
      // on the target's side.
      if (Physics.Linecast(
          transform.position,
          m_targetTransform.position,
          out hitInfo_pivot,
          m_layerMask))
      {
          transform.position = hitInfo_pivot.point;
      }

      // Adjust the rotations
      euler.y += deltaYaw * Time.deltaTime;
      euler.x += deltaPitch * Time.deltaTime;
      // Pitch is clamped in the signed range produced by the earlier mapping above 180.
      euler.x = Mathf.Clamp(euler.x,
          m_currentTransition.Data.MinPitchDegrees,
          m_currentTransition.Data.MaxPitchDegrees);
      transform.rotation = Quaternion.Euler(euler);
      m_camera.transform.rotation = m_currentTransition.BoomRotation;

      // Boom distance clipping
      float zoomInDistance =
          (m_currentTransition.BoomPosition - transform.position)
          .magnitude;
      float distance = zoomInDistance;

      Vector3 dir = (m_currentTransition.BoomPosition -
              transform.position).normalized;

      Ray r = new Ray();
      // Starting one radius behind the pivot lets the sweep cover the pivot itself.
      r.origin = transform.position - dir * m_sphereCastRadius;
      r.direction = dir;

      RaycastHit[] results;
      // A sphere cast does not report colliders it already overlaps at its start, so when the
      // start overlaps geometry, a plain ray from the pivot is cast instead.
      if (Physics.OverlapSphere(r.origin, m_sphereCastRadius, m_layerMask).Length > 0)
      {
          r.origin += dir * m_sphereCastRadius;
          results = Physics.RaycastAll(r, zoomInDistance, m_layerMask);
      }
      else
      {
          // The extra radius makes up for the start being set one radius back.
          results = Physics.SphereCastAll(r,
              m_sphereCastRadius,
              zoomInDistance + m_sphereCastRadius,
              m_layerMask);
      }

      // The distance comes from the nearest hit point, measured from the pivot.
      if (results.Length > 0)
      {
          distance =
              (results.OrderBy(hit => hit.distance)
              .FirstOrDefault()
              .point - transform.position).magnitude;
      }

      float currentDistance =
          (m_camera.transform.position - transform.position).magnitude;
      // Moving closer happens at once; moving out eases over m_returnSeconds.
      if (currentDistance < distance)
      {
          distance = Mathf.SmoothDamp(currentDistance, distance,
              ref m_cameraDistanceSmoothVelocity, m_returnSeconds);
      }
      m_camera.transform.position = transform.position +
          (m_currentTransition.BoomPosition -
              transform.position).normalized * distance;
  }

  /// <summary>
  /// Any ability with a target restarts a 3 second combat window, so repeated use keeps combat
  /// active.
  /// </summary>
  void OnPlayerAbilityActivated(
      AbilityData abilityData,
      BaseEntity target,
      BaseEntity abilityUser)
  {
      if (target != null)
      {
          m_combatTimer = new Roost.Timer(3.0f);
      }
  }

  /// <summary>
  /// A jarring action only moves a stationary camera into explore; other profiles ignore it.
  /// </summary>
  void OnJarringCameraAction()
  {
      if (m_currentTransition.Data == m_stationaryCameraData)
      {
          TransitionState(m_exploreCameraData);
      }
  }

  /// <summary>
  /// Clears the inactivity timer on every call, even when the profile is already current.
  /// </summary>
  void TransitionState(CameraData cameraData)
  {
      m_inactivityTimer = null;

      if (m_currentTransition.Data != cameraData)
      {
          // Starting at the complement of the current progress makes a reversal pick up where the
          // old blend stood. For example, 30% into stationary-to-explore, switching back starts
          // the new blend at 70%. Any other destination blends in from its start.
          m_currentTransition = new CameraTransition(
              GetTransitionData(cameraData),
              m_currentTransition.Data,
              cameraData,
              cameraData == m_currentTransition.Source ? 1.0f - m_currentTransition.Percentage : 0.0f);
      }
  }

  /// <summary>
  /// Lock entries are checked first. A change between minor and full combat uses m_exploreToCombat,
  /// and any pair not listed, such as stationary to stationary, falls back to
  /// m_exploreToStationary.
  /// </summary>
  TransitionData GetTransitionData(CameraData newCameraData)
  {
      if (newCameraData == m_lockedOnCameraData)
      {
          return m_beginLockOn;
      }

      if (m_currentTransition.Data == m_lockedOnCameraData)
      {
          return m_endLockOn;
      }
      else if (m_currentTransition.Data == m_stationaryCameraData)
      {
          if (newCameraData == m_exploreCameraData)
          {
              return m_stationaryToExplore;
          }
          else if (
              newCameraData == m_combatCameraData ||
              newCameraData == m_minorCombatCameraData)
          {
              return m_stationaryToCombat;
          }
      }
      else if (m_currentTransition.Data == m_exploreCameraData)
      {
          if (newCameraData == m_stationaryCameraData)
          {
              return m_exploreToStationary;
          }
          else if (
              newCameraData == m_combatCameraData ||
              newCameraData == m_minorCombatCameraData)
          {
              return m_exploreToCombat;
          }
      }
      else if (m_currentTransition.Data == m_combatCameraData ||
          m_currentTransition.Data == m_minorCombatCameraData)
      {
          if (newCameraData == m_stationaryCameraData)
          {
              return m_combatToStationary;
          }
          else if (newCameraData == m_exploreCameraData)
          {
              return m_combatToExplore;
          }
          else if (newCameraData == m_combatCameraData ||
              newCameraData == m_minorCombatCameraData)
          {
              return m_exploreToCombat;
          }
      }

      return m_exploreToStationary;
  }

  /// <summary>
  /// Sums, for each Grimm, the unit vector from the enemy to the target, weighted by distance band
  /// and ExtraCameraWeight, and returns the normalized sum. The weights are 0.25 under 5, 1 from 5
  /// to 12, 0.5 from 12 to 25, and 0 beyond. Non-Grimm entities are skipped.
  /// </summary>
  protected Vector3 GetSurroundingEnemyRepulsingForce(IEnumerable<BaseEntity> baseEntities)
  {
      Vector3 force = Vector3.zero;

      foreach (BaseEntity entity in baseEntities)
      {
          GrimmCharacter character = entity as GrimmCharacter;
          if (character == null)
          {
              continue;
          }

          float characterAttentionWeight = 0.0f;

          Vector3 dir = m_targetEntity.transform.position -
              character.transform.position;
          float dist = dir.magnitude;
          if (dist < 5.0f)
          {
              characterAttentionWeight = 0.25f;
          }
          else if (dist >= 5.0f && dist < 12.0f)
          {
              characterAttentionWeight = 1.0f;
          }
          else if (dist < 25.0f)
          {
              characterAttentionWeight = 0.5f;
          }

          force += dir.normalized * characterAttentionWeight *
              character.ExtraCameraWeight;
      }

      return force.normalized;
  }

  /// <summary>
  /// Dividing by the squared length gives each entity a contribution of length 1/distance, so
  /// nearer ones dominate. For example, 0.5 at 2 units and 0.25 at 4 units. The result is
  /// normalized.
  /// </summary>
  protected Vector3 GetRepulsingForce(
      IEnumerable<BaseEntity> baseEntities)
  {
      Debug.Assert(baseEntities != null);
      Vector3 force = Vector3.zero;

      foreach (BaseEntity entity in baseEntities)
      {
          Vector3 dir = m_targetEntity.transform.position -
              entity.transform.position;
          force += dir /
              (dir.sqrMagnitude);
      }

      return force.normalized;
  }

  #region Shake
  /// <summary>
  /// Each call runs its own coroutine, so shakes can overlap and add together.
  /// </summary>
  public void Shake(
      Vector3 center,
      CameraShakeDefinition cameraShakeDefinition)
  {
      m_shakeCoroutineKeeper.StartCoroutine(
          Shake_Coroutine(
              center,
              cameraShakeDefinition));
  }

  /// <summary>
  /// Runs until the timer elapses. Each frame's strength is the magnitude curve at the timer's
  /// progress times the distance falloff; it adds a random position offset and sets a random roll.
  /// </summary>
  IEnumerator Shake_Coroutine(
      Vector3 center,
      CameraShakeDefinition cameraShakeDefinition)
  {
      Debug.Assert(cameraShakeDefinition != null);

      Roost.Timer timer =
          new Roost.Timer(cameraShakeDefinition.LengthSeconds);
      Action<float> setLocalEulerZ = delegate (float z)
      {
          Vector3 newEuler = transform.localEulerAngles;
          newEuler.z = z;
          transform.localEulerAngles = newEuler;
      };
      while (!timer.HasElapsed)
      {
          float timeScalar =
              cameraShakeDefinition.MagnitudeCurve.Evaluate(timer
                  .Progress01);
          float distance =
              Vector3.Distance(transform.position, center);
          // Strength falls from 1 toward 0 as the rig's distance to the center moves from the
          // falloff start toward the falloff end.
          float distanceScalar =
              1.0f - Util.MapToRange01(
                  distance,
                  cameraShakeDefinition.FalloffStartDistance,
                  cameraShakeDefinition.FalloffEndDistance);
          // Global shakes ignore distance and use full strength.
          if (cameraShakeDefinition.IsGlobal)
          {
              distanceScalar = 1.0f;
          }
          transform.localPosition = transform.localPosition +
              UnityEngine
                  .Random
                  .insideUnitSphere *
              cameraShakeDefinition.Magnitude *
              distanceScalar *
              timeScalar;
          setLocalEulerZ(
              UnityEngine
                  .Random
                  .Range(-1.0f, 1.0f) *
              cameraShakeDefinition.AngularMagnitude *
              distanceScalar * timeScalar);
          // Resumes once per frame, after the frame is rendered.
          yield return new WaitForEndOfFrame();
      }

      // Only the roll is restored on exit.
      setLocalEulerZ(0.0f);
  }
  #endregion

  /// <summary>
  /// Tuning for one camera profile. Boom is the Transform whose world pose the camera blends
  /// toward.
  /// </summary>
  [Serializable]
  public class CameraData
  {

      public Transform Boom;

      public float RestingPitchDegrees;

      public float FollowLerp = 0.015f;

      /// <summary>
      /// Minimum and maximum angles, in degrees, for the velocity assist only.
      /// </summary>
      public float MinAutoAssistAngle = 10;

      public float MaxAutoAssistAngle = 160;

      /// <summary>
      /// Compared with the averaged speed sample.
      /// </summary>
      public float AssistVelocityThreshhold = 0.1f;

      public float VelocityPredictionFactor = 3;

      [HeaderAttribute("Yaw")]
      public YawAssistType YawAssist = YawAssistType.Enemy;

      /// <summary>
      /// Added, times deltaTime, to the yaw swing in degrees per second.
      /// </summary>
      public float YawAcceleration = 900;

      public float MaxYawVelocity = 180;

      /// <summary>
      /// Fraction of yaw swing velocity left after one second.
      /// </summary>
      public float YawVelocityDamping = 0.01f;

      [HeaderAttribute("Pitch")]
      public float PitchAcceleration = 300;

      public float MaxPitchVelocity = 90;

      public float PitchVelocityDamping = 0.01f;

      [HeaderAttribute("Pitch Bounds")]
      public float MinPitchDegrees = -20;

      public float MaxPitchDegrees = 45;

      /// <summary>
      /// Chooses the assist branch in LateUpdate; Lock expects a lock target to be set.
      /// </summary>
      public enum YawAssistType
      {
          Velocity,
          Enemy,
          Lock
      }
  }

  [Serializable]
  public class TransitionData
  {

      public float DurationSeconds;

      /// <summary>
      /// Maps progress from 0 to 1 onto a blend factor; the Lerps clamp that factor to 0 to 1.
      /// </summary>
      public AnimationCurve Curve = new AnimationCurve();
  }

  /// <summary>
  /// A time-based blend between two profiles' booms. Fixed start and end times let Percentage be
  /// worked out from Time.time alone.
  /// </summary>
  public class CameraTransition
  {
      private readonly TransitionData m_transitionData;

      private readonly CameraData m_source;

      private readonly CameraData m_destination;

      private readonly float m_startTime;

      private readonly float m_endTime;

      public CameraTransition(
          TransitionData transitionData,
          CameraData source,
          CameraData destination,
          float percentage)
      {
          Debug.Assert(transitionData != null);
          Debug.Assert(source != null);
          Debug.Assert(destination != null);
          m_transitionData = transitionData;
          m_source = source;
          m_destination = destination;
          percentage = Mathf.Clamp01(percentage);
          // For example, with a duration of 2, a percentage of 0.7 and a time of 10, start is 8.6
          // and end is 10.6, so Percentage reads 0.7 now.
          m_startTime =
              Time.time - percentage * m_transitionData.DurationSeconds;
          m_endTime =
              Time.time + (1.0f - percentage) *
              m_transitionData.DurationSeconds;
      }

      /// <summary>
      /// TransitionState compares this with a requested profile to detect a reversal.
      /// </summary>
      public CameraData Source
      {
          get
          {
              return m_source;
          }
      }

      public CameraData Data
      {
          get
          {
              return m_destination;
          }
      }

      /// <summary>
      /// Reads the boom Transforms live on every call, so the result follows any boom that moves
      /// during or after the blend.
      /// </summary>
      public Vector3 BoomPosition
      {
          get
          {
              return Vector3.Lerp(
                  m_source.Boom.position,
                  m_destination.Boom.position,
                  m_transitionData.Curve.Evaluate(Percentage));
          }
      }

      public Quaternion BoomRotation
      {
          get
          {
              return Quaternion.Lerp(
                  m_source.Boom.rotation,
                  m_destination.Boom.rotation,
                  m_transitionData.Curve.Evaluate(Percentage));
          }
      }

      /// <summary>
      /// Clamped, so it stays at 1 once the end time has passed.
      /// </summary>
      public float Percentage
      {
          get
          {
              return Mathf.Clamp01(Mathf.InverseLerp(m_startTime,
                  m_endTime,
                  Time.time));
          }
      }
  }
}
