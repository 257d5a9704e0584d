/*
 * Declares a networked behaviour with no fields, methods or overrides.
 */
using UnityEngine;
using Mirror;

public class saveRessource : NetworkBehaviour
{
    
}
