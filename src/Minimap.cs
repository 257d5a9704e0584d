/*
 * Keeps a minimap centred on the local player. ConvertToMapPos turns world x/z into map
 * coordinates, and LateUpdate shifts the map opposite the player each frame. NPC icons are created
 * once in Start and moved only by ChangeZoom. Update polls the count of Player-tagged objects.
 * Each new player gets a coroutine that waits for its skin before adding an icon and claiming a
 * free arrow pointer, and departed players lose their icon and pointer. LateUpdate then moves
 * other players' icons and aims or hides each arrow by distance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pairs a world object with its minimap icon; IconOnMinimap is set to null once that icon is
/// destroyed.
/// </summary>
internal class MinimapIcon
{
    private GameObject gameObjectInWorld;
    private GameObject iconOnMinimap;

    public MinimapIcon(GameObject gameObjectInWorld, GameObject iconOnMinimap)
    {
        this.gameObjectInWorld = gameObjectInWorld;
        this.iconOnMinimap = iconOnMinimap;
    }

    public GameObject GameObjectInWorld { get => gameObjectInWorld; set => gameObjectInWorld = value; }
    public GameObject IconOnMinimap { get => iconOnMinimap; set => iconOnMinimap = value; }
}

public class Minimap : MonoBehaviour
{
    /// <summary>
    /// Values index the minimapIcon prefab list, so the list order must match. PLAYER (0) is also
    /// what GetPlayerSkin returns when no skin is chosen.
    /// </summary>
    private enum Icon_Index 
    { 
        PLAYER, 
        NPC, 
        DOG, 
        RABBIT,
        MONKEY,
        TIGER
    }

    private GameObject player;

    [SerializeField] public Image map;
    /// <summary>
    /// World extent of the map; only its x component is used, as the divisor in ConvertToMapPos.
    /// </summary>
    [SerializeField] private Vector2 mapSize;
    /// <summary>
    /// Overwritten in Start with the map texture's pixel size, so the serialized value is not used.
    /// </summary>
    [SerializeField] private Vector2 minimapSpriteSize;
    /// <summary>
    /// Local player position in unscaled map units, refreshed each LateUpdate.
    /// </summary>
    [SerializeField] private Vector2 playerPos;
    [SerializeField] private Vector2 minimapPos;
    [SerializeField] private List<GameObject> minimapIcon;
    [SerializeField] private GameObject icons;
    [SerializeField] private GameObject playerIcon;
    /// <summary>
    /// Compared against distances in scaled map units; inside it an arrow is hidden.
    /// </summary>
    [SerializeField] private float pointersTriggerDistance = 75.0f;
    [SerializeField] private float mapScale = 1.0f;

    private List<MinimapIcon> otherPlayersIcon;
    /// <summary>
    /// Snapshot of Player-tagged objects from the last count change; Update uses it to tell new
    /// players from ones already seen.
    /// </summary>
    [SerializeField] private List<GameObject> tempPlayers;
    /// <summary>
    /// Player-tagged object count at the last change; Update compares it with the live count to
    /// pick the add or remove branch.
    /// </summary>
    private int nbExistingPlayer;
    private List<MinimapIcon> npcIcon;
    /// <summary>
    /// Each pointer needs a MinimapArrow on itself and an Image on itself or a child; a null Target
    /// marks it free.
    /// </summary>
    [SerializeField] private GameObject[] pointers;
    private Vector2 pointerDirection;

    // Start is called before the first frame update
    void Start()
    {
        otherPlayersIcon = new List<MinimapIcon>();
        npcIcon = new List<MinimapIcon>();
        
        // Sets the pixel width used as the scale numerator in ConvertToMapPos.
        minimapSpriteSize = new Vector2(map.mainTexture.width, map.mainTexture.height);
        player = UIManager._instance.player;

        StartCoroutine(WaitForPlayerSkinCoroutine());

        // Setup npc icons
        NPC[] npcs = GameObject.Find("Terrain_Village").GetComponentsInChildren<NPC>();

        foreach (NPC npc in npcs)
        {
            Vector3 tempPos = npc.gameObject.transform.position;

            // NPC icons are placed once from their current positions, so NPC movement is not
            // tracked here.
            GameObject iconTemp = Instantiate(minimapIcon[(int)Icon_Index.NPC], icons.transform);
            iconTemp.transform.localPosition = ConvertToMapPos(tempPos);
            MinimapIcon newNPCIcon = new MinimapIcon(npc.gameObject, iconTemp);
            npcIcon.Add(newNPCIcon);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Check if player has been added
        if (nbExistingPlayer < GameObject.FindGameObjectsWithTag("Player").Length)
        {
            MinimapIcon currentPlayer = null;
            // Players seen before already have an icon or a coroutine waiting for their skin.
            List<GameObject> knownPlayers = tempPlayers;

            // Refresh player count
            tempPlayers = GameObject.FindGameObjectsWithTag("Player").ToList();
            // Storing the new count means this branch runs only on frames where the tagged count
            // grows.
            nbExistingPlayer = GameObject.FindGameObjectsWithTag("Player").Length;

            // The local player is skipped because WaitForPlayerSkinCoroutine gives it its own
            // icon.
            foreach (GameObject playerTemp in tempPlayers.Where(x => x != UIManager._instance.player))
            {
                if (otherPlayersIcon.Count > 0)
                {
                    foreach (MinimapIcon _currentPlayer in otherPlayersIcon)
                    {
                        if (_currentPlayer.GameObjectInWorld == playerTemp)
                        {
                            currentPlayer = _currentPlayer;
                            break;
                        }
                    }
                }

                // Only new players without an icon start a coroutine; their icon is added once
                // their skin is known.
                if (currentPlayer == null && !knownPlayers.Contains(playerTemp))
                {
                    StartCoroutine(WaitForOtherPlayerSkinCoroutine(playerTemp));
                }

                // The reset keeps a match found for one player from carrying over to the next one.
                currentPlayer = null;
            }
        }
        // Check if player has been removed
        else if (nbExistingPlayer > GameObject.FindGameObjectsWithTag("Player").Length)
        {
            List<MinimapIcon> iconsToRemove = new List<MinimapIcon>();
            List<GameObject> tempPlayerToRemove = new List<GameObject>();

            // Unity's overloaded equality makes destroyed objects compare equal to null, so the
            // Where filters below find players that have left.
            nbExistingPlayer = GameObject.FindGameObjectsWithTag("Player").Length;

            // Remove abscent player from ref list
            foreach (GameObject absentPlayer in tempPlayers.Where(x => x == null))
            {
                tempPlayerToRemove.Add(absentPlayer);
            }

            // Removal runs in a second loop because changing a List during a foreach over it
            // throws.
            for (int i = 0; i < tempPlayerToRemove.Count; i++)
            {
                tempPlayers.Remove(tempPlayerToRemove[i]);
            }

            tempPlayerToRemove = null;

            // Icons whose world object is destroyed are cleared along with any pointer aimed at
            // them.
            foreach (MinimapIcon icon in otherPlayersIcon.Where(x => x.GameObjectInWorld == null))
            {
                foreach (GameObject pointer in pointers)
                {
                    // Only an enabled pointer aimed at this icon is freed, so it can be claimed by
                    // the next new player.
                    if (pointer.GetComponentInChildren<Image>().enabled && pointer.GetComponent<MinimapArrow>().Target == icon.IconOnMinimap)
                    {
                        pointer.GetComponent<MinimapArrow>().Target = null;
                        pointer.GetComponentInChildren<Image>().enabled = false;
                        break;
                    }
                }

                Destroy(icon.IconOnMinimap);
                icon.IconOnMinimap = null;
                
                iconsToRemove.Add(icon);
            }

            // Deferred for the same reason as above: otherPlayersIcon was being enumerated.
            for (int i = 0; i < iconsToRemove.Count; i++)
            {
                otherPlayersIcon.Remove(iconsToRemove[i]);
                iconsToRemove[i] = null;
            }

            iconsToRemove = null;
        }
    }

    private void LateUpdate()
    {   
        // Update pos + rot player
        if (playerIcon != null)
        {
            // The icon's z angle tracks the player's yaw; for example, a yaw of 90 gives z = -90.
            playerIcon.transform.localRotation = Quaternion.Euler(0.0f, 180.0f, player.transform.rotation.eulerAngles.y-180.0f);
            // playerPos stays unscaled; mapScale is applied when the arrows are aimed and the map
            // is anchored below.
            playerPos = ConvertToMapPos(player.transform.position);         
        }

        foreach(MinimapIcon icon in otherPlayersIcon)
        {
            if (icon.GameObjectInWorld != null)
            {
                icon.IconOnMinimap.transform.localRotation = Quaternion.Euler(0.0f, 180.0f, icon.GameObjectInWorld.transform.rotation.eulerAngles.y - 180.0f);
                // Other players' positions are multiplied by mapScale, so they stay correct after
                // ChangeZoom without further work.
                icon.IconOnMinimap.transform.localPosition = ConvertToMapPos(icon.GameObjectInWorld.transform.position) * mapScale;
            }
        }

        foreach(GameObject pointer in pointers)
        {
            if (pointer.GetComponent<MinimapArrow>().Target != null)
            {
                // Target is an icon, placed at its map position times mapScale, so playerPos is
                // scaled the same way and the distance is compared against pointersTriggerDistance.
                Vector2 targetPos = pointer.GetComponent<MinimapArrow>().Target.transform.localPosition;

                // The arrow shows only when the target icon is farther than
                // pointersTriggerDistance. For example, a target at (100, 0) with the player at
                // (0, 0) is 100 away, beyond the default 75, so the arrow appears.
                if (!IsPlayerInRange(targetPos, playerPos * mapScale))
                {
                    if (!pointer.GetComponentInChildren<Image>().enabled)
                    {
                        pointer.GetComponentInChildren<Image>().enabled = true;
                    }
                    
                    pointerDirection = new Vector2(targetPos.x - playerPos.x * mapScale, targetPos.y - playerPos.y * mapScale);

                    // Atan2(x, y) measures from the up axis, and the negation turns it into a z
                    // rotation. Direction (0, 10) gives 0°, and (10, 0) gives -90°, a clockwise
                    // turn.
                    float angle = -Mathf.Atan2(pointerDirection.x,pointerDirection.y) * Mathf.Rad2Deg;

                    pointer.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, angle);
                }
                else if (pointer.GetComponentInChildren<Image>().enabled)
                {
                    pointer.GetComponentInChildren<Image>().enabled = false;
                }
            }           
        }

        // Update map pos
        map.gameObject.GetComponent<RectTransform>().anchoredPosition = -playerPos * mapScale;
        // The map was just anchored at -playerPos times mapScale, which keeps the player's spot at
        // the anchor; minimapPos records the map's resulting local position.
        minimapPos = map.gameObject.transform.localPosition;
    }

    /// <summary>
    /// Maps the chosen skin to an icon index. For example, skin 2 returns MONKEY (4). Any value
    /// outside 0–3 returns 0 (PLAYER), which the skin coroutines treat as not chosen yet.
    /// </summary>
    private int GetPlayerSkin(ChoosePlayer _player)
    {
        int index = 0;

        switch (_player.GetSkinPlayer())
        {
            case 0:
                index = (int)Icon_Index.DOG;
                break;
            case 1:
                index = (int)Icon_Index.RABBIT;
                break;
            case 2:
                index = (int)Icon_Index.MONKEY;
                break;
            case 3:
                index = (int)Icon_Index.TIGER;
                break;
            default:
                break;
        }

        return index;
    }

    private IEnumerator WaitForPlayerSkinCoroutine()
    {
        // The value read here is overwritten inside the loop before it is tested.
        Icon_Index playerSkin = (Icon_Index)GetPlayerSkin(player.GetComponent<ChoosePlayer>());

        do
        {
            playerSkin = (Icon_Index)GetPlayerSkin(player.GetComponent<ChoosePlayer>());

            yield return null;
        }
        while (playerSkin == Icon_Index.PLAYER);

        // The local icon goes under this object rather than under icons, so ChangeZoom's inverse
        // scale does not apply to it.
        playerIcon = Instantiate(minimapIcon[GetPlayerSkin(player.GetComponent<ChoosePlayer>())], this.transform);
    }

    private IEnumerator WaitForOtherPlayerSkinCoroutine(GameObject _player)
    {
        Icon_Index playerSkin = (Icon_Index)GetPlayerSkin(_player.GetComponent<ChoosePlayer>());
        GameObject newIcon;
        MinimapIcon newPlayerIcon = null;
        // The position is captured before waiting; the icon is placed there first, and LateUpdate
        // moves it from then on.
        Vector3 tempPos = _player.gameObject.transform.position;

        do
        {
            playerSkin = (Icon_Index)GetPlayerSkin(_player.GetComponent<ChoosePlayer>());

            yield return null;

            // A player who leaves before choosing a skin gets no icon.
            if (_player == null)
                yield break;
        }
        while (playerSkin == Icon_Index.PLAYER);


        // The skin is read again here, so the icon matches the value present when the loop ended.
        newIcon = Instantiate(minimapIcon[GetPlayerSkin(_player.GetComponent<ChoosePlayer>())], icons.transform);
        newIcon.transform.localPosition = ConvertToMapPos(tempPos);

        newPlayerIcon = new MinimapIcon(_player, newIcon);

        otherPlayersIcon.Add(newPlayerIcon);

        // Takes a pointer with no target; the icon gets no arrow if none is free.
        GameObject pointer = pointers.Where(x => x.GetComponent<MinimapArrow>().Target == null).FirstOrDefault();
        // If no pointer is free, the coroutine ends here and the icon exists without an arrow.
        if (pointer == null)
            yield break;

        // Assign icon to free pointer
        pointer.GetComponent<MinimapArrow>().Target = newPlayerIcon.IconOnMinimap;
        // The arrow starts hidden; LateUpdate shows and aims it once the target is out of range.
        pointer.GetComponentInChildren<Image>().enabled = false;
    }

    private bool IsPlayerInRange(Vector2 _targetPos, Vector2 _playerPos)
    {
        if (Vector2.Distance(_targetPos, _playerPos) <= pointersTriggerDistance)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// For example, a scale of 2 doubles the map, halves the icons container, and doubles NPC icon
    /// positions. Other players' icons get the scale from LateUpdate.
    /// </summary>
    public void ChangeZoom(float _newScale)
    {
        mapScale = _newScale;

        map.gameObject.transform.localScale = new Vector3(mapScale, mapScale, mapScale);
        icons.transform.localScale = new Vector3(1.0f / mapScale, 1.0f / mapScale, 1.0f / mapScale);

        // Update npc icon pos
        for (int i = 0; i < npcIcon.Count; i++)
        {
            Vector3 tempPos = npcIcon[i].GameObjectInWorld.gameObject.transform.position;
            npcIcon[i].IconOnMinimap.transform.localPosition = ConvertToMapPos(tempPos) * mapScale;
        }
    }

    private Vector2 ConvertToMapPos(Vector3 _worldPos)
    {
        // Both axes are scaled by the x ratio alone. For example, with width 512 and mapSize.x
        // 1024 the factor is 0.5, so world (150, 0, 30) becomes (100, 80) * 0.5 = (50, 40).
        return new Vector2(_worldPos.x - 50, _worldPos.z + 50) * (minimapSpriteSize.x / mapSize.x);
    }

    private Vector2 GetIconPosOnMinimap(Vector3 _iconPos)
    {
        return _iconPos + map.transform.position;
    }
}
