/*
 * A ScriptableObject asset holding a list of Craft recipes, creatable from the asset menu.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "DatabaseCraft", menuName = "DatabaseCraft")]
public class DatabaseCraft : ScriptableObject
{
    public List<Craft> crafts;
}
