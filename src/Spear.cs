using UnityEngine;
using Mirror;

public class Spear : NetworkBehaviour
{
    [SerializeField]
    private LayerMask Ground;

    [SerializeField]
    [SyncVar]
    private GameObject player;

    [SyncVar]
    private int damage = 5;

    private int lvlBeforeExp;
    private int lvlAfterExp;

    //Au lancer de la lance, on desactive les collider de la skinned Mesh pour avoir des colliders plus plat, et donc, sÈlectionner le bon composant.
    private void Start()
    {
        if (GetComponent<Rigidbody>() == null)
        {
            GetComponent<CapsuleCollider>().enabled = false;
            GetComponent<MeshCollider>().enabled = true;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (GetComponent<Rigidbody>() == null)
        {
            return;
        }

        //Si l'autre collider n'est pas le joueur actuel OU aucun Component de type Spear, alors :
        if (other.transform.root.name != player.name && other.gameObject.GetComponent<Spear>() == null)
        {
            if (other.transform.gameObject.GetComponent<IDamageable>() != null)
            {
                //On octroi des dÈgats
                other.transform.gameObject.GetComponent<IDamageable>().TakeDamage(damage, player);

                lvlBeforeExp = player.GetComponent<PlayerHability>().GetSkills((int)Skills.Fight).GetLevel();
                player.GetComponent<PlayerHability>().GetSkills((int)Skills.Fight).SetExp(5);
                lvlAfterExp = player.GetComponent<PlayerHability>().GetSkills((int)Skills.Fight).GetLevel();

                if (lvlBeforeExp < lvlAfterExp)
                {
                    player.GetComponent<PlayerHability>().skillPopUp.AddToMainList(player.GetComponent<PlayerHability>().GetSkills((int)Skills.Fight).GetName(), lvlAfterExp);
                }
            }

            RpcSetSpear(GetComponent<NetworkIdentity>());
            Destroy(GetComponent<Rigidbody>());
        }
    }

    //Fonction call par tous les clients, permettant de changer le collider des objets "Spear"
    [ClientRpc]
    void RpcSetSpear(NetworkIdentity _id)
    {
        _id.GetComponent<CapsuleCollider>().enabled = false;
        _id.GetComponent<MeshCollider>().enabled = true;
    }

    public void SetPlayerThrow(GameObject _player) { player = _player; }
    public void SetDamageTool(int _damage) { damage = _damage; }
}
