/*
 * A ScriptableObject asset holding a list of Item assets, creatable from the asset menu.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "DatabaseItem", menuName = "DatabaseItem")]
public class DatabaseItem : ScriptableObject
{
    public List<Item> items;
}
