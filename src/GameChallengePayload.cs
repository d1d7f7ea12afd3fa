/*
 * Runs an escort challenge in which a networked cart travels along an ordered list of track
 * points. It moves forward only while it has fuel and rolls back when the fuel runs out. The
 * constructor spawns the cart at the first point and hands it ConsumeFuel, so players' deliveries
 * feed m_fuelSupply. StartChallenge launches a coroutine that keeps fuel pickups placed at the
 * current point's spawn points. Update moves the cart each frame, advances or steps back
 * m_trackPointIndex, starts and checks the defeat timer, and writes progress and fuel text to
 * GameData. Update and the coroutine share m_trackPointIndex, so the coroutine spawns fuel for
 * whichever segment is current.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class GameChallengePayload : GameChallenge
{
    public GameChallengePayload(GameMode gameMode, PayloadChallengeAction payloadChallengeAction)
        : base(gameMode, payloadChallengeAction)
    {
        m_payloadChallengeAction = payloadChallengeAction;
        Roost.Debug.Assert(m_payloadChallengeAction != null);

        // The cart starts on the first track point. Movement is always between a point and the
        // next one, so Update needs at least two points.
        m_payloadCart = Roost.Util.NetworkInstantiatePrefabOnSpawnPoint(m_payloadChallengeAction.PayloadCartPrefab, m_payloadChallengeAction.TrackPoints.First().transform);
        Roost.Debug.Assert(m_payloadCart != null);

        // ConsumeFuel is handed to the cart as its callback and takes the delivering player's
        // index.
        m_payloadCart.InitializePayloadCart(ConsumeFuel);
    }

    /// <summary>
    /// This is false until the defeat timer exists. After that it is true while at least 180
    /// seconds remain: a 300 second limit with 150 seconds used leaves 150, which gives false.
    /// </summary>
    public bool IsAchievementSecondsRemaining { get { return (m_gameOverTimer != null) && m_gameOverTimer.SecondsRemaining >= kAchievementTimeSecondsRemaining; } }

    public override void StartChallenge()
    {
        // The fuel loop has no exit of its own and runs on the keeper for as long as the keeper
        // runs it.
        m_coroutineKeeper.StartCoroutine(SpawnFuel_Coroutine());
    }

    public override void CleanUp()
    {
        GameData gameData = GameManager.Instance.GameData;
        Roost.Debug.Assert(gameData != null);

        gameData.ShowPayloadUI = false;
        gameData.ShowTimer = false;

        // Fuel still carried by players is dropped so it does not carry past the challenge.
        foreach (PlayerData player in gameData.Players)
        {
            player.FuelCount = 0;
        }

        base.CleanUp();
    }

    public override void Update()
    {
        GameData gameData = GameManager.Instance.GameData;
        Roost.Debug.Assert(gameData != null);
        // The index names the start point of the cart's segment, so a next point must always
        // exist. Reaching the last point returns before the index could be used past Length - 2.
        Roost.Debug.Assert(m_trackPointIndex < m_payloadChallengeAction.TrackPoints.Length - 1);

        PayloadTrackPoint currentTrackPoint = m_payloadChallengeAction.TrackPoints[m_trackPointIndex];
        Roost.Debug.Assert(currentTrackPoint != null);

        // The timer is created only once, the first time the current start point has
        // StartDefeatTimer set, and it is not reset if the cart later rolls back. The expire time
        // on the shared Photon clock lets every client count down to the same moment.
        if (m_gameOverTimer == null && currentTrackPoint.StartDefeatTimer)
        {
            gameData.ShowTimer = true;
            gameData.TimerLabel = "爆炸倒计时 -";
            gameData.NetworkTimerExpireTime = (float)PhotonNetwork.time + m_payloadChallengeAction.TimeLimitSeconds;
            m_gameOverTimer = new Roost.Timer(m_payloadChallengeAction.TimeLimitSeconds);
        }

        // Defeat is called without returning, so this frame's movement still runs.
        if (m_gameOverTimer != null && m_gameOverTimer.HasElapsed)
        {
            Defeat();
        }

        Transform startTransform = currentTrackPoint.transform;
        Roost.Debug.Assert(startTransform != null);

        Transform endTransform = m_payloadChallengeAction.TrackPoints[m_trackPointIndex + 1].transform;
        Roost.Debug.Assert(endTransform != null);

        // auto-orient payload cart
        m_payloadCart.transform.forward = endTransform.position - startTransform.position;

        float payloadCompletePercent = 0;
        if (m_fuelSupply > 0)
        {
            // The cart moves ForwardSpeed units per second along the segment direction, whatever
            // amount of fuel is left.
            m_payloadCart.transform.position += (endTransform.position - startTransform.position).normalized * m_payloadChallengeAction.ForwardSpeed * Time.deltaTime;

            // This is the fraction of the segment covered, as straight-line distance from its
            // start: a 10 unit segment with the cart 4 units along gives 0.4.
            payloadCompletePercent = (m_payloadCart.transform.position - startTransform.position).magnitude / (endTransform.position - startTransform.position).magnitude;

            // make sure we don't overshoot our target
            if (payloadCompletePercent >= 1)
            {
                m_payloadCart.transform.position = endTransform.position;
                ++m_trackPointIndex;

                // The index already names the point just reached, so that point's own
                // OnPointComplete fires.
                TriggeredAction onPointComplete = m_payloadChallengeAction.TrackPoints[m_trackPointIndex].OnPointComplete;
                if (onPointComplete != null)
                {
                    onPointComplete.Activate();
                }

                // Arriving at the final point destroys the cart and completes both the action and
                // the game challenge. The return skips this frame's fuel burn and UI update.
                if (m_trackPointIndex == m_payloadChallengeAction.TrackPoints.Length - 1)
                {
                    Roost.Util.NetworkDestroy(m_payloadCart.gameObject);
                    m_payloadChallengeAction.Complete();
                    GameManager.Instance.Mode.CompleteGameChallenge();
                    return;
                }
            }

            // burn fuel to stay alive
            m_fuelSupply = Mathf.Max(m_fuelSupply - m_payloadChallengeAction.FuelUsageSpeed * Time.deltaTime, 0);
            // The clamp lands fuel exactly on zero, so the message shows only on the frame the
            // supply runs out. On the next frame the backward branch takes over.
            if (m_fuelSupply == 0 && m_payloadChallengeAction.RandomOutOfFuelMessage != null)
            {
                var message = RandomCharacterMessage.GetRandomCharacterMessage(m_payloadChallengeAction.RandomOutOfFuelMessage);
                if (message != null)
                {
                    GameManager.Instance.ShowCharacterMessage(message, false);
                }
            }
        }
        else
        {
            // go backwards until we run out of fuel sources to reconnect
            m_payloadCart.transform.position += (startTransform.position - endTransform.position).normalized * m_payloadChallengeAction.BackwardSpeed * Time.deltaTime;
            // The cart has rolled past the start point once it is farther from the end than the
            // segment is long.
            if ((m_payloadCart.transform.position - endTransform.position).sqrMagnitude > (endTransform.position - startTransform.position).sqrMagnitude)
            {
                // make sure we don't overshoot our target
                m_payloadCart.transform.position = startTransform.transform.position;

                // if we are at a valid checkpoint, bring us back to it, this prevents players from regressing a level accidentally
                if(m_trackPointIndex > 0 && !m_payloadChallengeAction.TrackPoints[m_trackPointIndex].IsCheckpoint)
                {
                    // Stepping back makes the previous segment current, so the cart keeps rolling
                    // along it next frame. At index 0 or at a checkpoint the cart is snapped to
                    // the start point every frame and stays put.
                    --m_trackPointIndex;
                }
            }
            else
            {
                payloadCompletePercent = (m_payloadCart.transform.position - startTransform.position).magnitude / (endTransform.position - startTransform.position).magnitude;
            }
        }

        gameData.ShowPayloadUI = true;
        // Progress is finished segments plus the fraction of the current one, divided by the
        // segment count. With 5 points, index 1 and half a segment done, (1 + 0.5) / 4 = 0.375,
        // which is shown as 38%. After a snap back the fraction stays 0.
        gameData.PayloadProgress = Mathf.Clamp01((m_trackPointIndex * 1.0f + payloadCompletePercent) / (m_payloadChallengeAction.TrackPoints.Length - 1));

        string payloadLabelStatus = string.Format("进度 {0:#00}%", gameData.PayloadProgress * 100f);
        // Fuel is shown as a whole-number format while any remains; otherwise the label reads
        // EMPTY.
        string payloadLabelFuelSupply = "燃料：" + (m_fuelSupply > 0 ? m_fuelSupply.ToString("###") : "EMPTY");

        gameData.PayloadLabel = payloadLabelStatus + " " + payloadLabelFuelSupply;
    }

    /// <summary>
    /// Counts fuel lying at spawn points plus fuel carried by players against the current point's
    /// cap, so a held pickup still takes up a slot.
    /// </summary>
    private IEnumerator SpawnFuel_Coroutine()
    {
        // This counter lives only in the coroutine. It goes up when fuel is placed and down in the
        // pickup callback.
        int activeFuelPoints = 0;

        while (true)
        {
            PayloadTrackPoint currentTrackPoint = m_payloadChallengeAction.TrackPoints[m_trackPointIndex];
            Roost.Debug.Assert(currentTrackPoint != null);

            // The cap is the smaller of MaxActiveFuel and the number of spawn points: a limit of 4
            // with 3 spawn points allows 3.
            if (activeFuelPoints + NumPlayersWithFuel() < Mathf.Min(currentTrackPoint.MaxActiveFuel, currentTrackPoint.FuelSpawnPoints.Length))
            {
                // The interval comes from the point that was current before the wait. The spawn
                // points are read again afterwards because the cart may have changed segment
                // during the wait.
                yield return new WaitForSeconds(currentTrackPoint.FuelSpawnInterval);

                // Each frame it retries until some spawn point of the current segment has no fuel.
                while(true)
                {
                    PayloadFuelPoint fuelPoint = GetPayloadFuelPoint(m_payloadChallengeAction.TrackPoints[m_trackPointIndex].FuelSpawnPoints);
                    if (fuelPoint != null)
                    {
                        ++activeFuelPoints;
                        // The pickup callback frees a slot and grants the pickup award only when a
                        // player is passed in.
                        fuelPoint.AddFuel((playerData) => {
                            --activeFuelPoints;

                            if (playerData != null && m_payloadChallengeAction.PickedUpFuelAward != null)
                            {
                                GameManager.Instance.ApplyAward(playerData, m_payloadChallengeAction.PickedUpFuelAward, true);
                            }
                        } );
                        break;
                    }

                    yield return new WaitForEndOfFrame();
                }

            }
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Returns null when every non-null spawn point already holds fuel; the caller then tries again
    /// next frame.
    /// </summary>
    private PayloadFuelPoint GetPayloadFuelPoint(PayloadFuelPoint[] fuelPoints)
    {
        // This query is deferred, so each of the two lookups below evaluates it afresh.
        var candidatesWithNoFuel = fuelPoints.Where(point => point != null && !point.HasFuel);

        // pick a spawn point that has never had fuel
        PayloadFuelPoint[] neverGivenFuel = candidatesWithNoFuel.Where(point => point.LastFuelTime == 0).ToArray();
        // Points with a LastFuelTime of 0 are preferred, chosen at random. Random.Range with int
        // bounds excludes the upper bound.
        if (neverGivenFuel.Length > 0)
        {
            return neverGivenFuel[Random.Range(0, neverGivenFuel.Length)];
        }
        
        // pick the spawn point that has been empty for the longest
        return candidatesWithNoFuel.OrderBy(point => point.LastFuelTime).FirstOrDefault();
    }

    /// <summary>
    /// Converts all carried units at once: 3 units at FuelAmountPerUnit 20 add 60 to the supply,
    /// and the player's count goes back to 0.
    /// </summary>
    private void ConsumeFuel(int playerIndex)
    {
        Roost.Debug.Assert(playerIndex >= 0);
        Roost.Debug.Assert(playerIndex < GameData.maxPlayers);
        PlayerData playerData = GameManager.Instance.GameData.Players[playerIndex];
        Roost.Debug.Assert(playerData != null);

        if (playerData != null)
        {
            m_fuelSupply += playerData.FuelCount * m_payloadChallengeAction.FuelAmountPerUnit;
            playerData.FuelCount = 0;
            playerData.Transient.DidPlayerDeliverFuel = true;

            if (m_payloadChallengeAction.DeliveredFuelAward != null)
            {
                GameManager.Instance.ApplyAward(playerData, m_payloadChallengeAction.DeliveredFuelAward, true);
            }
        }
    }

    private int NumPlayersWithFuel()
    {
        // Only valid players count toward the fuel cap.
        return GameManager.Instance.GameData.ValidPlayers.Where(player => player.FuelCount > 0).Count();
    }

    private readonly PayloadChallengeAction m_payloadChallengeAction;
    PayloadCart m_payloadCart;
    /// <summary>
    /// Index of the start point of the cart's current segment. Both Update and the fuel coroutine
    /// read it.
    /// </summary>
    int m_trackPointIndex;

    /// <summary>
    /// Drains at FuelUsageSpeed per second while the cart moves forward. At zero the cart rolls
    /// backward.
    /// </summary>
    float m_fuelSupply;

    /// <summary>
    /// Stays null until a point with StartDefeatTimer is reached.
    /// </summary>
    Roost.Timer m_gameOverTimer;
    const float kAchievementTimeSecondsRemaining = 180;
}
