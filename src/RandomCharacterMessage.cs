/*
 * Asset holding a pool of character messages plus a chance of returning none.
 * GetRandomCharacterMessage first rolls against ChanceForNoMessage. It then keeps entries that
 * have a message and whose character is unset, matches the filter, or is being played by a current
 * valid player, and picks one uniformly.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

[CreateAssetMenu()]
public class RandomCharacterMessage : ScriptableObject
{
	[System.Serializable]
	public class CharacterMessageEntry
	{
		public PlayableCharacterDefinition Character;

		public CharacterMessageDefinition Message;
	}

	public List<CharacterMessageEntry> CharacterMessages = new List<CharacterMessageEntry>();

	[Range(0.0f, 1.0f)]
	public float ChanceForNoMessage;

	public static CharacterMessageDefinition GetRandomCharacterMessage(RandomCharacterMessage randomCharacterMessage, PlayableCharacterDefinition characterFilter = null)
	{
		Roost.Debug.Assert(randomCharacterMessage != null);

		// The range starts above zero, so a chance of 0 never suppresses a message and 1 always
		// does; at 0.25 about a quarter of calls return null.
		if (Random.Range(float.Epsilon, 1.0f) <= randomCharacterMessage.ChanceForNoMessage)
		{
			return null;
		}

        var validMessages = randomCharacterMessage.CharacterMessages
            .Where(entry =>
           {
               if (entry.Message == null)
               {
                   return false;
               }

               if (entry.Character == null)
               {
                   return true;
               }

               // With a filter, every other character is rejected even if it is in play, while
               // entries with no character still pass.
               if (characterFilter != null)
               {
                   return entry.Character == characterFilter;
               }

               return GameManager.Instance.GameData.ValidPlayers.Any(playerData =>
               {
                   var playerCharacter = playerData.GetPlayerCharacter();
                   if (playerCharacter == null)
                   {
                       return false;
                   }
                   return playerCharacter.PlayableCharacterDefinition == entry.Character;
               });
           }).Select(entry => entry.Message).ToList();
        // An empty pool after filtering logs an error against the asset and returns null, the same
        // result as the no-message roll.
        if (validMessages == null || validMessages.Count == 0)
		{
            Debug.LogError("No character messages hooked up to RandomCharacterMessage " + randomCharacterMessage.name, randomCharacterMessage);
            return null;
		}
		Roost.Debug.Assert(validMessages.Count > 0);
		Roost.Debug.Assert(validMessages.All(message => message != null));

        // The integer Range excludes its maximum, so the index runs from 0 to Count - 1.
        return validMessages[Random.Range(0, validMessages.Count)];
    }
}
