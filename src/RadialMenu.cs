using System.Collections.Generic;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The building menu: one entry per building piece. Picking one hands the piece and what it costs to
/// the local player's Builder.
/// </summary>
public class RadialMenu : MonoBehaviour
{
    [SerializeField] private GameObject menu;
    [SerializeField] private Transform entries;
    [SerializeField] private GameObject entryPrefab;

    public void Open()
    {
        menu.SetActive(true);
        foreach (Transform entry in entries)
        {
            Destroy(entry.gameObject);
        }
        foreach (Item piece in ScriptableDictionnary.Instance.itemDictionnary.Values)
        {
            if (!piece.isBuildable)
                continue;
            GameObject entry = Instantiate(entryPrefab, entries);
            entry.name = piece.itemName;
            entry.GetComponentInChildren<TMP_Text>().text = piece.itemName;
            entry.GetComponentsInChildren<Image>()[0].sprite = piece.icon;
            entry.GetComponent<Button>().onClick.AddListener(() => Pick(piece));
        }
    }

    /// <summary>
    /// Hides the menu and ends building mode: every caller puts the hammer away.
    /// </summary>
    public void Close()
    {
        menu.SetActive(false);
        if (NetworkClient.localPlayer != null)
        {
            NetworkClient.localPlayer.GetComponent<Builder>().LeaveBuildingMode();
        }
    }

    private void Pick(Item _piece)
    {
        NetworkClient.localPlayer.GetComponent<Builder>().SetCurrentBuildingPrefab(_piece.prefab, RequiredItems(_piece));
        menu.SetActive(false);
    }

    /// <summary>
    /// The piece's receipt: each ingredient it asks for, with its count.
    /// </summary>
    private static List<RequiredItem> RequiredItems(Item _piece)
    {
        List<RequiredItem> required = new List<RequiredItem>();
        if (_piece.wood) required.Add(new RequiredItem("Wood", _piece.nbWood));
        if (_piece.stone) required.Add(new RequiredItem("Stone", _piece.nbStone));
        if (_piece.flint) required.Add(new RequiredItem("Flint", _piece.nbFlint));
        if (_piece.fur) required.Add(new RequiredItem("Fur", _piece.nbFur));
        if (_piece.leather) required.Add(new RequiredItem("Leather", _piece.nbLrather));
        if (_piece.flax) required.Add(new RequiredItem("Flax", _piece.nbFlax));
        return required;
    }
}
