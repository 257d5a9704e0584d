using UnityEngine;

/// <summary>
/// Besoin d'un SO pour toutes recettes -> DataBAase Crafting
/// Script Attaché au menu pop up pour le craft ->  chaque nouveau craft du jeu
/// </summary>
[CreateAssetMenu(fileName = "Craft", menuName = "Craft")]
public class Craft : ScriptableObject
{
    public enum craftLevel
    {
        basic,
        high,
        hammer
    }

    [Header("Item resultant du craft:")]
    public Item craftResult;
    public int resultAmount;
    public craftLevel level;
    [Header("Nb item different pour le craft:")]
    public int nbItem;
    /// <summary>
    /// ingredient[i] needs amountIngredient[i], so the two arrays are read in parallel. nbItem is
    /// the number of different ingredients.
    /// </summary>
    public Item[] ingredient;
    [Header("Quantite de chaque item:")]
    public int[] amountIngredient;
}
