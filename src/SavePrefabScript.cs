using TMPro;
using UnityEngine;

public class SavePrefabScript : MonoBehaviour
{

    public string textName; // Nom de la sauvegarde (en fonction du networkAddress)
    public bool isSelected; // Permet de savoir si la sauvegarde est sélectionné ou pas

    [SerializeField] private TextMeshProUGUI child1; // Texte pour textMeshProUGUI (infobulle sur ordinateur)
    [SerializeField] private TextMeshPro child2; // Texte pour textMeshPro (infobulle sur quest)

    [SerializeField] private UnityEngine.UI.Button button; // Bouton pour charger la sauvegarde
    private SavePrefabScript[] savePrefabScripts; // Récupération des scripts de sauvegarde


    public void onClickButton() // Fonction pour le bouton
    {
        savePrefabScripts = transform.parent.GetComponentsInChildren<SavePrefabScript>();

        ResetIsSelected();
        isSelected = true;
        MainMenuManager.instance.saveNameLobby = textName;

    }

    public void setName()
    {
        child1.text = textName;

    }

    private void ResetIsSelected()
    {

        foreach (SavePrefabScript savePrefabScript in savePrefabScripts) // permet de vérifier si il y a une sauvegarde sélectionné
        {
            if (savePrefabScript.isSelected)
            {
                savePrefabScript.isSelected = false; // Si il est sélectionné, on le désélectionne
            }

        }

    }


}
