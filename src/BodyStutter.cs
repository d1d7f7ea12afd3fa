using UnityEngine;
using System.Collections;

/// <summary>
/// Adds a 'stutter effect' to the body of entities. This emphasizes the hit sound
/// and adds feedback.
/// </summary>
public class BodyStutter : MonoBehaviour
{
    #region Public
    /// <summary>
    /// Each call starts its own coroutine, so calls that overlap run at the same time on the same
    /// scale.
    /// </summary>
    public void QuickStutter()
    {
        StartCoroutine(Stutter_Coroutine());
    }
    #endregion
    #region Private
    private IEnumerator Stutter_Coroutine()
    {
        float stutterTimer = 0f;

        while (stutterTimer < StutterTime)
        {
            // PingPong(30t, 1) completes a cycle every 2/30 s. Over the 0.15 s stutter, x and y
            // swing about twice between 0.8 and 1.
            float pingvalue = Mathf.PingPong(30f * Time.time, 1f);
            Vector3 newScale = transform.localScale;
            newScale.x = newScale.y = Mathf.Lerp(0.8f, 1f, pingvalue);
            transform.localScale = newScale;

            yield return new WaitForEndOfFrame();
            stutterTimer += Time.deltaTime;
        }

        // Resets x and y to exactly 1 and keeps z. This assumes the body's rest scale is 1.
        transform.localScale = new Vector3(1f, 1f, transform.localScale.z);
    }
    #endregion

    #region Consts
    const float StutterTime = 0.15f;
    #endregion
}
