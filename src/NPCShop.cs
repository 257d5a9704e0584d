/*
 * Stores an NPC shop's contents as an editor-created asset: a list of offers, each with a gives
 * list and a takes list of items with counts of one or more.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NPCShop", menuName = "NPC Shop")]
public class NPCShop : ScriptableObject {
  [Serializable]
  public class OfferItem {
    public Item item;
    [Min(1)]
    public int count;
  }

  [Serializable]
  public class Offer {
    public List<OfferItem> gives;
    public List<OfferItem> takes;

    [HideInInspector]
    public GameObject button;
  }

  public List<Offer> offers = new();
}
