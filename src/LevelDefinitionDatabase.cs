/*
 * Database of level definitions with a lookup returning the first entry whose SceneName equals the
 * given name, or null.
 */
using System.Linq;
using UnityEngine;
using Roost;

[CreateAssetMenu (menuName = "Databases/LevelDefinitionDatabase")]
public class LevelDefinitionDatabase : ObjectDatabase<LevelDefinition>
{
    public LevelDefinition FindLevelFromSceneName(string sceneName)
    {
        return GetData().FirstOrDefault((item) => item.SceneName == sceneName);
    }
}
