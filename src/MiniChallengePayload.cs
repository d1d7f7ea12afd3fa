using UnityEngine;
using Roost;

/// <summary>
/// Goes between tracks on the Payload mode.
/// </summary>
public class PayloadTrackPoint : MonoBehaviour
{
   /// <summary>
   /// When we reach this track point.
   /// </summary>
   public TriggeredAction OnPointComplete;
   /// <summary>
   /// Should we start the defeat timer?
   /// </summary>
   public bool StartDefeatTimer = false;
   /// <summary>
   /// Can we use this as a respawn?
   /// </summary>
   public bool IsCheckpoint = true;
   /// <summary>
   /// All the fuel points that can spawn from this point.
   /// </summary>
   public PayloadFuelPoint[] FuelSpawnPoints = new PayloadFuelPoint[0];
   /// <summary>
   /// Maximum fuel that can be active at once.
   /// </summary>
   public int MaxActiveFuel = 1;
   /// <summary>
   /// Spawn fuel this often.
   /// </summary>
   public float FuelSpawnInterval = 10.0f;
}

/// <summary>
/// Place where you can pick up fuel to advance along the payload.
/// </summary>
public class PayloadFuelPoint : Photon.MonoBehaviour
{
   /// <summary>
   /// Disabled when there's no fuel here.
   /// </summary>
   [SerializeField]
   private GameObject m_fuelObject;
   /// <summary>
   /// Disabled when there's no fuel here.
   /// </summary>
   [SerializeField]
   private ActivatableObject m_activatableObject;
   /// <summary>
   /// Triggered every time fuel spawns.
   /// </summary>
   [SerializeField]
   [Tooltip("Action triggered EVERY TIME when fuel spawns.")]
   private TriggeredAction m_triggeredOnFuelSpawn = null;

   /// <summary>
   /// Does this point currently have fuel waiting?
   /// </summary>
   public bool HasFuel { get { return m_hasFuel; } }
   /// <summary>
   /// Last time this spawned more fuel.
   /// </summary>
   public float LastFuelTime { get { return m_lastFuelTime; } }

   /// <summary>
   /// Spawn more fuel.
   /// </summary>
   public void AddFuel(System.Action<PlayerData> onPlayerAcquiredFuelCallback)
   {
      // Fuel state is owned by the server and reaches clients only through OnPhotonSerializeView,
      // so spawning must happen there. A point that still holds fuel must not be refilled; its
      // pending callback would be overwritten.
      Roost.Debug.Assert(ConnectionManager.Instance.IsServer);
      Roost.Debug.Assert(!m_hasFuel);

      // Stored before the flag is set so a pickup can never see fuel without a callback to report
      // it to. Each spawn replaces the previous callback.
      m_onPlayerAcquiredFuelCallback = onPlayerAcquiredFuelCallback;
      m_hasFuel = true;

      if (m_triggeredOnFuelSpawn != null)
      {
         m_triggeredOnFuelSpawn.CloneAndActivate();
      }

      if (m_activatableObject != null)
      {
         // Re-arms the pickup so the next activation is reported again after an earlier pickup
         // used it.
         m_activatableObject.Reset();
      }
   }

   //Amount of fuel to give a player who acquires us.
   [SerializeField]
   private int m_fuelUnits = 1;
   /// <summary>
   /// Does this point currently have fuel waiting?
   /// </summary>
   private bool m_hasFuel = false;
   /// <summary>
   /// Last time this spawned more fuel.
   /// </summary>
   private float m_lastFuelTime = 0.0f;
   /// <summary>
   /// Who called our add fuel function.
   /// </summary>
   private System.Action<PlayerData> m_onPlayerAcquiredFuelCallback;

   /// <summary>
   /// Register on server.
   /// </summary>
   private void Start()
   {
      // State is sent unreliably; only the latest m_hasFuel matters, so a lost update is corrected
      // by the next one.
      Util.SetupPhotonView(this, photonView, ViewSynchronization.Unreliable);
      if (ConnectionManager.Instance.IsServer)
      {
         if (m_activatableObject != null)
         {
            // Only the server listens for pickups, which keeps FuelCount changes in one place.
            m_activatableObject.RegisterOnActivatedCallback(OnPlayerAcquiredFuel);
         }
         else
         {
            UnityEngine.Debug.LogError("No ActivatableObject is hooked up to this fuel point!  Don't expect it work!");
         }
      }
   }

   /// <summary>
   /// Update objects.
   /// </summary>
   private void Update()
   {
      // Runs on every peer, so clients show the fuel from the replicated flag alone.
      if (m_fuelObject != null)
      {
         m_fuelObject.SetActive(m_hasFuel);
      }

      // A local player who is missing or has no data counts as carrying nothing, so the pickup
      // stays offered.
      bool localPlayerHasFuel = false;
      if (GameManager.Instance.LocalPlayer != null && GameManager.Instance.LocalPlayer.Data != null)
      {
         localPlayerHasFuel = GameManager.Instance.LocalPlayer.Data.FuelCount > 0;
      }

      // The pickup is hidden from a local player already carrying fuel, so one player cannot hold
      // two packs at once through this point. Unlike the two null checks above,
      // m_activatableObject is assumed assigned here.
      m_activatableObject.gameObject.SetActive(m_hasFuel && !localPlayerHasFuel);
   }

   /// <summary>
   /// Called when a player uses us.
   /// </summary>
   private void OnPlayerAcquiredFuel(int playerIndex)
   {
      // Player indices are expected in the range 0 to 3.
      Roost.Debug.Assert(ConnectionManager.Instance.IsServer);
      Roost.Debug.Assert(playerIndex >= 0);
      Roost.Debug.Assert(playerIndex < GameData.maxPlayers);
      // A second activation arriving after the fuel is taken gives nothing.
      if (m_hasFuel)
      {
         var player = GameManager.Instance.GameData.Players[playerIndex];
         // If the slot is empty, the fuel is still used up and no callback runs.
         if (player != null)
         {
            player.FuelCount += m_fuelUnits;
            m_onPlayerAcquiredFuelCallback(player);
         }

         // Cleared even when no player got the fuel, so LastFuelTime marks every consumption and
         // callers can time the next spawn from it.
         m_hasFuel = false;
         m_lastFuelTime = Time.time;
      }
   }

   /// <summary>
   /// Serialize.
   /// </summary>
   private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
   {
      if (stream.isWriting)
      {
         // Only the fuel flag is replicated; m_lastFuelTime and the callback stay on the server.
         stream.SendNext(m_hasFuel);
      }
      else
      {
         m_hasFuel = (bool)stream.ReceiveNext();
      }
   }
}

/// <summary>
/// Call to start a payload challenge.
/// </summary>
public class PayloadChallengeAction : GameChallengeAction
{
   /// <summary>
   /// Prefab to instantiate for the payload to push around.
   /// </summary>
   public PayloadCart PayloadCartPrefab;

   /// <summary>
   /// Milestones that must be achieved to progress along the cart's track.
   /// </summary>
   public PayloadTrackPoint[] TrackPoints = new PayloadTrackPoint[0];

   /// <summary>
   /// Speed to push the cart going forward.
   /// </summary>
   public float ForwardSpeed = 3.0f;
   /// <summary>
   /// Speed to push the cart going backward.
   /// </summary>
   public float BackwardSpeed = 0.5f;
   /// <summary>
   /// How quickly we use up fuel when moving.
   /// </summary>
   public float FuelUsageSpeed = 5.0f;
   /// <summary>
   /// How much fuel from a single pack.
   /// </summary>
   public float FuelAmountPerUnit = 100;

   /// <summary>
   /// Defeat after this much time passes.
   /// </summary>
   public float TimeLimitSeconds = 600.0f;

   /// <summary>
   /// Sent if you run out of fuel and area far cart.
   /// </summary>
   public RandomCharacterMessage RandomOutOfFuelMessage;

   /// <summary>
   /// Award for picking up a fuel pack.
   /// </summary>
   public AwardDefinition PickedUpFuelAward;
   /// <summary>
   /// Award for delivering a fuel pack.
   /// </summary>
   public AwardDefinition DeliveredFuelAward;

   /// <summary>
   /// See base.
   /// </summary>
   protected override GameChallenge ConstructGameChallenge()
   {
      // The challenge is built only on the server, which is also where fuel points accept spawns
      // and pickups.
      Roost.Debug.Assert(ConnectionManager.Instance.IsServer);
      return new GameChallengePayload(GameManager.Instance.Mode, this);
   }
}
