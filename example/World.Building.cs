using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using static Build;

/// <summary>
/// Building and farming: the building pieces (items in ScriptableObjects/Building whose prefab carries a
/// buildingComponent and its attach points), the seeds (ScriptableObjects/Seed) and their growing plants,
/// the player's Builder, BuildingTest and SeedPlanter, and the anchor of "@BuildingManager".
/// </summary>
public static partial class World
{
    /// <summary>Every building piece's prefab, as the Builder lists them; the first nine have their collider on the root (BuildingTest's numpad 1..9).</summary>
    public static readonly List<GameObject> BuildingPieces = new List<GameObject>();
    public static readonly List<GameObject> Plants = new List<GameObject>();
    public static Material BuildableMaterial, NotBuildableMaterial, PreviewMaterial;

    static partial void BuildingAssets()
    {
        BuildingPieces.Clear();
        Plants.Clear();
        BuildableMaterial = new Material { name = "Buildable", color = Color.green };
        NotBuildableMaterial = new Material { name = "NotBuildable", color = Color.red };
        PreviewMaterial = new Material { name = "Transparent", color = new Color(1, 1, 1, 0.5f) };

        // Floors and foundations: four top edges where a wall stands (A to the wall's B) or a neighbour lies.
        Piece("FBX_Fondation", buildingComponent.buildingComponentType.floorFoundation, new Vector3(3, 0.5f, 3), false, ("Wood", 4), ("Stone", 4));
        Piece("FBX_Sol", buildingComponent.buildingComponentType.floor, new Vector3(3, 0.2f, 3), true, ("Wood", 4));
        // Walls: their bottom joins a floor edge; their top holds the wall, floor and roof above them.
        Piece("FBX_Mur", buildingComponent.buildingComponentType.wall, new Vector3(3, 3, 0.2f), true, ("Wood", 3));
        Piece("FBX_Mur_Fenetre", buildingComponent.buildingComponentType.wallWindow, new Vector3(3, 3, 0.2f), true, ("Wood", 3));
        Piece("FBX_Mur_Porte", buildingComponent.buildingComponentType.wallDoor, new Vector3(3, 3, 0.2f), true, ("Wood", 3));
        Piece("FBX_Toit_Village_paille (2)", buildingComponent.buildingComponentType.tiltedRoof, new Vector3(3, 1, 3), true, ("Wood", 2), ("Flax", 4));
        // Furniture: the model on the interactable layer is the first child.
        Piece("FBX_Coffre", buildingComponent.buildingComponentType.itemComponent, new Vector3(1, 0.8f, 0.6f), false, ("Wood", 5));
        Piece("FBX_Etabli", buildingComponent.buildingComponentType.craftingTable, new Vector3(1.5f, 1, 0.8f), false, ("Wood", 6), ("Stone", 2));
        Piece("FBX_Lit", buildingComponent.buildingComponentType.bed, new Vector3(1, 0.5f, 2), false, ("Wood", 4), ("Fur", 2), ("Leather", 1));
        // Door and window: fitted into their walls; their collider is on their first child.
        Piece("FBX_Porte", buildingComponent.buildingComponentType.door, new Vector3(1, 2.2f, 0.1f), true, ("Wood", 2));
        Piece("FBX_Fenetre", buildingComponent.buildingComponentType.window, new Vector3(1.2f, 1, 0.1f), true, ("Wood", 1), ("Flint", 1));

        Plants.Add(Plant("SeedBerry", "Berry", 3, 5));
        Plants.Add(Plant("SeedFlax", "Flax", 2, 4));
    }

    /// <summary>A building piece: its item (receipt, whether it needs a piece to join) and its prefab, named alike.</summary>
    static void Piece(string name, buildingComponent.buildingComponentType type, Vector3 size, bool needFoundation, params (string item, int count)[] receipt)
    {
        GameObject piece = Prefab(name, layer: BuildingLayer);
        piece.Add<NetworkIdentity>();
        bool furniture = type == buildingComponent.buildingComponentType.itemComponent || type == buildingComponent.buildingComponentType.craftingTable || type == buildingComponent.buildingComponentType.bed;
        bool opening = type == buildingComponent.buildingComponentType.door || type == buildingComponent.buildingComponentType.window;
        if (!opening)
        {
            // Off in the prefab, so the preview never blocks the view; the spawned piece turns it on.
            BoxCollider body = piece.Add<BoxCollider>();
            body.size = size;
            body.enabled = false;
        }
        piece.Add<MeshRenderer>().localBounds = new Bounds(Vector3.zero, size);
        buildingComponent component = piece.Add<buildingComponent>();
        component.componentType = type;
        component.buildingComponentName = name;
        piece.Add<SoundBuild>().Set("fmodBuildConstructionEvent", Sound("BuildConstruction")).Set("fmodBuildDestructionEvent", Sound("BuildDestruction"));

        if (furniture || opening)
        {
            // Door leaf and window pane turn around the hinge at the root.
            GameObject model = Obj("Model", piece.transform, layer: InteractableLayer);
            model.Add<MeshRenderer>().localBounds = new Bounds(Vector3.zero, size);
            BoxCollider box = model.Add<BoxCollider>();
            box.size = size;
            box.enabled = !opening;
            if (type == buildingComponent.buildingComponentType.door) model.transform.localPosition = new Vector3(size.x / 2, 0, 0);
            piece.Add<BuildingObjectInteraction>();
        }
        if (type == buildingComponent.buildingComponentType.itemComponent)
        {
            piece.Add<Animator>();
            piece.Add<ChestInventory>().Set("inventorySize", 18).Set("bagPrefab", Bag());
        }
        if (type == buildingComponent.buildingComponentType.floorFoundation || type == buildingComponent.buildingComponentType.floor)
        {
            for (int side = 0; side < 4; side++)
            {
                Vector3 outward = Quaternion.Euler(0, 90 * side, 0) * Vector3.forward;
                Transform edge = Obj("Edge" + side, piece.transform, tag: "BuildingA").transform;
                edge.localPosition = outward * (size.x / 2) + Vector3.up * (size.y / 2);
                edge.gameObject.Add<BuildingJoin>().rotationJoinedGameObject = side % 2 == 0 ? 0 : 90;
                Obj("FloorPosition", edge).transform.localPosition = outward * (size.x / 2) - Vector3.up * (size.y / 2);
            }
        }
        if (type == buildingComponent.buildingComponentType.wall || type == buildingComponent.buildingComponentType.wallWindow || type == buildingComponent.buildingComponentType.wallDoor)
        {
            Obj("Bottom", piece.transform, tag: "BuildingB").transform.localPosition = new Vector3(0, -size.y / 2, 0);
            Transform top = Obj("Top", piece.transform).transform;
            top.localPosition = new Vector3(0, size.y / 2, 0);
            Obj("WallPosition", top).transform.localPosition = new Vector3(0, size.y / 2, 0);
            Obj("FloorPosition", top).transform.localPosition = new Vector3(0, 0.1f, 0);
            Obj("StairRoofPosition", top).transform.localPosition = new Vector3(0, 1, 0);
            if (type != buildingComponent.buildingComponentType.wall)
            {
                bool door = type == buildingComponent.buildingComponentType.wallDoor;
                Transform hole = Obj("Opening", piece.transform).transform;
                hole.localPosition = door ? new Vector3(0, -0.4f, 0) : new Vector3(0, 0.2f, 0);
                Obj(door ? "DoorPosition" : "WindowPosition", hole).transform.localPosition = door ? new Vector3(-0.5f, 0, 0) : Vector3.zero;
            }
        }

        NewItem("Building", name, i =>
        {
            i.isBuildable = true;
            i.needFoundation = needFoundation;
            i.prefab = piece;
            foreach (var (item, count) in receipt)
                switch (item)
                {
                    case "Wood": i.wood = true; i.nbWood = count; break;
                    case "Stone": i.stone = true; i.nbStone = count; break;
                    case "Flint": i.flint = true; i.nbFlint = count; break;
                    case "Fur": i.fur = true; i.nbFur = count; break;
                    case "Leather": i.leather = true; i.nbLrather = count; break;
                    case "Flax": i.flax = true; i.nbFlax = count; break;
                }
        });
        BuildingPieces.Add(piece);
    }

    /// <summary>A seed and the plant it grows: seed, sprout and harvestable models, then an item to pick up.</summary>
    static GameObject Plant(string seedName, string crop, int harvested, int timeBetweenPhase)
    {
        Seed seed = ScriptableObject.CreateInstance<Seed>();
        seed.name = seed.itemName = seed.id = seedName;
        seed.maxStackQuantity = 20;
        seed.weight = 1;
        seed.icon = new Sprite { name = seedName + "Icon" };
        seed.isSeed = true;
        seed.nbElementHarvested = harvested;
        seed.timeBetweenPhase = timeBetweenPhase;
        items[seedName] = seed;
        Resources.Register("ScriptableObjects/Seed/" + seedName, seed);

        GameObject plant = Prefab(seedName + "Plant", layer: InteractableLayer);
        plant.Add<NetworkIdentity>();
        plant.Add<MeshRenderer>().sharedMaterials = new[] { new Material(), OutlineMaterial() };
        foreach (string phase in new[] { "Seed", "Sprout", "Harvestable" })
        {
            GameObject model = Obj(phase, plant.transform, layer: InteractableLayer);
            model.Add<MeshRenderer>().sharedMaterials = new[] { new Material(), OutlineMaterial() };
            model.SetActive(phase == "Seed");
        }
        CapsuleCollider collider = plant.Add<CapsuleCollider>();
        collider.center = new Vector3(0, 0.5f, 0);
        collider.height = 1;
        collider.enabled = false;
        ItemObject crops = plant.Add<ItemObject>();
        crops.itemName = crop;
        crops.itemInThebag = Item(crop);
        crops.quantity = harvested;
        crops.enabled = false;
        plant.Add<Outline>();
        plant.Add<SeedGrower>().currentSeed = seed;
        seed.prefab = plant;
        return plant;
    }

    static partial void BuildingPlayer(GameObject player)
    {
        LayerMask buildable = (1 << GroundLayer) | (1 << BuildingLayer);
        GameObject vfx = Vfx("BuildingDestruction");
        Obj("Particles", vfx.transform);
        player.GetComponent<Builder>().Set("prefabList", new List<GameObject>(BuildingPieces))
            .Set("BuildableMaterial", BuildableMaterial).Set("NotBuildableMaterial", NotBuildableMaterial)
            .Set("buildableLayer", buildable).Set("buildingComponentLayer", (LayerMask)(1 << BuildingLayer))
            .Set("distanceBuildable", 8f).Set("vfxDestruction", vfx);
        player.Add<BuildingTest>().Set("prefabList", BuildingPieces.GetRange(0, 9)).Set("transparentMaterial", PreviewMaterial)
            .Set("buildableLayer", buildable).Set("distanceBuildable", 8f);
        player.Add<SeedPlanter>().Set("basePrefab", Plants[0]).Set("prefabList", new List<GameObject>(Plants)).Set("transparentMaterial", PreviewMaterial)
            .Set("buildableLayer", (LayerMask)(1 << GroundLayer)).Set("distanceBuildable", 8f);
    }

    static partial void BuildingWorld()
    {
        // saveBuilding writes the children from the second on: the first is this anchor, never a piece.
        Obj("Anchor", GameObject.Find("@BuildingManager").transform);
    }
}
